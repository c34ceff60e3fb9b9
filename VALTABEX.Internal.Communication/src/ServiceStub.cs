/*
 * Hosts a message-queue server that runs calls from remote clients on a host object and sends the
 * results back, while keeping a registry of connected clients. Once LocalQueuename and
 * HostCollection are set, EnableClientHandling opens the receive queue and attaches the message
 * handler. The handler treats RegisterClient, UnregisterClient, ClientBeacon and EchoMessage as
 * control messages and resolves every other function name by reflection on the host object. Array
 * results go out in numbered chunks, either to the requester alone or to every registered client.
 * After a project-server client registers, a one-minute timer sends beacons, drops idle clients
 * and redistributes the peer list.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Messaging;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.AccessControl;
using System.Net.NetworkInformation;
using VALTABEX.Interface;
using VALTABEX.Project.Extensions.Connectivity.Storage;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;




namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Serialization is custom through ISerializable: GetObjectData writes the configuration and
    /// host fields under string keys, and the deserialization constructor reads them back under the
    /// same keys, so a field added to one must be added to the other with an identical key.
    /// </summary>
    [Serializable()]
    public class ServiceStub : CommunicationCore, IServiceStub, ISerializable
    {

        #region Fields and Properties

        /// <summary>
        /// Receives incoming commands on the local queue. EnableClientHandling attaches the handler
        /// to its OnMessageReceived event, and DisableClientHandling replaces it with a fresh
        /// instance. Per-client senders created in the handler get this server as their
        /// MessageServerOfStub.
        /// </summary>
        IMSMQServer _MSMQServerOfStub = MessageProviderFactory.CreateServer();
        /// <summary>
        /// Used only by MulticastFunctionResult; EnableClientHandling points it at
        /// MulticastAddress.
        /// </summary>
        IMSMQClient _MSMQMulticastSender = MessageProviderFactory.CreateClient();

        /// <summary>
        /// By-reference type for a trailing MethodMetadata parameter, resolved by name on the first
        /// call that carries one and reused for every later call.
        /// </summary>
        System.Type _MetadataTypeByRef;
        /// <summary>
        /// Rises by one on each beacon tick while a host object exists, and is written as the
        /// fourth '|'-separated field of the server's own peer-list entry.
        /// </summary>
        int _BeaconCounter;
        /// <summary>
        /// Built once, when the timer is first started, and rebroadcast unchanged on every tick.
        /// </summary>
        ServiceCommand _BeaconCommand;
        // Timer providing the AppDomain beacon
        System.Timers.Timer _BeaconTimer = new System.Timers.Timer(60000);
        /// <summary>
        /// Minutes a client may go without a beacon before the timer drops it; 0 turns dropping
        /// off.
        /// </summary>
        int _ClientsIdleTime = 1;


        // The host collection standard member is a reference of the server collection 
        // object. The HostCollection and the HostCollectionType are stored a second 
        // time at class level to speed up access.
        object _HostCollection;
        Type _HostCollectionType;

        /// <summary>
        /// Collects commands from BroadcastFunctionResultQueued and hands them as an array to
        /// DispatchBroadcastQueue. It is readonly and not serialized, so both constructors create
        /// it.
        /// </summary>
        readonly TimedQueue<IServiceCommand> _BroadcastQueue;

        // Maintain a logging object for the file system
        [NonSerialized()]
        LogFileWriter _PeerListLogger = Config.GetLogFileWriter("PeerList-Distribution");

        /// <summary>
        /// Holds the most recent exception caught by any member. Failures are recorded here instead
        /// of being thrown, and LastException exposes the value.
        /// </summary>
        protected Exception _LastException;
        #endregion


        #region Constructor

        /// <summary>
        /// Instantiates new objects of type VALTABEX.Internal.Communication.ServiceStub.
        /// </summary>
        public ServiceStub()
        {
            _BroadcastQueue = new TimedQueue<IServiceCommand>(DispatchBroadcastQueue);
        }
        
        #endregion


        #region Serialization and Deserialization

        // Deserialization: Instantiate new objects of type
        // VALTABEX.Internal.Communication.ServiceStub.
        internal ServiceStub(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            // A failing read is logged as a warning and ends the reads, so the later fields keep
            // their initializer values. The broadcast queue is created first, so it exists even
            // then.
            try
            {
                // Read the fields
                _BroadcastQueue =
                    new TimedQueue<IServiceCommand>(DispatchBroadcastQueue);

                _PreventNullBroadcasts = (bool)FieldData.GetValue(
                    "_PreventNullBroadcasts", typeof(bool));
                _ResultArraySplitSize = (int)FieldData.GetValue(
                    "_ResultArraySplitSize", typeof(System.Int32));
                _MaximumClientCount = (int)FieldData.GetValue(
                    "_MaximumClientCount", typeof(System.Int32));
                _LocalQueuename = (string)FieldData.GetValue(
                    "_LocalQueuename", typeof(System.String));
                _MulticastAddress = (string)FieldData.GetValue(
                    "_MulticastAddress", typeof(System.String));
                _UseHashedAddressing = (bool)FieldData.GetValue(
                    "_UseHashedAddressing", typeof(System.Boolean));
                // The host object's type is restored from its own key rather than derived through
                // the HostCollection setter.
                _HostCollection = FieldData.GetValue("_HostCollection", typeof(System.Object));
                _HostCollectionType = (Type)FieldData.GetValue(
                    "_HostCollectionType", typeof(System.Type));
                _ClientsIdleTime = (int)FieldData.GetValue(
                    "_ClientsIdleTime", typeof(int));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName +
                    ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        // Serialization: Return all information required to serialize the object
        // to remoting clients
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Write the fields
            // Call our base anyway
            base.GetObjectData(FieldData, Context);

            // These keys must match, one for one, the keys the deserialization constructor reads.
            FieldData.AddValue("_PreventNullBroadcasts", _PreventNullBroadcasts);
            FieldData.AddValue("_ResultArraySplitSize", _ResultArraySplitSize);
            FieldData.AddValue("_MaximumClientCount", _MaximumClientCount);
            FieldData.AddValue("_LocalQueuename", _LocalQueuename);
            FieldData.AddValue("_MulticastAddress", _MulticastAddress);
            FieldData.AddValue("_UseHashedAddressing", _UseHashedAddressing);
            FieldData.AddValue("_HostCollection", _HostCollection);
            FieldData.AddValue("_HostCollectionType", _HostCollectionType);
            FieldData.AddValue("_ClientsIdleTime", _ClientsIdleTime);
        }

        #endregion
        

        #region Configurable read / write properties

        /// <summary>
        /// Handles each command arriving on the local queue. Control messages are matched by full
        /// function name and return from their own case. Any other name falls through to reflection
        /// on the host object, and the result goes either to the requester alone or to all
        /// registered clients. Exceptions in each branch are written to debug output and stored in
        /// _LastException, never rethrown to the queue server.
        /// </summary>
        void _MSMQServerOfStub_OnMessageReceived(object sender, MSMQServerEventArgs e)
        {
            string DebugString = string.Concat(
                "MSMQ:ServiceStub: _MSMQServerOfStub_OnMessageReceived(): ",
                e.ClientCommand.FunctionName);
            DebugEngine.CreateLogEntry(DebugString);
            // Combined with the client ID or the command's SourceID, this forms the key
            // 'location:id' used for registering, removing, beaconing and single replies.
            string ClientLocation = e.ClientCommand.ClientLocation;
            Type[] ParameterTypeArray;
            MethodInfo FunctionToInvoke;
            Type ElementType;
            Array SourceArray, DestinationArray;
            string ClientID;
            IMSMQClient tempMSMQClient;
            ServiceCommand BroadcastCommand;
            int ResultLength, DestinationIndex, Increment, Count;
            switch (e.ClientCommand.FunctionName)
            {
                case "VALTABEX.Internal.Communication.ServiceStub.RegisterClient":
                    try
                    {
                        // The first parameter is the client's ID, which also names the client's
                        // receive queue at ClientLocation.
                        ClientID = e.ClientCommand.Parameters[0].ToString();
                        // Assignment of received queue name
                        tempMSMQClient = MessageProviderFactory.CreateClient();
                        tempMSMQClient.MessageServerOfStub = _MSMQServerOfStub;
                        tempMSMQClient.SetupSendQueue(ClientLocation, ClientID);
                        // The new sender is stored under 'location:id', the same key
                        // UnregisterClient, ClientBeacon and single replies use.
                        _ServiceClients.Add(ClientLocation + ":" + ClientID, tempMSMQClient);
                        // RemoteClientConnected has only one parameter, which is the ClientID
                        // of the newly connected client.
                        BroadcastCommand = new ServiceCommand(
                            "VALTABEX.Internal.Communication.ServiceProxy.OnServerNotification",
                            new object[] { ServerNotificationType.RemoteClientConnected, 
                                ClientLocation + ":" + ClientID
                             },
                            _MSMQServerOfStub.LocalIP);
                        BroadcastCommand.SourceID = _LocalQueuename;
                        _ServiceClients.Broadcast(BroadcastCommand);
                        // Only the first project-server registration starts the timer. The Enabled
                        // check keeps the Elapsed handler from being attached twice, and
                        // DisableClientHandling detaches it again.
                        if (!_BeaconTimer.Enabled && ClientID.IndexOf("[VALTABEXProjects]") != -1)
                        {
                            _BeaconTimer.Elapsed += _BeaconTimer_Elapsed;
                            _BeaconCommand = new ServiceCommand(
                                "VALTABEX.Internal.Communication.ServiceProxy.ServerBeacon",
                                new object[] { _LocalQueuename },
                                _MSMQServerOfStub.LocalIP);
                            _BeaconCommand.SourceID = _LocalQueuename;
                            _BeaconTimer.Enabled = true;
                        }
                        // Only project-server registrations change the peer list, so only they
                        // rebuild it, store it on the host object and broadcast it.
                        if (ClientID.IndexOf("[VALTABEXProjects]") != -1)
                        {
                            // Peer is a project server
                            // Broadcast PeerList property
                            if (HostCollection != null)
                            {
                                string[] PeerArray =
                                    ConcatServerAndClients(ClientsInfo);
                                ((ICommunicationInformation)_HostCollection).PeerList =
                                    PeerArray;
                                BroadcastPropertyChange("PeerList", PeerArray);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        Debug.WriteLine("### " + System.DateTime.Now.ToString() +
                            ": _MSMQServerOfStub_OnMessageReceived - A: " + Ex.Message);
                        _LastException = Ex;
                    }
                    // Control messages return here and never reach the reflection dispatch below.
                    return;
                case "VALTABEX.Internal.Communication.ServiceStub.UnregisterClient":
                    try
                    {
                        ClientID = e.ClientCommand.Parameters[0].ToString();
                        // Removes the sender under the key RegisterClient used, then notifies the
                        // remaining clients.
                        _ServiceClients.Remove(ClientLocation + ":" + ClientID);
                        // Simulate the RemoteServerDisconnected event as if sent from
                        // a VALTABEX Server over the wire (via the docked ServiceProxy).
                        BroadcastCommand = new ServiceCommand(
                            "VALTABEX.Internal.Communication.ServiceProxy.OnServerNotification",
                            new object[] { ServerNotificationType.RemoteClientDisconnected,
                                ClientLocation + ":" + ClientID
                             },
                            _MSMQServerOfStub.LocalIP);
                        BroadcastCommand.SourceID = _LocalQueuename;
                        _ServiceClients.Broadcast(BroadcastCommand);
                        // As in registration, a departing project server triggers a fresh peer
                        // list.
                        if (ClientID.IndexOf("[VALTABEXProjects]") != -1)
                        {
                            // Peer is a project server
                            // Broadcast PeerList property
                            if (HostCollection != null)
                            {
                                string[] PeerArray =
                                    ConcatServerAndClients(ClientsInfo);
                                ((ICommunicationInformation)_HostCollection).PeerList =
                                    PeerArray;
                                BroadcastPropertyChange("PeerList", PeerArray);
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        Debug.WriteLine("### " + System.DateTime.Now.ToString() +
                            ": _MSMQServerOfStub_OnMessageReceived - B: " + Ex.Message);
                        _LastException = Ex;
                    }
                    return;
                case "VALTABEX.Internal.Communication.ServiceStub.ClientBeacon":
                    try
                    {
                        ClientID = e.ClientCommand.Parameters[0].ToString();
                        // Refreshes the timestamp the beacon timer compares against
                        // ClientsIdleTime; any failure here is recorded in _LastException.
                        _ServiceClients[ClientLocation + ":" + ClientID].LastBeacon = DateTime.UtcNow;
                    }
                    catch (Exception Ex)
                    {
                        Debug.WriteLine("### " + System.DateTime.Now.ToString() +
                            ": _MSMQServerOfStub_OnMessageReceived - C: " + Ex.Message);
                        _LastException = Ex;
                    }
                    return;
                case "VALTABEX.Internal.Communication.ServiceStub.EchoMessage":
                    try
                    {
                        // Reply directly to the client (that the server could be reached)
                        tempMSMQClient = MessageProviderFactory.CreateClient();
                        tempMSMQClient.MessageServerOfStub = _MSMQServerOfStub;
                        tempMSMQClient.PreferredLocalIP = PreferredLocalIP;
                        tempMSMQClient.SetupSendQueue(e.ClientCommand.ClientLocation,
                            e.ClientCommand.SourceID);
                        // The received command is sent back unchanged.
                        tempMSMQClient.SendMessage(e.ClientCommand);
                        tempMSMQClient = null;
                    }
                    catch (Exception Ex)
                    {
                        Debug.WriteLine("### " + System.DateTime.Now.ToString() +
                            ": _MSMQServerOfStub_OnMessageReceived - C: " + Ex.Message);
                        _LastException = Ex;
                    }
                    return;
            }
            try
            {
                // The parameter types select the overload. A null parameter makes GetTypeArray
                // throw, and the catch below records it.
                ParameterTypeArray = Type.GetTypeArray(e.ClientCommand.Parameters);
                if (ParameterTypeArray.Length > 0 &&
                    ParameterTypeArray[ParameterTypeArray.Length - 1].Name == "MethodMetadata")
                {
                    // MethodMetadata parameters have to be passed as "out" parameters. Since no syntax
                    // support for defining out parameter type exists, our metadata parameter structures
                    // are from the normal type (not "ByRef" as C# would define it) at this point
                    // (i.e. syntactically and semantically correct, but with the wrong type). We fix
                    // it now before we invoke the method.
                    if (_MetadataTypeByRef == null)
                    {
                        // An identical string without the "&" is used for easy of initialization
                        _MetadataTypeByRef = Type.GetType(ParameterTypeArray[ParameterTypeArray.Length - 1].
                            AssemblyQualifiedName.Replace("MethodMetadata", "MethodMetadata&"));
                    }
                    // With the trailing type made by-ref, GetMethod matches a method whose last
                    // parameter is an out MethodMetadata. Invoke then writes the out value back
                    // into Parameters, so it travels back with the command.
                    ParameterTypeArray[ParameterTypeArray.Length - 1] = _MetadataTypeByRef;
                    // Flags the command as carrying metadata in its last parameter.
                    e.ClientCommand.UsingMetadata = true;
                }
                // If no public method on the host type matches the name and types, GetMethod
                // returns null, the Invoke call fails into the catch, and no reply is sent.
                FunctionToInvoke = _HostCollectionType.GetMethod(
                    e.ClientCommand.FunctionName, ParameterTypeArray);
                // Call the requested server function
                e.ClientCommand.FunctionResult = FunctionToInvoke.
                    Invoke(_HostCollection, e.ClientCommand.Parameters);
                // Dispatch IDataStrings.[Add|Update|Get]DataStrings to
                // the appropriate IDataStringsReceiver.[Add|Update|Get]DataStrings
                if (e.ClientCommand.FunctionName.IndexOf("DataString") != -1)
                {
                    // Type of HostCollection (need to check both these cases to cover remote procedure calls too)
                    switch (_HostCollectionType.ToString())
                    {
                        case "VALTABEX.Project.Events.Alarm.DataAlarms":
                            switch (e.ClientCommand.FunctionName)
                            {
                                case "AddItemsFromDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "AddAlarms";
                                    break;
                                case "UpdateItemsFromDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "UpdateAlarms";
                                    break;
                                case "GetItemsAsDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "GetAlarms";
                                    break;
                            }
                            break;
                        case "VALTABEX.Project.Data.Live.LiveDataPoints":
                            switch (e.ClientCommand.FunctionName)
                            {
                                case "AddItemsFromDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "AddDataPoints";
                                    break;
                                case "UpdateItemsFromDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "UpdateDataPoints";
                                    break;
                                case "GetItemsAsDataStrings":
                                    e.ClientCommand.FunctionName =
                                        "GetDataPoints";
                                    break;
                            }
                            break;
                    }
                }
                // If we return an array as a function result, split the content, so we
                // can treat it more as a stream and keep number of bytes in transit down;
                // do not split strings, because its lenghts cannot be determined
                if (e.ClientCommand.FunctionResult != null &&
                    e.ClientCommand.FunctionResult.GetType().IsArray)
                {
                    // Split array in chunks of ResultArraySplitSize elements
                    SourceArray = (Array)e.ClientCommand.FunctionResult;
                    ElementType = SourceArray.GetType().GetElementType();
                    ResultLength = SourceArray.Length;
                    // An empty array is sent once as is, without setting PartTotal or PartCount.
                    if (ResultLength == 0)
                    {
                        if (e.ClientCommand.ExclusiveResponse) // Reply directly to requester
                            _ServiceClients.RespondSingle(
                                ClientLocation + ":" + e.ClientCommand.SourceID, e.ClientCommand);
                        else
                            _ServiceClients.Broadcast(e.ClientCommand);
                        return;
                    }
                    Count = 0;
                    // Example: 250000 elements with the default split size of 100000 give
                    // PartTotal 3. The loop sends elements 0-99999 as part 1, 100000-199999 as
                    // part 2 and the last 50000 as part 3, then stops when the next start index,
                    // 300000, reaches the length.
                    e.ClientCommand.PartTotal = (int)Math.Ceiling(ResultLength /
                        (double)_ResultArraySplitSize);
                    // Count is post-incremented, so the start index uses the old value while
                    // PartCount below gets the 1-based part number.
                    while ((DestinationIndex = Count++ * _ResultArraySplitSize) < ResultLength)
                    {
                        Increment = Math.Min(_ResultArraySplitSize,
                            ResultLength - DestinationIndex);
                        DestinationArray = Array.CreateInstance(ElementType, Increment);
                        Array.Copy(SourceArray, DestinationIndex, DestinationArray, 0, Increment);

                        // The same command object is reused for every chunk; its result and part
                        // number are overwritten before each send.
                        e.ClientCommand.FunctionResult = DestinationArray;
                        e.ClientCommand.PartCount = Count;
                        if (e.ClientCommand.ExclusiveResponse) //Reply directly to requester
                            _ServiceClients.RespondSingle(
                                ClientLocation + ":" + e.ClientCommand.SourceID,
                                e.ClientCommand);
                        else
                            _ServiceClients.Broadcast(e.ClientCommand);
                    }
                }
                else
                {
                    // && binds tighter than ||. The reply therefore goes only to the requester
                    // when the command asks for an exclusive response, or when the result is null
                    // and PreventNullBroadcasts is on; every other result is broadcast.
                    if (e.ClientCommand.ExclusiveResponse ||
                        e.ClientCommand.FunctionResult == null && _PreventNullBroadcasts)
                    // Reply directly to requester
                    {
                        _ServiceClients.RespondSingle(
                            ClientLocation + ":" + e.ClientCommand.SourceID,
                            e.ClientCommand);
                    }
                    else
                        _ServiceClients.Broadcast(e.ClientCommand);
                }
            }
            catch (Exception Ex)
            {
                Debug.WriteLine("### " + System.DateTime.Now.ToString() +
                    ": _MSMQServerOfStub_OnMessageReceived - D: " + Ex.Message);
                _LastException = Ex;
            }
        }

        /// <summary>
        /// Defaults to true, so null results go back to the requester only, not to every client.
        /// </summary>
        bool _PreventNullBroadcasts = true;

        public bool PreventNullBroadcasts
        {
            get
            {
                return (_PreventNullBroadcasts);
            }
            set
            {
                _PreventNullBroadcasts = value;
            }
        }

        /// <summary>
        /// Largest number of elements per chunk of an array result; the setter ignores values of 10
        /// or less.
        /// </summary>
        int _ResultArraySplitSize = 100000;

        public int ResultArraySplitSize
        {
            get
            {
                return (_ResultArraySplitSize);
            }
            set
            {
                if (value > 10) _ResultArraySplitSize = value;
            }
        }

        /// <summary>
        /// The setter ignores negative values; the value is serialized with the stub.
        /// </summary>
        int _MaximumClientCount = 1;

        public int MaximumClientCount
        {
            get
            {
                return (_MaximumClientCount);
            }
            set
            {
                if (value >= 0)
                {
                    _MaximumClientCount = value;
                }
            }
        }

        /// <summary>
        /// Must be non-empty before EnableClientHandling. It is also stamped as SourceID on
        /// outgoing commands and appears in the server's peer-list entry.
        /// </summary>
        string _LocalQueuename = string.Empty;

        /// <summary>
        /// The standard MSMQ queue name to distinguish this server
        /// </summary>
        public string LocalQueuename
        {
            get
            {
                return (_LocalQueuename);
            }
            set
            {
                _LocalQueuename = value;
            } 
        }
        
        /// <summary>
        /// Handed to the multicast sender when client handling is enabled.
        /// </summary>
        string _MulticastAddress = string.Empty;

        /// <summary>
        /// MSMQ multicast address to receive broadcast datagrams from
        /// </summary>
        public string MulticastAddress
        {
            get
            {
                return (_MulticastAddress);
            }
            set
            {
                _MulticastAddress = value;
            }
        }

        bool _UseHashedAddressing;

        /// <summary>
        /// Advertise service by HTTP like hash value
        /// </summary>
        public bool UseHashedAddressing
        {
            get
            {
                return (_UseHashedAddressing);
            }
            set
            {
                _UseHashedAddressing = value;
            }
        }

        /// <summary>
        /// Host for any object type methods; any "method call" (raw data)
        /// arriving on this server is executed using this object
        /// </summary>
        public object HostCollection
        {
            get
            {
                return (_HostCollection);
            }
            set
            {
                // Setting the host also caches its runtime type, which is used to resolve invoked
                // methods. A null value fails at GetType, so a real object must be assigned.
                _HostCollection = value;
                _HostCollectionType = _HostCollection.GetType();
            }
        }

        /// <summary>
        /// Keyed by 'location:id'. DisableClientHandling replaces it with an empty collection,
        /// discarding all client senders.
        /// </summary>
        IMSMQClientCollection _ServiceClients = new MSMQClientCollection();

        public IMSMQClientCollection ServiceClients
        {
            get
            {
                return (_ServiceClients);
            }
        }

        /// <summary>
        /// Forwards to the client collection. The value is not copied when DisableClientHandling
        /// replaces that collection.
        /// </summary>
        public double MessageTimeout
        {
            get
            {
                return _ServiceClients.MessageTimeout;
            }
            set
            {
                _ServiceClients.MessageTimeout = value;
            }
        }

        public string[] ClientsInfo
        {
            get
            {
                return _ServiceClients.ClientsInfo;
            }
        }

        public int ClientsIdleTime
        {
            get
            {
                return (_ClientsIdleTime);
            }
            set
            {
                // Negative values are ignored; 0 disables idle dropping in the beacon tick.
                if (value >= 0) _ClientsIdleTime = value;
            }

        }

        #endregion


        #region Network communication methods

        /// <summary>
        /// Opens the receive queue named by LocalQueuename, purging it if asked. Only on success
        /// does it prepare the multicast sender and attach the message handler. On failure the
        /// handler is detached and false is returned; an empty queue name fails earlier, with an
        /// explanatory exception in LastException.
        /// </summary>
        public bool EnableClientHandling(bool PurgeQueue)
        {
            if (_LocalQueuename == "")
            {
                _LastException = new Exception(
                    "The LocalQueuename property does not indicate a valid queue name.");
                return (false);
            }
            if (_MSMQServerOfStub.SetupReceiveQueue(
                    _LocalQueuename, string.Empty, PurgeQueue, true))
            {
                _MSMQMulticastSender.SetupMulticastSender(_MulticastAddress);
                _MSMQServerOfStub.OnMessageReceived += _MSMQServerOfStub_OnMessageReceived;
                return (true);
            }
            else
            {
                try
                {
                    _MSMQServerOfStub.OnMessageReceived -= _MSMQServerOfStub_OnMessageReceived;
                }
                catch (Exception Ex)
                {
                    _LastException = Ex;
                }
                return (false);
            }
        }

        public bool EnableClientHandling()
        {
            // The parameterless form purges the queue.
            return (EnableClientHandling(true));
        }

        public void DisableClientHandling()
        {
            // Detach the receiving server and stop the beacons, then delete all client sending queues 
            _MSMQServerOfStub.OnMessageReceived -= _MSMQServerOfStub_OnMessageReceived;
            _BeaconTimer.Enabled = false;
            _BeaconTimer.Elapsed -= _BeaconTimer_Elapsed;
            // Fresh instances put the stub back in its pre-enabled state, so EnableClientHandling
            // can be called again and attaches its handler to the new server. A PreferredLocalIP
            // set on the old server does not carry over.
            _ServiceClients = new MSMQClientCollection();
            _MSMQServerOfStub = MessageProviderFactory.CreateServer();
            _MSMQMulticastSender = MessageProviderFactory.CreateClient();
        }

        // Deliver a message (and its result) to all message queues registered
        public bool BroadcastFunctionResult(string FunctionName, object FunctionResult)
        {
            try
            {
                ServiceCommand FunctionWithResult =
                    new ServiceCommand();
                FunctionWithResult.FunctionName = FunctionName;
                FunctionWithResult.FunctionResult = FunctionResult;
                FunctionWithResult.SourceID = _LocalQueuename;
                return _ServiceClients.Broadcast(FunctionWithResult);
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                return (false);
            }
        }

        /// <summary>
        /// Sends a ready-made command unchanged to all clients; DispatchBroadcastQueue uses this
        /// overload.
        /// </summary>
        public bool BroadcastFunctionResult(IServiceCommand BroadcastCommand)
        {
            try
            {
                return _ServiceClients.Broadcast(BroadcastCommand);
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                return (false);
            }
        }

        /// <summary>
        /// Queues the command instead of sending it; the timed queue later passes the collected
        /// commands to DispatchBroadcastQueue, which merges them.
        /// </summary>
        public void BroadcastFunctionResultQueued(string FunctionName, object FunctionResult)
        {
            // Construct the command
            ServiceCommand FunctionWithResult = new ServiceCommand();
            FunctionWithResult.FunctionName = FunctionName;
            FunctionWithResult.FunctionResult = FunctionResult;
            FunctionWithResult.SourceID = _LocalQueuename;
            // Enqueue it and let the timed queue thread handle the rest
            _BroadcastQueue.EnqueueWithLock(FunctionWithResult);
        }

        /// <summary>
        /// Merges a batch into one command named after its first entry, which is read before
        /// anything else. Every result must be an array whose elements fit the first result's
        /// element type, because the results are joined in order. For example, results of 2 and 3
        /// elements yield one 5-element array.
        /// </summary>
        void DispatchBroadcastQueue(IServiceCommand[] BroadcastCommands)
        {
            // Sum up all arrays in one big array
            ServiceCommand Result = new ServiceCommand();
            Result.FunctionName = BroadcastCommands[0].FunctionName;
            Type ElementType = BroadcastCommands[0].FunctionResult.GetType().GetElementType();
            Result.FunctionResult = Array.CreateInstance(ElementType, 0);
            Result.SourceID = _LocalQueuename;
            foreach (IServiceCommand BroadcastCommand in BroadcastCommands)
            {
                Result.FunctionResult = Add(Result.FunctionResult as Array,
                    BroadcastCommand.FunctionResult as Array);
            }
            // Broadcast
            BroadcastFunctionResult(Result);
        }

        /// <summary>
        /// Returns a new array of the first array's element type, holding the first array followed
        /// by the second; neither input is changed.
        /// </summary>
        private static Array Add(Array FirstArray, Array SecondArray)
        {
            Type ElementType = FirstArray.GetType().GetElementType();
            Array ResultArray = Array.CreateInstance(ElementType,
                FirstArray.Length + SecondArray.Length);
            FirstArray.CopyTo(ResultArray, 0);
            SecondArray.CopyTo(ResultArray, FirstArray.Length);
            return ResultArray;
        }

        // Send a message (and its result) to the multicast MSMQ queue, if registered
        public bool MulticastFunctionResult(string FunctionName, object FunctionResult)
        {
            try
            {
                ServiceCommand FunctionWithResult = new ServiceCommand();
                FunctionWithResult.FunctionName = FunctionName;
                FunctionWithResult.FunctionResult = FunctionResult;
                FunctionWithResult.SourceID = _LocalQueuename;
                // Success means MulticastMessage returned a non-empty string.
                return !string.IsNullOrEmpty(_MSMQMulticastSender.
                    MulticastMessage(FunctionWithResult));
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                return (false);
            }
        }

        /// <summary>
        /// Sends DistributeProperty with the name and value to every client.
        /// </summary>
        public bool BroadcastPropertyChange(string PropertyName, object PropertyValue)
        {
            try
            {
                ServiceCommand PropertyWithValue = new ServiceCommand(
                    "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty",
                    new object[] { PropertyName, PropertyValue },
                    _MSMQServerOfStub.LocalIP);
                PropertyWithValue.SourceID = _LocalQueuename;
                // When a logger exists, the value is cast to string[] and its first entry is
                // logged; for PeerList that is the server's own entry. Any other value type throws
                // here, and the method returns false without broadcasting.
                if (_PeerListLogger != null)
                    _PeerListLogger.AppendEntryAsync(
                        new[]
                        { "ServiceStub.BroadcastPropertyChange",
                            PropertyWithValue.ID, ((string[])PropertyValue)[0]}, EventLogEntryType.Information);
                return _ServiceClients.Broadcast(PropertyWithValue);
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                return (false);
            }
        }

        /// <summary>
        /// Asks each peer listed after index 0, which ConcatServerAndClients fills with this
        /// server's own entry, to reconnect. Each entry is split at '|', and its first two fields
        /// are used as location and queue name. Returns true once the loop finishes, even where a
        /// send queue could not be set up.
        /// </summary>
        public bool RequestClientReconnect(string[] ServerAndClients)
        {
            try
            {                
                // No parameters are required
                ServiceCommand Request = new ServiceCommand(
                    "VALTABEX.Internal.Communication.ServiceProxy.ClientReconnect",
                    null,
                    _MSMQServerOfStub.LocalIP);
                Request.SourceID = _LocalQueuename;
                // Attempt delivery to all clients of the received peer list
                for (int Count = 1; Count < ServerAndClients.Length; Count++)
                {
                    string[] IpPort = ServerAndClients[Count].Split(
                        '|');
                    // Entries whose queue name contains the host object's ID are skipped. The host
                    // must implement IBCONObject, or the cast throws into the catch.
                    if (IpPort[1].Contains(((IBCONObject)_HostCollection).ID))
                        continue;
                    IMSMQClient tempMSMQClient = MessageProviderFactory.CreateClient();
                    if (tempMSMQClient.SetupSendQueue(IpPort[0], IpPort[1]))
                        tempMSMQClient.SendMessage(Request);
                }
                return (true);
            }
            catch (Exception Ex)
            {
                _LastException = Ex;
                return (false);
            }
        }




        #endregion




        public Exception LastException
        {
            get
            {
                return (_LastException);
            }
        }

        public string LocalIP
        {
            get
            {
                return _MSMQServerOfStub.LocalIP;
            }
        }

        public string PreferredLocalIP
        {
            get
            {
                return (_MSMQServerOfStub.PreferredLocalIP);
            }
            set
            {
                _MSMQServerOfStub.PreferredLocalIP = value;
            }
        }

        public string LocalHostName
        {
            get
            {
                return _MSMQServerOfStub.LocalHostName;
            }
        }

        /// <summary>
        /// Runs every 60 seconds once started. It beacons all clients, drops and announces those
        /// idle longer than ClientsIdleTime, then rebuilds and broadcasts the peer list.
        /// </summary>
        void _BeaconTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _ServiceClients.Broadcast(_BeaconCommand);
            // Drop clients whose beacons have timed out
            if (_ClientsIdleTime > 0)
            {
                // Timed-out keys are collected first and removed afterwards, so the collection is
                // not changed while it is being enumerated.
                List<string> TimedOutClients = new List<string>();
                foreach (KeyValuePair<string, IMSMQClient> ServiceClient in _ServiceClients)
                {
                    // Example with ClientsIdleTime 1: a last beacon 90 seconds ago plus one minute
                    // lies 30 seconds in the past, so the client is dropped; a beacon 50 seconds
                    // ago is kept.
                    if (ServiceClient.Value.LastBeacon.AddMinutes(_ClientsIdleTime)
                        < DateTime.UtcNow)
                        TimedOutClients.Add(ServiceClient.Key);
                }
                foreach (string TimedOutClient in TimedOutClients)
                {
                    _ServiceClients.Remove(TimedOutClient);
                    ServiceCommand BroadcastCommand = new ServiceCommand(
                            "VALTABEX.Internal.Communication.ServiceProxy.OnServerNotification",
                            new object[] { ServerNotificationType.RemoteClientDisconnected,
                                TimedOutClient
                             },
                            _MSMQServerOfStub.LocalIP);
                    BroadcastCommand.SourceID = _LocalQueuename;
                    _ServiceClients.Broadcast(BroadcastCommand);
                }
            }
            if (_HostCollection != null)
            {
                // Broadcast PeerList property, preceded by server information
                _BeaconCounter++;
                // The counter rises only on ticks where a host object exists, so consecutive peer
                // lists carry increasing values in their first entry.
                string[] PeerArray =
                    ConcatServerAndClients(ClientsInfo);
                ((ICommunicationInformation)_HostCollection).PeerList =
                    PeerArray;
                BroadcastPropertyChange("PeerList", PeerArray);
            }
        }

        /// <summary>
        /// Builds the peer list. Element 0 is this server as 'ip|queue|UTC time|beacon counter',
        /// followed by the given entries in order; for example, two clients yield three elements.
        /// </summary>
        private string[] ConcatServerAndClients(string[] PeerList)
        {
            // Join PeerList with own information
            string[] PeerArray;
            PeerArray = new string[PeerList.Length + 1];
            PeerArray[0] = _MSMQServerOfStub.LocalIP + "|"
                + _LocalQueuename + "|" + DateTime.UtcNow.ToString()
                + "|" + _BeaconCounter.ToString();
            Array.Copy(PeerList, 0, PeerArray, 1, PeerList.Length);
            return PeerArray;
        }

    }

}
