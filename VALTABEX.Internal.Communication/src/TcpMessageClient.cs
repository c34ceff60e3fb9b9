using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Extensions.Connectivity.Storage;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Web;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Client-Implementation of TCP-Messaging
    /// </summary>
    [Serializable()]
    public class TcpMessageClient : CommunicationCore, IMSMQClient
    {
        private string _ServerLocation;
        private string _QueueName;
        private string _QueueBaseName;
        private int _BeaconCount;
        private TcpMessageServer _MessageServerOfStub;
        private TcpMessageServer _MessageServerOfProxy;
        private TimedQueue<IServiceCommand> _SendQueue;
        protected Exception _LastException;
        private string _PreferredLocalIP = string.Empty;
        private double _MessageTimeout = 600.0;
        private TimeSpan _MessageTimeoutSpan = TimeSpan.FromSeconds(600.0);
        private DateTime _LastBeacon = DateTime.SpecifyKind(DateTime.UtcNow, DateTimeKind.Utc);
        private Dictionary<string, ReceiveBuffer> _Buffers = new Dictionary<string, ReceiveBuffer>();

        [NonSerialized]
        private LogFileWriter _PeerListLogger = Config.GetLogFileWriter("PeerList-Distribution");

        // One connection to each server location, shared by the clients that send to it
        private static Dictionary<string, SocketConnection> _Connections = new Dictionary<string, SocketConnection>();
        private static object _SocketLock = new object();

        /// <summary>
        /// Serialization constructor
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        internal TcpMessageClient(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                _SendQueue = new TimedQueue<IServiceCommand>(SendQueueCallback, TimedQueue<IServiceCommand>.MinimumInterval);

                _MessageTimeout = (double)FieldData.GetValue("_MessageTimeout", typeof(double));
                _MessageTimeoutSpan = (TimeSpan)FieldData.GetValue("_MessageTimeoutSpan", typeof(TimeSpan));
                _PreferredLocalIP = (string)FieldData.GetValue("_PreferredLocalIP", typeof(string));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        #region serialization

        /// <summary>
        /// Implementation of ISerializable: GetObjectData
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);

            FieldData.AddValue("_MessageTimeout", _MessageTimeout);
            FieldData.AddValue("_MessageTimeoutSpan", _MessageTimeoutSpan);
            FieldData.AddValue("_PreferredLocalIP", _PreferredLocalIP);
        }

        #endregion

        private byte[] ReadStream(System.IO.Stream Source, int InitialLength)
        {
            if (InitialLength < 1)
                InitialLength = 32768;

            byte[] Buffer = new byte[InitialLength];
            int Read = 0;
            int Chunk;

            byte[] Buffer2;
            int NextByte;

            while ((Chunk = Source.Read(Buffer, Read, Buffer.Length - Read)) > 0)
            {
                Read += Chunk;

                if (Read == Buffer.Length)
                {
                    NextByte = Source.ReadByte();

                    if (NextByte == -1)
                        return Buffer;

                    Buffer2 = new byte[Buffer.Length * 2];
                    Array.Copy(Buffer, Buffer2, Buffer.Length);
                    Buffer2[Read] = (byte)NextByte;
                    Buffer = Buffer2;
                    Read++;
                }
            }

            byte[] Buffer3 = new byte[Read];
            Array.Copy(Buffer, Buffer3, Read);
            return Buffer3;
        }

        /// <summary>
        /// Local IP address of the messaging module
        /// </summary>
        public string LocalIP
        {
            get { return GetLocalIP(_PreferredLocalIP); }
        }

        /// <summary>
        /// For choosing the "right" local IP-address when there are multiple:
        /// Set to the part that the IP should start with, e.g. set to "192.168" to force a "192.168.x.x" address.
        /// </summary>
        public string PreferredLocalIP
        {
            get { return _PreferredLocalIP; }
            set { _PreferredLocalIP = value; }
        }

        /// <summary>
        /// Local host name of the messaging module
        /// </summary>
        public string LocalHostName
        {
            get { return System.Net.Dns.GetHostName(); }
        }

        /// <summary>
        /// Property for retrieving the setting for the messaging timeout
        /// </summary>
        /// <value>a value representing the message timeout in seconds</value>
        /// <returns>a value representing the message timeout in seconds</returns>
        public double MessageTimeout
        {
            get { return _MessageTimeout; }
            set
            {
                if (value >= 0.0)
                {
                    _MessageTimeout = value;
                    _MessageTimeoutSpan = TimeSpan.FromSeconds(_MessageTimeout);
                }
            }
        }

        /// <summary>
        /// Last time a heartbeat was received from a stub
        /// </summary>
        public DateTime LastBeacon
        {
            get { return _LastBeacon; }
            set
            {
                _LastBeacon = value;
                _BeaconCount++;
            }
        }

        /// <summary>
        /// Count of the beacons received from a stub
        /// </summary>
        public int BeaconCount
        {
            get { return _BeaconCount; }
        }

        /// <summary>
        /// The message server of a proxy is used by the stub to
        /// send answers to the proxy
        /// </summary>
        public IMSMQServer MessageServerOfStub
        {
            get { return _MessageServerOfStub; }
            set { _MessageServerOfStub = value as TcpMessageServer; }
        }

        /// <summary>
        /// The message server of a stub is used by the proxy to
        /// send commands to the stub
        /// </summary>
        public IMSMQServer MessageServerOfProxy
        {
            get { return _MessageServerOfProxy; }
            set { _MessageServerOfProxy = value as TcpMessageServer; }
        }

        /// <summary>
        /// Constructor for creating the client, this is the part that can send messages to servers
        /// </summary>
        public TcpMessageClient() : base()
        {
            _SendQueue =
                new TimedQueue<IServiceCommand>(SendQueueCallback, TimedQueue<IServiceCommand>.MinimumInterval);
        }

        /// <summary>
        /// Set up the send queue, required for the proxies
        /// </summary>
        /// <param name="ServerLocation">Either IP of the server or a DNS name</param>
        /// <param name="QueueName">The name of the queue to send messages to</param>
        /// <returns>true on success, false on failure</returns>
        public bool SetupSendQueue(string ServerLocation, string QueueName)
        {
            bool Ret = false;

            try
            {
                _ServerLocation = ServerLocation.Trim();
                _QueueName = QueueName;

                _QueueBaseName = _QueueName.Replace("[VALTABEX.Server]", string.Empty).Replace("[VALTABEX.Client]", string.Empty).Split('{')[0];

                Ret = true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine("### " + DateTime.Now.ToString() + ": SetupSendQueue: " + ex.Message);
                _LastException = ex;
            }

            return Ret;
        }

        private void RaiseOnMessageReceivedWorker(Object state)
        {
            if (_MessageServerOfProxy != null)
            {
                _MessageServerOfProxy.RaiseOnMessageReceivedWorker(state);
            }
        }

        /// <summary>
        /// Async callback function, that calls the callback function that has been provided for this client to
        /// notify about new messages (answers) received
        /// </summary>
        /// <param name="asyncResult"></param>
        private void ReceiveHandler(IAsyncResult asyncResult)
        {
            SocketConnection SC = (SocketConnection)asyncResult.AsyncState;

            try
            {
                string TCPSourceKey = SC.AddressAsString;

                if (!_Buffers.ContainsKey(TCPSourceKey))
                {
                    _Buffers[TCPSourceKey] = new ReceiveBuffer();
                }

                int RealReceiveBytes = SC.WorkSocket.EndReceive(asyncResult);

                if (RealReceiveBytes > 0)
                {
                    // Process received bytes. TCP/IP is a streaming protocol and doesn't guarantee complete message bounds,
                    // so multiple messages can arrive in the buffer or a message could be fragmented. To compensate for these
                    // semantics what we need is

                    // - a buffer pre-pended with the expected complete message length, this allows us to determine whether
                    //   we already have an entire message and whether we should expect more

                    // - an optional receive buffer to store incomplete messages while we wait to receive the rest of them

                    int CurrentByteIndex = 0;

                    // While we have more bytes to process
                    while (CurrentByteIndex < RealReceiveBytes)
                    {
                        // At the start of the receiveing of a new message, we must start by obtaining the expected message length
                        if (!_Buffers[TCPSourceKey].Pending)
                        {
                            // Process the message size (which may arrive in several receives) and re-initialize the receive buffer
                            int MessageLength;
                            if (!_Buffers[TCPSourceKey].ReadHead(SC.ReceiveBuffer, ref CurrentByteIndex, RealReceiveBytes, out MessageLength))
                                break;

                            if (MessageLength < 0)
                                throw new ProtocolViolationException("Invalid message length " + MessageLength + " received from " + TCPSourceKey);

                            _Buffers[TCPSourceKey].Initialize(MessageLength);
                        }

                        // Whether we have a new complete message or are potentially still waiting for one to come back, we need
                        // to check how many bytes we can even import
                        int BytesToImport = RealReceiveBytes - CurrentByteIndex;

                        // If we can't import all remaining bytes, then we only want to import the number of bytes remaining
                        // in the current message - if we imported more we would potentially have overlap from the current message
                        // into the next one, and they would become mixed up.
                        int BytesToCopy = _Buffers[TCPSourceKey].RemainingBytes > BytesToImport ? BytesToImport : _Buffers[TCPSourceKey].RemainingBytes;

                        // At this time we know how many bytes to import, so we need to adjust the message buffer and move over what marks the current
                        // message.
                        byte[] TempBuffer = new byte[BytesToCopy];
                        Array.Copy(SC.ReceiveBuffer, CurrentByteIndex, TempBuffer, 0, BytesToCopy);
                        CurrentByteIndex += BytesToCopy;

                        _Buffers[TCPSourceKey].Append(TempBuffer);

                        // Have we received the complete message?
                        if (_Buffers[TCPSourceKey].Complete)
                        {
                            // Deserialize the message
                            IServiceCommand Command = Config.UseTcpCompression ? ServiceCommand.Deserialize(_Buffers[TCPSourceKey].Data.Decompress()) : ServiceCommand.Deserialize(_Buffers[TCPSourceKey].Data);

                            if (Command != null)
                            {
                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(RaiseOnMessageReceivedWorker), Command);
                            }

                            _Buffers[TCPSourceKey].Reset();
                        }
                    }
                }

                // Start new receive
                if (RealReceiveBytes > 0)
                    SC.WorkSocket.BeginReceive(SC.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, 0, new AsyncCallback(ReceiveHandler), SC);
                else
                {
                    // Connection closed by the server: drop partial data and close the socket so the next send reconnects
                    _Buffers.Remove(TCPSourceKey);
                    SC.WorkSocket.Close();
                }
            }
            catch (Exception ex)
            {
                string MethodName = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                _LastException = ex;

                _Buffers.Remove(SC.AddressAsString);
                SC.WorkSocket.Close();
            }
        }

        /// <summary>
        /// Callment for the queue of messages that are waiting to be sent
        /// </summary>
        /// <param name="Commands">all commands that are still in the queue</param>
        private void SendQueueCallback(IServiceCommand[] Commands)
        {
            try
            {
                SocketConnection Connection;
                lock (_SocketLock)
                {
                    if (!_Connections.TryGetValue(_ServerLocation, out Connection) || !Connection.WorkSocket.Connected)
                    {
                        IPAddress OurServerIP;
                        // is it an explicit IP address?
                        if (!IPAddress.TryParse(_ServerLocation, out OurServerIP))
                        {
                            IPHostEntry OurServerEntry = Dns.GetHostEntry(_ServerLocation);
                            OurServerIP = OurServerEntry.AddressList.Where(a => a.AddressFamily ==
                                    AddressFamily.InterNetwork).FirstOrDefault();
                        }

                        IPEndPoint OurEndpoint = new IPEndPoint(OurServerIP, Config.TcpMessagingPort);

                        Socket NewSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        NewSocket.Connect(OurEndpoint);

                        Connection = new SocketConnection(NewSocket);
                        _Connections[_ServerLocation] = Connection;
                        NewSocket.BeginReceive(Connection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, 0, new AsyncCallback(ReceiveHandler), Connection);
                    }
                }
                int SendPort = ((IPEndPoint)Connection.WorkSocket.LocalEndPoint).Port;

                for (int i = 0; i < Commands.Length; i++)
                {

                    try
                    {
                        // Prepare message and send it
                        Commands[i].ClientSendPort = SendPort;

                        byte[] MessagePayload = Config.UseTcpCompression ? Commands[i].Serialize().Compress().ToTCPMessageByteArray() : Commands[i].Serialize().ToTCPMessageByteArray();

                        if (_PeerListLogger != null && Commands[i].FunctionName == "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty")
                        {
                            _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendQueueCallback", Commands[i].ID, "Send from queue", MessagePayload.Length.ToString() }, System.Diagnostics.EventLogEntryType.Information);
                        }
                        Connection.WorkSocket.Send(MessagePayload);

                        System.Threading.Thread.Sleep(50);
                    }
                    catch (Exception ex)
                    {
                        if (_PeerListLogger !=  null && Commands[i].FunctionName == "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty")
                        {
                            _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendQueueCallback", Commands[i].ID, ex.Message }, System.Diagnostics.EventLogEntryType.Error);
                        }
                        System.Diagnostics.Debug.WriteLine("### " + DateTime.Now.ToString() + ": SendQueueCallback in TcpMessageClient: " + ex.Message);
                    }

                }
            }
            catch (System.Net.Sockets.SocketException ex)
            {
                if (_PeerListLogger != null)
                {
                    _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendQueueCallback", "Socket exception of " + _QueueName, ex.Message }, System.Diagnostics.EventLogEntryType.Error);
                }
                String MethodName = String.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                _LastException = ex;

                lock (_SocketLock)
                {
                    _Connections.Remove(_ServerLocation);
                }
            }
            catch (Exception ex)
            {
                if (_PeerListLogger != null)
                {
                    _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendQueueCallback", "Generic exception of " + _QueueName, ex.Message }, System.Diagnostics.EventLogEntryType.Error);
                }
                String MethodName = String.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                _LastException = ex;
            }
        }

        /// <summary>
        /// Sending messages to receiver using service access point
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        public string SendMessage(IServiceCommand Command
        )
        {
            if (Config.CommunicationStopped) return string.Empty;
            
            string Ret = string.Empty;

            try
            {
                if (_MessageServerOfStub == null || Config.TcpMessagingConcept == TcpMessagingConcept.Client)
                {
                    if (_PeerListLogger != null && Command.FunctionName == "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty")
                    {
                        _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendMessage", Command.ID, "Place in queue" }, System.Diagnostics.EventLogEntryType.Information);
                    }

                    _SendQueue.EnqueueWithLock(Command);
                }
                else
                {
                    if (_PeerListLogger != null && Command.FunctionName == "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty")
                    {
                        _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendMessage", Command.ID, "Send direct" }, System.Diagnostics.EventLogEntryType.Information);
                    }
                    _MessageServerOfStub.SendMessage(Command, _ServerLocation);
                }

                Ret = System.Guid.NewGuid().ToString();
            }
            catch (Exception ex)
            {
                if (_PeerListLogger != null && Command.FunctionName == "VALTABEX.Internal.Communication.ServiceProxy.DistributeProperty")
                {
                    _PeerListLogger.AppendEntryAsync(new string[] { "TcpMessageClient.SendMessage", Command.ID, ex.Message }, System.Diagnostics.EventLogEntryType.Error);
                }
                String MethodName = String.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                _LastException = ex;
            }

            return Ret;
        }

        public bool SetupMulticastSender(string MulticastAddress)
        {
            return false;
        }

        public string MulticastMessage(IServiceCommand Command)
        {
            return string.Empty;
        }

        public Exception LastException
        {
            get { return _LastException; }
        }
    }
}
