/*
 * Accepts TCP connections on one listener shared by the whole process, rebuilds length-framed
 * messages from each connection's byte stream into service commands, and hands each command to the
 * instance registered under the command's source base name. SetupReceiveQueue must be called
 * first: it may start the shared listener and it registers this instance in a static name table.
 * Accepted sockets go into a static connection table keyed by remote end point. ReceiveHandler
 * keeps a chain of BeginReceive calls running and feeds the bytes into ReceiveBuffer objects. Each
 * completed payload is deserialized on a thread-pool thread and raised as OnMessageReceived.
 * SendMessage writes through the same connection table, and caught errors are stored in
 * LastException instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;

namespace VALTABEX.Internal.Communication
{
    /// <summary>
    /// Class TcpMessageServer implements secondary core IMSMQServer.
    /// This class provides message receiving and sending via TCP socket connections.
    /// </summary>
    [Serializable()]
    public class TcpMessageServer : CommunicationCore, IMSMQServer
    {
        /// <summary>
        /// Creates a new TcpMessageServer.
        /// </summary>
        public TcpMessageServer()
        {
        }

        /// <summary>
        /// Occurs when a new ServiceCommand arrives for this receiver.
        /// </summary>
        public event MSMQServerEvent OnMessageReceived
        {
            // Lock-free subscribe: combine the handler with the delegate read last, and store the
            // result only if the field still holds that delegate. If another thread changed it in
            // between, CompareExchange returns the newer delegate and the loop retries with it, so
            // no concurrent subscription is lost.
            add
            {
                MSMQServerEvent onMessageReceivedWorker;
                MSMQServerEvent onMessageReceived = this._OnMessageReceived;
                do
                {
                    onMessageReceivedWorker = onMessageReceived;
                    MSMQServerEvent onMessageReceivedWorker2 = (MSMQServerEvent)Delegate.Combine(onMessageReceivedWorker, value);
                    onMessageReceived = Interlocked.CompareExchange<MSMQServerEvent>(ref this._OnMessageReceived, onMessageReceivedWorker2, onMessageReceivedWorker);
                }
                while (onMessageReceived != onMessageReceivedWorker);
            }
            // Same compare-and-swap retry loop as add, using Delegate.Remove; removing a handler
            // that was never added leaves the list unchanged.
            remove
            {
                MSMQServerEvent onMessageReceivedWorker;
                MSMQServerEvent onMessageReceived = this._OnMessageReceived;
                do
                {
                    onMessageReceivedWorker = onMessageReceived;
                    MSMQServerEvent onMessageReceivedWorker2 = (MSMQServerEvent)Delegate.Remove(onMessageReceivedWorker, value);
                    onMessageReceived = Interlocked.CompareExchange<MSMQServerEvent>(ref this._OnMessageReceived, onMessageReceivedWorker2, onMessageReceivedWorker);
                }
                while (onMessageReceived != onMessageReceivedWorker);
            }
        }

        /// <summary>
        /// Raises the OnMessageReceived event.
        /// </summary>
        /// <param name="e">MSMQServerEventArgs object.</param>
        public void RaiseOnMessageReceived(MSMQServerEventArgs e)
        {
            try
            {
                // Copying the field to a local first means a concurrent unsubscribe cannot turn it
                // null between the check and the call.
                MSMQServerEvent onMessageReceived = this._OnMessageReceived;
                if (onMessageReceived != null)
                    onMessageReceived(this, e);
            }
            catch (Exception ex)
            {
                // Handler exceptions are swallowed here. In a multicast invocation, a throwing
                // handler stops the handlers after it from running.
                Debug.WriteLine("### " + DateTime.Now.ToString() + ": RaiseOnMessageReceived: " + ex.Message);
                _LastException = ex;
            }
        }

        /// <summary>
        /// Configures the receive queue. This method must be called once before messages can be handled.
        /// </summary>
        /// <param name="QueueName">Name of the queue.</param>
        /// <param name="PurgeQueue">true, if queue should be cleared.</param>
        /// <param name="AutoRemove">true, if queue should be removed on dispose.</param>
        /// <returns>true, if succeeded.</returns>
        public bool SetupReceiveQueue(string QueueName, string MulticastAddress, bool PurgeQueue, bool AutoRemove)
        {
            bool retVal = false;

            try
            {
                // _Listener is static, so only the first successful call in the process creates
                // it; later instances only register their names.
                if (_Listener == null)
                {
                    // If a multicast address is given and the concept is not Auto, no listener is
                    // started, but the instance is still registered below.
                    if (string.IsNullOrEmpty(MulticastAddress) || Config.TcpMessagingConcept == TcpMessagingConcept.Auto)
                    {
                        _Listener = new TcpListener(IPAddress.Any, Config.TcpMessagingPort);
                        _Listener.Start();
                        // Accepting is asynchronous; AcceptSocketHandler re-arms the accept after
                        // each completion.
                        _Listener.BeginAcceptSocket(AcceptSocketHandler, null);
                    }
                }

                _QueueName = QueueName;
                // Example: "[VALTABEX.Server][Projects]{abc}" loses the tag to give
                // "[Projects]{abc}", and splitting at '{' keeps "[Projects]".
                // RaiseOnMessageReceivedWorker derives keys from SourceID the same way, so the two
                // must stay in step.
                _QueueBaseName = _QueueName.Replace("[VALTABEX.Server]", string.Empty).Replace("[VALTABEX.Client]", string.Empty).Split('{')[0];

                // The indexer overwrites, so a later instance with the same base name replaces the
                // earlier one as receiver.
                _TcpMessageServers[_QueueBaseName] = this;

                retVal = true;
            }
            catch (Exception ex)
            {
                Debug.WriteLine("### " + DateTime.Now.ToString() + ": SetupReceiveQueue: " + ex.Message);
                _LastException = ex;
            }

            return retVal;
        }

        /// <summary>
        /// Sends a ServiceCommand to the connected receivers.
        /// </summary>
        /// <param name="Command">ServiceCommand to send.</param>
        public void SendMessage(IServiceCommand Command, string ServerLocation)
        {
            try
            {
                lock (_ConnectionsLock)
                {
                    // Broadcast commands, and commands without a client port, go to every open
                    // connection.
                    if (Command.IsBroadcasted || Command.ClientSendPort == 0)
                    {
                        // Avoid sending the same broadcast package to multiple connections
                        if (_LastBroadcastID != Command.ID)
                        {
                            // Only the last ID is remembered. The same ID sent twice in a row is
                            // dropped, but it is sent again once another broadcast came in
                            // between.
                            _LastBroadcastID = Command.ID;
                            lock (_ConnectionsLock)
                            {
                                foreach (var Connection in _Connections)
                                {
                                    Connection.Value.SendMessage(Command);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The key is the location and the port joined by a colon, for example
                        // "host" and 5000 give "host:5000". It must equal the RemoteEndPoint
                        // string that AcceptSocketHandler stored, or nothing is sent.
                        var Location = ServerLocation + ":" + Command.ClientSendPort;
                        lock (_ConnectionsLock)
                        {
                            // An unknown location is ignored silently.
                            if (_Connections.ContainsKey(Location))
                            {
                                _Connections[Location].SendMessage(Command);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("### " + DateTime.Now.ToString() + ": SendMessage: " + ex.Message);
                _LastException = ex;
            }
        }

        /// <summary>
        /// Worker thread raises OnMessageReceived event.
        /// </summary>
        /// <param name="state">Object Command.</param>
        internal void RaiseOnMessageReceivedWorker(object state)
        {
            try
            {
                // If state is not an IServiceCommand, Command is null and the next line throws;
                // that exception is caught and logged.
                IServiceCommand Command = state as IServiceCommand;

                string key = Command.SourceID.Replace("[VALTABEX.Server]", string.Empty).Replace("[VALTABEX.Client]", string.Empty).Split('{')[0];

                // Commands from the communication test source go to the "[VALTABEXProjects]"
                // receiver when no test receiver is registered.
                if (key == "[Internal.CommunicationTest]"
                    && !_TcpMessageServers.ContainsKey("[Internal.CommunicationTest]"))
                {
                    key = "[VALTABEXProjects]";
                }

                // A command whose key has no registered receiver is dropped without a log entry.
                if (_TcpMessageServers.ContainsKey(key))
                {
                    _TcpMessageServers[key].RaiseOnMessageReceived(new MSMQServerEventArgs(Command));
                }
            }
            catch (Exception ex)
            {
                string MethodName = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, EventLogEntryType.Error);
                _LastException = ex;
            }
        }

        /// <summary>
        /// Implements callback method interface for BeginAcceptSocket.
        /// </summary>
        /// <param name="asyncResult">Result object as required in callback delegate method.</param>
        private void AcceptSocketHandler(IAsyncResult asyncResult)
        {
            try
            {
                SocketConnection Connection;
                try
                {
                    Connection = new SocketConnection(_Listener.EndAcceptSocket(asyncResult));
                }
                finally
                {
                    // Re-arming in finally keeps the listener accepting even if EndAcceptSocket
                    // throws for this one connection.
                    _Listener.BeginAcceptSocket(AcceptSocketHandler, null);
                }
                lock (_ConnectionsLock)
                {
                    // A connection from an end point already in the table replaces the old entry
                    // without closing it.
                    _Connections[Connection.RemoteEndPoint] = Connection;
                }
                // Starts the receive chain for this socket; ReceiveHandler re-arms itself after
                // each chunk.
                Connection.WorkSocket.BeginReceive(Connection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHandler), Connection);
            }
            catch (Exception ex)
            {
                string MethodName = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, EventLogEntryType.Error);
                _LastException = ex;
            }
        }

        /// <summary>
        /// Implements callback method interface for BeginReceive.
        /// </summary>
        /// <param name="asyncResult">Result object as required in callback delegate method.</param>
        private void ReceiveHandler(IAsyncResult asyncResult)
        {
            // Read before the try so that both catch blocks can remove this connection.
            SocketConnection Connection = (SocketConnection)asyncResult.AsyncState;

            try
            {
                string Key = Connection.RemoteEndPoint;

                // All accepted sockets are handled by the instance that started the listener, so
                // this instance's _Buffers holds the partial messages for every remote end point.
                if (!_Buffers.ContainsKey(Key))
                {
                    _Buffers[Key] = new ReceiveBuffer();
                }

                // A result of zero bytes means the remote side closed the connection in an orderly
                // way.
                int Size = Connection.WorkSocket.EndReceive(asyncResult);
                if (Size > 0)
                {
                    int Start = 0;

                    // One chunk may hold the tail of one message, several whole messages and the
                    // head of the next one, so it is consumed in a loop.
                    while (Start < Size)
                    {
                        if (!_Buffers[Key].Pending)
                        {
                            int Total;
                            // ReadHead reads the frame header, moves Start past it and gives the
                            // payload length. If it returns false, the loop stops and the next
                            // receive is armed.
                            if (!_Buffers[Key].ReadHead(Connection.ReceiveBuffer, ref Start, Size, out Total))
                                break;
                            _Buffers[Key].Initialize(Total);
                        }

                        int MaxPossible = Size - Start;
                        // Takes the smaller of the bytes left in the chunk and the bytes still
                        // missing. Example: Size 1000, Start 100, 300 missing gives Possible 300,
                        // so Start becomes 400 and the loop goes on to the next header.
                        int Possible = _Buffers[Key].RemainingBytes > MaxPossible ? MaxPossible : _Buffers[Key].RemainingBytes;
                        byte[] Buffer = new byte[Possible];
                        Array.Copy(Connection.ReceiveBuffer, Start, Buffer, 0, Possible);
                        Start += Possible;
                        _Buffers[Key].Append(Buffer);
                        if (_Buffers[Key].Complete)
                        {
                            // Config.UseTcpCompression must match the sender's setting, or the
                            // payload will not deserialize; a null result is skipped.
                            IServiceCommand Command = (Config.UseTcpCompression ? ServiceCommand.Deserialize(_Buffers[Key].Data.Decompress()) : ServiceCommand.Deserialize(_Buffers[Key].Data));
                            if (Command != null)
                            {
                                // Handlers run on the thread pool so that slow subscribers do not
                                // hold up reading from the socket.
                                ThreadPool.QueueUserWorkItem(RaiseOnMessageReceivedWorker, Command);
                            }
                            // Reset clears Pending, so the next pass through the loop reads a
                            // fresh header.
                            _Buffers[Key].Reset();
                        }
                    }
                }
                else
                {
                    // The remote side closed the connection
                    lock (_ConnectionsLock)
                    {
                        if (_Connections.ContainsKey(Key))
                        {
                            _Connections[Key].Close(true);
                            _Connections.Remove(Key);
                        }
                    }
                    // Returning without BeginReceive ends the receive chain for this socket.
                    return;
                }

                // Re-armed only after the whole chunk has been consumed, because
                // Connection.ReceiveBuffer is reused by the next receive.
                Connection.WorkSocket.BeginReceive(Connection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHandler), Connection);
            }
            catch (SocketException)
            {
                // Socket errors drop the connection without a log entry; other errors below are
                // logged first.
                lock (_ConnectionsLock)
                {
                    if (_Connections.ContainsKey(Connection.RemoteEndPoint))
                    {
                        _Connections[Connection.RemoteEndPoint].Close(true);
                        _Connections.Remove(Connection.RemoteEndPoint);
                    }
                }
            }
            catch (Exception ex)
            {
                string MethodName = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(MethodName + ex.Message, EventLogEntryType.Error);
                _LastException = ex;
                lock (_ConnectionsLock)
                {
                    if (_Connections.ContainsKey(Connection.RemoteEndPoint))
                    {
                        _Connections[Connection.RemoteEndPoint].Close(true);
                        _Connections.Remove(Connection.RemoteEndPoint);
                    }
                }
            }
        }

        #region Tcp part

        /// <summary>
        /// Local IP address.
        /// </summary>
        public string LocalIP
        {
            get
            {
                // Computed on each read by GetLocalIP, with the preferred address passed as a
                // hint.
                return GetLocalIP(_PreferredLocalIP);
            }
        }

        /// <summary>
        /// PreferredLocalIP is a hint to GetLocalIP when selecting the local from a couple of
        /// alternatives.
        /// </summary>
        public string PreferredLocalIP
        {
            get
            {
                return _PreferredLocalIP;
            }
            set
            {
                _PreferredLocalIP = value;
            }
        }

        /// <summary>
        /// Local hostname.
        /// </summary>
        public string LocalHostName
        {
            get
            {
                return Dns.GetHostName();
            }
        }

        /// <summary>
        /// GetObjectData implements the ISerializable.GetObjectData(...) member. Don't use this member directly.
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // The "_PreferredLocalIP" entry name must match the one read back in the deserializing
            // constructor.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_PreferredLocalIP", _PreferredLocalIP);
        }

        /// <summary>
        /// Deserializing constructor for implementing ISerializable. Don't use this contructor directly.
        /// </summary>
        /// <param name="FieldData"></param>
        /// <param name="Context"></param>
        internal TcpMessageServer(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                // If the entry is missing, GetValue throws, a warning is logged, and the field
                // keeps its string.Empty initializer.
                _PreferredLocalIP = (string)FieldData.GetValue("_PreferredLocalIP", typeof(string));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        #endregion

        #region Interface implementation for IMSMQServer

        /// <summary>
        /// Exception of the last occured error (not serializable).
        /// </summary>
        public Exception LastException
        {
            get { return _LastException; }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// String containing the name of the queue.
        /// </summary>
        private string _QueueName;

        /// <summary>
        /// Name of the queue before first '{'.
        /// </summary>
        private string _QueueBaseName;

        /// <summary>
        /// Event that fires when a new message arrives.
        /// </summary>
        private MSMQServerEvent _OnMessageReceived;

        /// <summary>
        /// Exception of the last occured error (not serializable).
        /// </summary>
        protected Exception _LastException = null;
        
        #endregion

        #region Tcp members

        /// <summary>
        /// One listener for the process, shared by all instances; its callbacks are bound to the
        /// instance that created it.
        /// </summary>
        private static TcpListener _Listener = null;
        private static object _ListenerLock = new object();
        /// <summary>
        /// Partial-message state per remote end point; entries stay in place after their connection
        /// is closed.
        /// </summary>
        private Dictionary<string, ReceiveBuffer> _Buffers = new Dictionary<string, ReceiveBuffer>();
        /// <summary>
        /// ID of the last broadcast sent, compared in SendMessage.
        /// </summary>
        private string _LastBroadcastID = string.Empty;
        private string _PreferredLocalIP = string.Empty;
        /// <summary>
        /// Maps a queue base name to the instance that raises events for it; filled by
        /// SetupReceiveQueue.
        /// </summary>
        private static readonly Dictionary<string, TcpMessageServer> _TcpMessageServers = new Dictionary<string, TcpMessageServer>();
        /// <summary>
        /// All open connections in the process, keyed by remote end point, shared by every instance
        /// for sending and receiving.
        /// </summary>
        private static readonly Dictionary<string, SocketConnection> _Connections = new Dictionary<string, SocketConnection>();
        /// <summary>
        /// Guards _Connections across accept, receive and send threads.
        /// </summary>
        private static readonly object _ConnectionsLock = new object();

        #endregion
    }
}
