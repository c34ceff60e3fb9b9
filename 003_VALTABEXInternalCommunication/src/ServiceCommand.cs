using System;
using System.Diagnostics;
using System.IO;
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
        [NonSerialized()]
        private Exception _LastException;

        public ServiceCommand()
        {
            ID = Guid.NewGuid().ToString();
        }

        public ServiceCommand(string FunctionName, object[] Parameters, string ClientLocation)
            : this()
        {
            this.FunctionName = FunctionName;
            this.Parameters = Parameters;
            this.ClientLocation = ClientLocation;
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
