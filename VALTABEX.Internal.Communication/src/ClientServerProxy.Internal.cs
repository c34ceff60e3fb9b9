/*
 * Connects a client process to a remote coordinator over message queues and relays traffic in both
 * directions. AttachToServer sets up a receive queue for incoming calls and a send queue to the
 * server, registers with the server and, for project queues, starts a 30-second beacon;
 * DetachFromServer unregisters and tears these down again. Outgoing calls go through
 * ForwardFunctionCall. Incoming messages reach _MSMQServerOfProxy_OnMessageReceived, which handles
 * a few reserved commands itself and passes every other command, by reflection, to a
 * "RaiseOn"-prefixed method on the HostCollection object. Failures are not thrown to callers but
 * stored and exposed through LastException. LocalQueuename must be set before attaching, and
 * HostCollection before messages arrive, since dispatch reflects on its type.
 */
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Extensions.Connectivity.Storage;
using System;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Timers;

namespace VALTABEX.Internal.Communication
{
    // Code proxy (client-side) implementation of the IServiceProxy
    // interface. Client code that is using a VALTABEX instance object
    // have to declare a member field of this type and to inform
    // it about local objects that contain server calling more
    // (see HostCollection property) and to invoke the AttachToServer
    // member function.
    [Serializable]
    public class ServiceProxy : CommunicationCore, IServiceProxy
    {
        // local instances of MSMQ communication objects
        private IMSMQServer _MSMQServerOfProxy = MessageProviderFactory.CreateServer();
        /// <summary>
        /// Sends commands to the server; AttachToServer hands it the receive-side object so that
        /// both halves work as one channel.
        /// </summary>
        private IMSMQClient _MSMQClientOfProxy = MessageProviderFactory.CreateClient();

        /// <summary>
        /// The attribute excludes only this logger from formatter serialization, and the
        /// DistributeProperty branch checks it for null before logging.
        /// </summary>
        [NonSerialized()]
        private LogFileWriter _PeerListLogger = Config.GetLogFileWriter("PeerList-Distribution");
        /// <summary>
        /// The interval is 30 * 1000 ms, so once AttachToServer enables the timer a beacon goes out
        /// every 30 seconds.
        /// </summary>
        private System.Timers.Timer _BeaconTimer = new System.Timers.Timer(30 * 1000);
        /// <summary>
        /// Kept so DetachFromServer can unsubscribe the same delegate; it stays null when no beacon
        /// was started, and DetachFromServer uses that to skip the timer shutdown.
        /// </summary>
        private ElapsedEventHandler _BeaconElapsedHandler;
        /// <summary>
        /// Built once during attach and resent unchanged on every timer tick.
        /// </summary>
        private ServiceCommand _BeaconCommand;

        #region local variables
        // name of local queue object this ServerProxy object
        // has to use as communication channel
        private string _LocalQueuename = string.Empty;
        // name of multicast address
        private string _MulticastAddress = string.Empty;
        private bool _UseHashedAddressing = false;
        // the name of underlying client class (host collection
        // class) or reference to that object
        private object _HostCollection;
        /// <summary>
        /// Cached by the HostCollection setter or restored by deserialization; every reflection
        /// lookup in the message handler goes through it, so it must match _HostCollection.
        /// </summary>
        private Type _HostCollectionType;

        // location of server for clients detection
        private string _ServerIdentifier = string.Empty;

        /// <summary>
        /// Set to true only after the server answers RegisterClient with a non-empty reply; it
        /// blocks a second attach and gates detach.
        /// </summary>
        private bool _ProxyIsAttached;
        /// <summary>
        /// True when AttachToServer parsed the server location as an IP address; every outgoing
        /// command then names this machine by LocalIP instead of LocalHostName.
        /// </summary>
        private bool _UseIPaddressing;
        /// <summary>
        /// Holds the most recent failure, because the public methods return false or swallow errors
        /// instead of throwing.
        /// </summary>
        protected Exception _LastException;
        #endregion

        // default constructor
        public ServiceProxy()
        {
        }

        #region serialization
        // deserialize a compatible ServiceProxy object
        internal ServiceProxy(
            System.Runtime.Serialization.SerializationInfo FieldData,
            System.Runtime.Serialization.StreamingContext Context)
            : base(FieldData, Context)
        {
            // The MSMQ objects, timer and logger are not among the stored values, so their field
            // initializers create fresh ones. _ProxyIsAttached also starts false, so a
            // deserialized proxy must attach again.
            try
            {
                _LocalQueuename = (string)FieldData.GetValue("_LocalQueuename", typeof(System.String));
                _MulticastAddress = (string)FieldData.GetValue("_MulticastAddress", typeof(System.String));
                _UseHashedAddressing = (bool)FieldData.GetValue("_UseHashedAddressing", typeof(System.Boolean));
                _HostCollection = FieldData.GetValue("_HostCollection", typeof(System.Object));
                _HostCollectionType = (Type)FieldData.GetValue("_HostCollectionType", typeof(Type));
            }
            catch (Exception E)
            {
                // A failure on any value is only logged as a warning: fields read before it keep
                // their stored values and the rest keep their defaults.
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(
                    "Error while deserializing object of type " + this.GetType().FullName +
                    ", .NET exception raised: " + E.Message,
                    System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        // serializes a ServiceProxy instance
        public void GetObjectData(
            System.Runtime.Serialization.SerializationInfo FieldData,
            System.Runtime.Serialization.StreamingContext Context)
        {
            // Writes, after the base class's own values, the same five keys the deserialization
            // constructor reads, so the key names must stay in step on both sides.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_LocalQueuename", (object)_LocalQueuename);
            FieldData.AddValue("_MulticastAddress", (object)_MulticastAddress);
            FieldData.AddValue("_UseHashedAddressing", _UseHashedAddressing);
            FieldData.AddValue("_HostCollection", _HostCollection);
            FieldData.AddValue("_HostCollectionType", _HostCollectionType);
        }
        #endregion

        #region events
        // event handler that is associated with the
        // _MSMQServerOfProxy.OnMessageReceived event in order
        // to forward the incoming messages to client code using
        // the get/set properties of the underlying client class
        private void _MSMQServerOfProxy_OnMessageReceived(
            object sender, MSMQServerEventArgs e)
        {
            DebugEngine.CreateLogEntry("MSMQ:ServiceProxy: " +
                "_MSMQServerOfProxy_OnMessageReceived(): " +
                e.ClientCommand.FunctionName);

            string Identifier = e.ClientCommand.ClientLocation;
            bool RaiseOwnFunction = false;

            // Four reserved function names are handled here and set RaiseOwnFunction; any other
            // name falls through to the host dispatch below.
            switch (e.ClientCommand.FunctionName)
            {
                case ("VALTABEX.Internal.Communication.ServiceProxy.OnServerNotification"):
                    {
                        // Parameters[0] must hold a ServerNotificationType and Parameters[1] the
                        // detail text; unlike the other branches, an exception here is not caught
                        // in this method.
                        RaiseOnServerNotification((ServerNotificationType)
                            e.ClientCommand.Parameters[0],
                            e.ClientCommand.Parameters[1].ToString());
                        RaiseOwnFunction = true;
                        break;
                    }
                // reset of last beacon on a beacon message from server
                case ("VALTABEX.Internal.Communication.ServiceProxy.ServerBeacon"):
                    {
                        try
                        {
                            // Recording the arrival time in UTC lets ServerInfo report when the
                            // server was last heard from.
                            _MSMQClientOfProxy.LastBeacon = System.DateTime.UtcNow;
                        }
                        catch (Exception E3)
                        {
                            System.Diagnostics.Debug.WriteLine("### " +
                                System.DateTime.Now.ToString() + ": " +
                                "_MSMQServerOfProxy_OnMessageReceived - A: " + E3.Message);
                            this._LastException = E3;
                        }
                        RaiseOwnFunction = true;
                        break;
                    }
                // self-initialization of client-side property and function code from server side
                case ("VALTABEX.Internal.Communication.ServiceProxy.ClientReconnect"):
                    {
                        try
                        {
                            // The host method is optional: if the host type has no public
                            // ReInitializeProjectAsync, the command is ignored; otherwise the
                            // method gets the sending client location as its only argument.
                            MethodInfo HostMethodInfo = _HostCollectionType.GetMethod("ReInitializeProjectAsync");
                            if (HostMethodInfo != null)
                                HostMethodInfo.Invoke(_HostCollection,
                                    new Object[] { e.ClientCommand.ClientLocation });
                        }
                        catch (Exception E5)
                        {
                            System.Diagnostics.Debug.WriteLine("### " +
                                System.DateTime.Now.ToString() + ": " +
                                "_MSMQServerOfProxy_OnMessageReceived - B: " + E5.Message);
                            this._LastException = E5;
                        }
                        RaiseOwnFunction = true;
                        break;
                    }
                // distribution of a property value from server side to the client-side host
                case ("VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty"):
                    {
                        try
                        {
                            // Logs the command ID and the property name to the peer list log
                            // before the value is applied.
                            if (_PeerListLogger != null)
                                _PeerListLogger.AppendEntryAsync(new string[] {
                                    "ServiceProxy.OnMessageReceived",
                                    (e.ClientCommand as IBCONObject).ID,
                                    e.ClientCommand.Parameters[0].ToString() },
                                    EventLogEntryType.Information);
                            // Parameters[0] names a public property on the host and Parameters[1]
                            // is its new value. An unknown name leaves HostPropertyInfo null, so
                            // SetValue throws and the error lands in _LastException.
                            PropertyInfo HostPropertyInfo = _HostCollectionType.GetProperty(
                                (string)e.ClientCommand.Parameters[0]);
                            HostPropertyInfo.SetValue(_HostCollection,
                                e.ClientCommand.Parameters[1], null);
                        }
                        catch (Exception E10)
                        {
                            System.Diagnostics.Debug.WriteLine("### " +
                                System.DateTime.Now.ToString() + ": " +
                                "_MSMQServerOfProxy_OnMessageReceived - C: " + E10.Message);
                            this._LastException = E10;
                        }
                        RaiseOwnFunction = true;
                        break;
                    }
            }
            // Any other command maps to a host method named "RaiseOn" plus the function name, e.g.
            // "StatusChanged" becomes "RaiseOnStatusChanged".
            if (!RaiseOwnFunction)
                try
                {
                    // replacement of underlying value, might raise events depending on internal code, view client
                    MethodInfo HostMethodInfo;
                    try
                    {
                        HostMethodInfo = _HostCollectionType.GetMethod("RaiseOn" + e.ClientCommand.FunctionName);
                    }
                    catch (AmbiguousMatchException)
                    {
                        // When the host has several overloads of that name, the one taking a
                        // single string[] is chosen.
                        HostMethodInfo = _HostCollectionType.GetMethod("RaiseOn" + e.ClientCommand.FunctionName,
                            new Type[] { typeof(string[]) });
                    }
                    // With metadata the method gets two arguments, the function result and the
                    // command's last parameter; without it, only the function result. A missing
                    // method leaves HostMethodInfo null, and the resulting exception is recorded
                    // below.
                    if (e.ClientCommand.UsingMetadata)
                        HostMethodInfo.Invoke(_HostCollection,
                            new Object[] { e.ClientCommand.FunctionResult,
                                e.ClientCommand.Parameters
                                    [e.ClientCommand.Parameters.Length - 1]});
                    else HostMethodInfo.Invoke(_HostCollection,
                        new Object[] { e.ClientCommand.FunctionResult });
                }
                catch (Exception E2)
                {
                    System.Diagnostics.Debug.WriteLine("### " +
                        System.DateTime.Now.ToString() + ": " +
                        "_MSMQServerOfProxy_OnMessageReceived - D: " + E2.Message);
                    this._LastException = E2;
                }
        }

        // event handler for _BeaconTimer periodic functionality
        private void _BeaconTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Sends the command built in AttachToServer; this runs on a timer pool thread, not on
            // the caller's thread.
            _MSMQClientOfProxy.SendMessage(_BeaconCommand);
        }
        #endregion

        #region public properties
        public string LocalIP
        {
            get { return _MSMQClientOfProxy.LocalIP; }
        }

        public string PreferredLocalIP
        {
            get { return _MSMQClientOfProxy.PreferredLocalIP; }
            set { _MSMQClientOfProxy.PreferredLocalIP = value; }
        }

        /// <summary>
        /// Read from the receive-side object, while LocalIP and PreferredLocalIP come from the
        /// send-side object.
        /// </summary>
        public string LocalHostName
        {
            get { return _MSMQServerOfProxy.LocalHostName; }
        }

        public string LocalQueuename
        {
            get { return _LocalQueuename; }
            set { _LocalQueuename = value; }
        }

        public string MulticastAddress
        {
            get { return _MulticastAddress; }
            set { _MulticastAddress = value; }
        }

        public bool UseHashedAddressing
        {
            get { return _UseHashedAddressing; }
            set { _UseHashedAddressing = value; }
        }

        public object HostCollection
        {
            get { return _HostCollection; }
            set
            {
                _HostCollection = value;
                // Caches the runtime type for reflection; assigning null throws here because
                // GetType is called on the value.
                _HostCollectionType = _HostCollection.GetType();
            }
        }

        public double MessageTimeout
        {
            get { return _MSMQClientOfProxy.MessageTimeout; }
            set { _MSMQClientOfProxy.MessageTimeout = value; }
        }

        // Returns server location, server queue name, last beacon
        // time and beacon count, or an empty string if unknown
        public string ServerInfo
        {
            get
            {
                return ((this._ServerIdentifier != string.Empty) ? this._ServerIdentifier +
                    this._MSMQClientOfProxy.LastBeacon.ToString() + "|" +
                    this._MSMQClientOfProxy.BeaconCount.ToString() : string.Empty);
            }
        }
        #endregion

        #region public events
        public event ServiceProxyEvent OnServerNotification;
        public void RaiseOnServerNotification(ServerNotificationType
            ServerNotification, string Detail)
        {
            // Without subscribers the notification is dropped silently.
            if (OnServerNotification != null)
                OnServerNotification(this,
                    new ServiceProxyEventArgs(ServerNotification, Detail));
        }
        #endregion

        #region public methods
        // attach to a VALTABEX Coordinator at the specified
        // location, specify a valid host name or IP address
        public bool AttachToServer(string ServerLocation, bool UseClientPersistance)
        {
            // are we attached already? Proxy type does reflect a one-to-one relationship
            if (_ProxyIsAttached)
            {
                _LastException = new Exception("This ServiceProxy object instance has to be " +
                    "detached from the current server connection first to establish a " +
                    "new connection.");
                return false;
            }
            // Only the empty string is rejected here; the queue name also serves as the client's
            // identity in every command sent.
            if (_LocalQueuename == "")
            {
                _LastException = new Exception("The LocalQueuename property does not " +
                        "indicate a valid queue name.");
                return false;
            }
            // check and choose IP addressing or resolve server location as hostname
            IPAddress serverip;
            IPHostEntry serveripentry;
            try
            {
                ServerLocation = ServerLocation.Trim();
                if (IPAddress.TryParse(ServerLocation, out serverip))
                {
                    ServerLocation = serverip.ToString();
                    _UseIPaddressing = true;
                }
                else
                {
                    serveripentry = Dns.GetHostEntry(ServerLocation);
                    if (serveripentry.AddressList.Length > 0)
                    {
                        _UseIPaddressing = false;
                    }
                    else
                    {
                        _LastException = new Exception("The given server location host name or IP address " +
                            "could not be resolved to a valid network address: " + ServerLocation);
                        return false;
                    }
                }
                DebugEngine.CreateLogEntry("MSMQ:ServiceProxy: AttachToServer in process, using " +
                    "server location " + ServerLocation, EventLogEntryType.Information);
            }
            catch (Exception E1)
            {
                _LastException = E1;
                return false;
            }
            // set up proxy MSMQ server receive queue to accept invocations of directly bound client functionality
            if (_MSMQServerOfProxy.SetupReceiveQueue(_LocalQueuename, _MulticastAddress, !UseClientPersistance, !UseClientPersistance))
            {
                // receive queue should have multicast endpoint and appropiate message formatters and event handler assigned
                _MSMQServerOfProxy.OnMessageReceived += new MSMQServerEvent(_MSMQServerOfProxy_OnMessageReceived);
                // Linking the receive-side object into the client happens only after the handler
                // is attached and the receive queue exists.
                _MSMQClientOfProxy.MessageServerOfProxy = _MSMQServerOfProxy;
            }
            else
            {
                try
                {
                    // When receive setup fails, the handler is removed again and the attach fails
                    // before the send queue is touched.
                    _MSMQServerOfProxy.OnMessageReceived -= new MSMQServerEvent(_MSMQServerOfProxy_OnMessageReceived);
                }
                catch (Exception E2)
                {
                    _LastException = E2;
                }
                return false;
            }
            // set up MSMQ client send queue that encapsulates communication with server object
            string ServerQueuename =
                _LocalQueuename.Replace("[VALTABEX.Client]", "[VALTABEX.Server]").Split('{')[0];
            // The send queue targets a name derived from the local one, e.g.
            // "[VALTABEX.Client]abc{7}" becomes "[VALTABEX.Server]abc": the marker is swapped and
            // everything from the first '{' on is dropped.
            if (_MSMQClientOfProxy.SetupSendQueue(ServerLocation, ServerQueuename))
            {
                // when we have crossed this point then all support MSMQ objects are set up
                ServiceCommand SendCommand = new ServiceCommand("VALTABEX.Internal.Communication.ServiceStub.RegisterClient",
                    new Object[] { _LocalQueuename }, (_UseIPaddressing ? _MSMQClientOfProxy.LocalIP : _MSMQClientOfProxy.LocalHostName));
                // SourceID is set to the local queue name, as on every command this proxy sends.
                SendCommand.SourceID = _LocalQueuename;
                // A non-empty reply counts as successful registration; an empty or null reply
                // leaves the proxy detached and makes the method return false.
                _ProxyIsAttached = !string.IsNullOrEmpty(_MSMQClientOfProxy.SendMessage(SendCommand));
                DebugEngine.CreateLogEntry("MSMQ:ServiceProxy: AttachToServer proceeds, using local location " +
                    (_UseIPaddressing ? _MSMQClientOfProxy.LocalIP : _MSMQClientOfProxy.LocalHostName), EventLogEntryType.Information);
                // Beacon timer for enterprise-scale detection of server failures
                if ((_ProxyIsAttached) && (_LocalQueuename.IndexOf("[VALTABEXProjects]") != -1))
                {
                    // Beacons run only for queue names containing "[VALTABEXProjects]" and only
                    // after a successful registration.
                    _BeaconElapsedHandler = new System.Timers.ElapsedEventHandler(_BeaconTimer_Elapsed);
                    _BeaconTimer.Elapsed += _BeaconElapsedHandler;
                    _BeaconCommand = new ServiceCommand("VALTABEX.Internal.Communication.ServiceStub.ClientBeacon",
                        new Object[] { _LocalQueuename }, (_UseIPaddressing ? _MSMQClientOfProxy.LocalIP : _MSMQClientOfProxy.LocalHostName));
                    _BeaconCommand.SourceID = _LocalQueuename;
                    _BeaconTimer.Enabled = true;
                    // The trailing "|" lets ServerInfo append the beacon time and count directly.
                    _ServerIdentifier = ServerLocation + "|" + ServerQueuename + "|";
                }
                return _ProxyIsAttached;
            }
            else
            {
                return false;
            }
        }

        public bool AttachToServer(string ServerLocation)
        {
            // Defaults to non-persistent client queues, which passes true for both trailing flags
            // of SetupReceiveQueue.
            return AttachToServer(ServerLocation, false);
        }

        // request termination of the session with the given VALTABEX Coordinator
        public bool DetachFromServer()
        {
            if (!_ProxyIsAttached)
            {
                _LastException = new Exception("This ServiceProxy object instance is not attached to any server.");
                return false;
            }
            try
            {
                ServiceCommand SendCommand = new ServiceCommand("VALTABEX.Internal.Communication.ServiceStub.UnregisterClient",
                    new Object[] { _LocalQueuename }, (_UseIPaddressing ? _MSMQClientOfProxy.LocalIP : _MSMQClientOfProxy.LocalHostName));
                SendCommand.SourceID = _LocalQueuename;
                // Here an empty reply marks the unregistration as done and clears the attached
                // flag; any other reply keeps the proxy attached, returns false and leaves the
                // queues and timer running.
                _ProxyIsAttached = (_MSMQClientOfProxy.SendMessage(SendCommand) == string.Empty);
                if (!_ProxyIsAttached)
                {
                    // Teardown order: stop incoming dispatch, stop beacons if they were started,
                    // then replace the receive object with a fresh one so that a later
                    // AttachToServer sets up a new queue on it.
                    _MSMQServerOfProxy.OnMessageReceived -= new MSMQServerEvent(_MSMQServerOfProxy_OnMessageReceived);
                    if (_BeaconElapsedHandler != null)
                    {
                        _BeaconTimer.Enabled = false;
                        _BeaconTimer.Elapsed -= _BeaconElapsedHandler;
                    }
                    _MSMQServerOfProxy = MessageProviderFactory.CreateServer();
                }
            }
            catch (Exception E)
            {
                _LastException = E;
                return false;
            }
            return (!_ProxyIsAttached);
        }

        // use given parameters and instruct the developed component to
        // remotely execute the given function at the connected endpoint
        public string ForwardFunctionCall(string FunctionName, object[] Parameters, bool ExclusiveResponse)
        {
            ServiceCommand SendCommand = new ServiceCommand(FunctionName,
                Parameters, (_UseIPaddressing ?
                _MSMQClientOfProxy.LocalIP : _MSMQClientOfProxy.LocalHostName));
            // ExclusiveResponse is passed to the command unchanged, and the method returns
            // whatever string SendMessage yields.
            SendCommand.ExclusiveResponse = ExclusiveResponse;
            SendCommand.SourceID = _LocalQueuename;
            return _MSMQClientOfProxy.SendMessage(SendCommand);
        }

        public string ForwardFunctionCall(string FunctionName, object[] Parameters)
        {
            // Same as the three-argument form with ExclusiveResponse set to false.
            return ForwardFunctionCall(FunctionName, Parameters, false);
        }

        public Exception LastException
        {
            // Prefers this proxy's own last error and falls back to the receive-side object's
            // error only when none was recorded here.
            get { return _LastException ?? _MSMQServerOfProxy.LastException; }
        }
        #endregion
    }
}
