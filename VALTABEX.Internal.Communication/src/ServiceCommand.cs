/*
 * Carries a remote function call as one serializable object: a sender fills FunctionName,
 * Parameters and ClientLocation through the three-argument constructor, Serialize turns the whole
 * command into bytes with BinaryFormatter, and the receiver rebuilds it with Deserialize. The same
 * object can carry the answer back in FunctionResult. GetObjectData and the protected constructor
 * write and read the same twelve keys, so a property added to one must be added to the other.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// A function call, its parameters and its result as they travel between a ServiceProxy and
    /// a ServiceStub. Each command gets its own ID.
    /// </summary>
    [Serializable()]
    public class ServiceCommand : IServiceCommand
    {
        private Exception _LastException;

        public ServiceCommand()
        {
            // Each new command gets a fresh GUID. The deserializing constructor does not chain
            // here, so a rebuilt command keeps the ID it was sent with.
            ID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the command has its ID before the call
        /// data is set.
        /// </summary>
        public ServiceCommand(string FunctionName, object[] Parameters, string ClientLocation)
            : this()
        {
            this.FunctionName = FunctionName;
            this.Parameters = Parameters;
            this.ClientLocation = ClientLocation;
        }

        /// <summary>
        /// Keys are read by name, so their order does not matter, but a missing key throws a
        /// SerializationException out of this constructor.
        /// </summary>
        protected ServiceCommand(SerializationInfo FieldData, StreamingContext Context)
        {
            ID = FieldData.GetString("ID");
            FunctionName = FieldData.GetString("FunctionName");
            Parameters = (object[])FieldData.GetValue("Parameters", typeof(object[]));
            FunctionResult = FieldData.GetValue("FunctionResult", typeof(object));
            UsingMetadata = FieldData.GetBoolean("UsingMetadata");
            ClientLocation = FieldData.GetString("ClientLocation");
            SourceID = FieldData.GetString("SourceID");
            ExclusiveResponse = FieldData.GetBoolean("ExclusiveResponse");
            PartCount = FieldData.GetInt32("PartCount");
            PartTotal = FieldData.GetInt32("PartTotal");
            ClientSendPort = FieldData.GetInt32("ClientSendPort");
            IsBroadcasted = FieldData.GetBoolean("IsBroadcasted");
        }

        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            FieldData.AddValue("ID", ID);
            FieldData.AddValue("FunctionName", FunctionName);
            FieldData.AddValue("Parameters", Parameters);
            FieldData.AddValue("FunctionResult", FunctionResult);
            FieldData.AddValue("UsingMetadata", UsingMetadata);
            FieldData.AddValue("ClientLocation", ClientLocation);
            FieldData.AddValue("SourceID", SourceID);
            FieldData.AddValue("ExclusiveResponse", ExclusiveResponse);
            FieldData.AddValue("PartCount", PartCount);
            FieldData.AddValue("PartTotal", PartTotal);
            FieldData.AddValue("ClientSendPort", ClientSendPort);
            FieldData.AddValue("IsBroadcasted", IsBroadcasted);
        }

        public string ID { get; private set; }
        public string FunctionName { get; set; }
        public object[] Parameters { get; set; }
        public object FunctionResult { get; set; }
        public bool UsingMetadata { get; set; }
        public string ClientLocation { get; set; }
        public string SourceID { get; set; }
        public bool ExclusiveResponse { get; set; }
        public int PartCount { get; set; }
        public int PartTotal { get; set; }
        public int ClientSendPort { get; set; }
        public bool IsBroadcasted { get; set; }

        public Exception LastException
        {
            get { return _LastException; }
        }

        /// <summary>
        /// Serializes the whole object graph, including every object in Parameters and
        /// FunctionResult, so those objects must be serializable as well or BinaryFormatter throws.
        /// </summary>
        public byte[] Serialize()
        {
            using (MemoryStream Stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(Stream, this);
                return Stream.ToArray();
            }
        }

        /// <summary>
        /// Returns null, after logging why, when Data does not hold a command.
        /// </summary>
        public static ServiceCommand Deserialize(byte[] Data)
        {
            // Every failure ends in the catch and yields null. This includes null Data, where the
            // MemoryStream constructor throws, and bytes holding some other type, where the cast
            // throws. Callers must check the result for null.
            try
            {
                using (MemoryStream Stream = new MemoryStream(Data))
                {
                    return (ServiceCommand)new BinaryFormatter().Deserialize(Stream);
                }
            }
            catch (Exception Ex)
            {
                DebugEngine.CreateLogEntry("[ServiceCommand.Deserialize] " + Ex.Message, EventLogEntryType.Error);
                return null;
            }
        }
    }
}
