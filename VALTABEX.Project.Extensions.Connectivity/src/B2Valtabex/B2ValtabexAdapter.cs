#region File Description
/*
 * B2ValtabexAdapter.cs
 * Provides connectivity services to the B2Valtabex infrastructure.
 */
#endregion

#region Using Directives
using System.Collections.Generic;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Timers;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using Timer = System.Timers.Timer;
#endregion

namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
    /// <summary>
    /// Listens on B2ValtabexPort for TCP clients and rebuilds framed requests for each remote
    /// endpoint. It calls the named public method on the Logic object through reflection and sends
    /// the JSON reply back on the same connection. Outgoing values, events and information go into
    /// timed queues, and the queues' send callbacks push serialized messages to open connections.
    /// _Connections, guarded by _ConnectionsLock, is the state that the accept, receive,
    /// maintenance and send paths share. Start must run before anything is received, and Logic must
    /// be set before any request can be answered.
    /// </summary>
    public class B2ValtabexAdapter : Identity, IValueDistributor, IEventDistributor, IInformationDistributor
    {
        #region Members

        #region Action Handling Related

        /// <summary>
        /// Target object for incoming method calls; together with _LogicType it must be non-null or
        /// InvokeAndRespondAsync drops the request.
        /// </summary>
        private object _Logic = null;
        /// <summary>
        /// Type of _Logic, cached by the Logic setter so method lookups by name need not call
        /// GetType on every request.
        /// </summary>
        private Type _LogicType = null;
        /// <summary>
        /// Resolved InvokeTarget per requested method name, filled lazily by invokeAndRespondWorker
        /// under a lock on this dictionary. Keys are method names only and do not record which
        /// Logic type they were resolved against.
        /// </summary>
        private readonly Dictionary<string, InvokeTarget> _InvokeTargets = new Dictionary<string, InvokeTarget>();
        /// <summary>
        /// Serializer used for replies and outgoing messages; its compression flag is set once in
        /// the constructor.
        /// </summary>
        private JsonTools _JsonTools = new JsonTools();

        #endregion

        #region Message Queues

        /// <summary>
        /// Each queue is built with its send callback and the shared interval; the callback later
        /// receives the collected items as an array.
        /// </summary>
        private readonly TimedQueue<QueuedB2ValtabexValue> _ValueQueue;
        private readonly TimedQueue<QueuedEventData> _EventDataQueue;
        private readonly TimedQueue<QueuedInformation> _InformationQueue;

        /// <summary>
        /// Created in Start and stopped in Stop; AcceptSocketHandler re-arms it after every accept.
        /// </summary>
        private TcpListener _TcpListener = null;
        /// <summary>
        /// Open connections keyed by their RemoteEndPoint string; a second connection with the same
        /// key replaces the earlier entry. All reads and writes go through _ConnectionsLock.
        /// </summary>
        private readonly Dictionary<string, SocketConnection> _Connections = new Dictionary<string, SocketConnection>();
        private readonly object _ConnectionsLock = new object();


        #endregion

        #region Connection Maintenance

        /// <summary>
        /// Fires every 3000 ms once Start enables it, and drives
        /// connectionMaintenanceTimer_Elapsed.
        /// </summary>
        private Timer _ConnectionMaintenanceTimer = new Timer(3000);

        #endregion

        /// <summary>
        /// Partial-message state per remote endpoint, so a request split across several receives
        /// can be put back together; access is locked on the dictionary itself.
        /// </summary>
        private Dictionary<string, ReceiveBuffer> _Buffers = new Dictionary<string, ReceiveBuffer>();
        private byte[] _BeaconMessage;
        #endregion
        /// <summary>
        /// Its handler is attached in the constructor, but the timer is left disabled.
        /// </summary>
        private Timer _BeaconTimer = new Timer(5000);

        /// <summary>
        /// queueInterval is handed unchanged to all three timed queues. useCompression is applied
        /// both to this adapter's serializer and to the JsonTools that SocketConnection holds at
        /// type level, so the setting reaches every SocketConnection.
        /// </summary>
        public B2ValtabexAdapter(string senderIP, int b2bConPort, int queueInterval, bool useCompression)
        {
            this.SenderIP = senderIP;
            this.B2ValtabexPort = b2bConPort;
            _ValueQueue = new TimedQueue<QueuedB2ValtabexValue>(sendQueuedValues, queueInterval);
            _EventDataQueue = new TimedQueue<QueuedEventData>(sendQueuedEventData, queueInterval);
            _InformationQueue = new TimedQueue<QueuedInformation>(sendQueuedInformation, queueInterval);
            this._BeaconMessage = "Hello".ToTCPMessageByteArray();
            this._BeaconTimer.Elapsed += new ElapsedEventHandler(beaconTimer_Elapsed);
            this._BeaconTimer.Enabled = false;
            this._JsonTools.UseCompression = useCompression;
            SocketConnection._JsonTools.UseCompression = useCompression;
        }

        /// <summary>
        /// ID beim Sender
        /// </summary>
        public string SenderIP { get; private set; }
        /// <summary>
        /// Der Port, der in der B2Valtabex-Verbindung genutzt wird
        /// </summary>
        public int B2ValtabexPort { get; private set; }

        /// <summary>
        /// Setting a value also caches its runtime type for reflection lookups; the setter calls
        /// GetType, so it needs a non-null object.
        /// </summary>
        public object Logic
        {
            get { return _Logic; }
            set
            {
                _Logic = value;
                _LogicType = _Logic.GetType();
            }
        }

        /// <summary>
        /// Snapshot of the current connection keys, copied into a new array.
        /// </summary>
        public string[] Connections
        {
            get { return _Connections.Keys.ToArray(); }
        }

        #region Action Handling

        /// <summary>
        /// Wraps a method's return value for the reply. A List&lt;string&gt; becomes string values
        /// at index 0, a bool[] becomes bool values at index 0, and anything else, including null,
        /// goes into AnyValue.
        /// </summary>
        private ValueWrapper CreateResultWrapper(object value)
        {
            ValueWrapper result = new ValueWrapper();

            if (value is List<string>)
            {
                result.SetStringValues(0, ((List<string>)value).ToArray());
                return result;
            }
            if (value is bool[])
            {
                result.SetBoolValues(0, (bool[])value);
                return result;
            }

            result.AnyValue = value;
            return result;
        }

        /// <summary>
        /// Runs on a thread-pool thread for each complete request. It parses the method name and
        /// parameters, resolves and caches the method, invokes it on _Logic and sends exactly one
        /// reply. The reply is 406, 400, 404 or 422 for an empty name, bad data, an unknown method
        /// or a failed call, and a normal response otherwise.
        /// </summary>
        private void invokeAndRespondWorker(object state)
        {
            // Requests that are still being dispatched while the controller shuts down get no
            // reply at all.
            if (Static.Globals.Controller.IsStopping)
                return;

            DataFromConnection dataFromConnection = state as DataFromConnection;
            SocketConnection serverConnection = dataFromConnection.Connection;
            string request = dataFromConnection.Data;
            string responseMessage = string.Empty;
            string method = string.Empty;


            ValueWrapper parameters = new ValueWrapper();
            try
            {
                // The method name arrives through the out parameter; when parsing throws, method
                // stays empty and the 400 reply quotes the raw request.
                parameters = _JsonTools.ExtractRequestParameters(request, out method);

                if (string.IsNullOrEmpty(method))
                {
                    responseMessage = _JsonTools.CreateInformationSerialization(406, "Method name must not be empty.");
                    serverConnection.SendMessageAsync(responseMessage);
                    return;
                }
            }
            catch (Exception e)
            {
                string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + e.Message, EventLogEntryType.Error);

                responseMessage = _JsonTools.CreateInformationSerialization(400, string.Format("Could not deserialize data: {0}.\r\nException: {1}", request, e.Message));
                serverConnection.SendMessageAsync(responseMessage);
                return;
            }

            #region Method Call
            #region Prepare Method Invocation

            InvokeTarget invokeTarget;
            // The lookup and the insert happen under one lock, so two concurrent requests for a
            // new name resolve it once and then share the same InvokeTarget.
            lock (_InvokeTargets)
            {
                if (!_InvokeTargets.ContainsKey(method))
                {
                    // GetMethod with only a name finds public methods of the Logic type; a name
                    // that matches nothing yields null and therefore the 404 reply.
                    MethodInfo targetMethod = _LogicType.GetMethod(method);
                    if (targetMethod == null)
                    {
                        responseMessage = _JsonTools.CreateInformationSerialization(404, "Method not found.", method, parameters);
                        serverConnection.SendMessageAsync(responseMessage);
                        return;
                    }
                    else
                    {
                        // The result of InvokeTarget.GetFromCache is stored under the requested
                        // name, and later requests for that name skip reflection.
                        _InvokeTargets[method] = InvokeTarget.GetFromCache(targetMethod);
                    }
                }
                invokeTarget = _InvokeTargets[method];
            }

            #endregion

            ValueWrapper result = new ValueWrapper();

            try
            {
                // Parameters are turned into the argument array for the target method; a mismatch
                // throws and ends up as a 422 reply.
                object[] argumentArray = invokeTarget.AssembleInvokeParameters(parameters);
                object invokeResult = invokeTarget.Method.Invoke(_Logic, argumentArray);

                // The invoked method must return an object with a public Value property. A null
                // return or a missing property throws here, and the catch turns it into a 422
                // reply.
                object resultValue = invokeResult.GetType().GetProperty("Value").GetValue(invokeResult, null);
                // A method that already builds a ValueWrapper has it passed through as is; any
                // other value is wrapped by CreateResultWrapper.
                if (resultValue is ValueWrapper)
                {
                    result = (ValueWrapper)resultValue;
                }
                else
                {
                    result = CreateResultWrapper(resultValue);
                }
            }
            catch (Exception e)
            {
                string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + e.Message, EventLogEntryType.Error);

                responseMessage = _JsonTools.CreateInformationSerialization(422, string.Format("Could not execute method call.\r\nException: {0}", e.Message), method, parameters);
                serverConnection.SendMessageAsync(responseMessage);
                return;
            }

            #endregion

            // The response echoes the method name and the parsed parameters next to the result, so
            // the client can match it to its request.
            responseMessage = _JsonTools.CreateResponseSerialization(method, parameters, result);
            serverConnection.SendMessageAsync(responseMessage);
        }

        /// <summary>
        /// Hands the request to the thread pool so the receive loop is not blocked by the method
        /// call. It returns false without queuing when no Logic is set; ReceiveHandler ignores that
        /// result, so such a request gets no reply.
        /// </summary>
        private bool InvokeAndRespondAsync(DataFromConnection dataFromConnection)
        {
            if (_Logic == null || _LogicType == null)
                return false;

            return ThreadPool.QueueUserWorkItem(invokeAndRespondWorker, dataFromConnection);
        }

        #endregion

        #region Connection Maintenance

        /// <summary>
        /// Drops connections whose BadSends count has reached 3 or more. The socket is closed and
        /// the entry removed even when Close throws, so a failing connection cannot stay in the
        /// dictionary.
        /// </summary>
        private void connectionMaintenanceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (Static.Globals.Controller.IsStopping)
                return;

            lock (_ConnectionsLock)
            {
                var badSockets = _Connections.Values.Where(connection => connection.BadSends >= 3);

                // ToArray materializes the lazy Where before removals start; removing from
                // _Connections while enumerating the query directly would throw.
                foreach (var connection in badSockets.ToArray())
                {
                    try
                    {
                        connection.Guarded = false;
                        connection.WorkSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        DebugEngine.CreateLogEntry(errorLocation + ex.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        // Clearing WorkSocket happens in finally, so the object no longer holds
                        // the socket whether Close succeeded or not.
                        connection.WorkSocket = null;
                        _Connections.Remove(connection.RemoteEndPoint);
                    }
                }
            }
        }

        #endregion
        private void beaconTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        #region Start & Stop

        /// <summary>
        /// Startet den B2Valtabex-Adapter
        /// </summary>
        public void Start(object state)
        {
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.Start"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.Start" + '\t' + "START" + '\t', EventLogEntryType.SuccessAudit);

            try
            {
                // Binds to every local interface on the configured port; a port already in use
                // throws here, gets logged, and leaves the adapter without a listener or
                // maintenance timer.
                _TcpListener = new TcpListener(System.Net.IPAddress.Any, B2ValtabexPort);
                _TcpListener.Start();

                // Accepting is asynchronous and continues in AcceptSocketHandler, which queues the
                // next accept itself.
                _TcpListener.BeginAcceptSocket(AcceptSocketHandler, null);

                // The handler is attached on every Start call and detached in Stop.
                _ConnectionMaintenanceTimer.Elapsed += connectionMaintenanceTimer_Elapsed;
                _ConnectionMaintenanceTimer.Enabled = true;
            }
            catch (Exception e)
            {
                string desc = System.Reflection.MethodBase.GetCurrentMethod().Name + ":\r\n";
                DebugEngine.CreateLogEntry(desc + e.Message, EventLogEntryType.Error);
            }

            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.Start"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.Start" + '\t' + "END" + '\t', EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Completes one accept, re-arms the listener for the next client, registers the connection
        /// and starts its first asynchronous receive.
        /// </summary>
        private void AcceptSocketHandler(IAsyncResult asyncResult)
        {
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.AcceptSocketHandler"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.AcceptSocketHandler" + '\t' + "START" + '\t', EventLogEntryType.SuccessAudit);

            try
            {
                SocketConnection socketConnection;
                try
                {
                    // Re-arming sits in finally so a failed EndAcceptSocket does not stop the
                    // listener from accepting later clients. After Stop, the re-arm itself throws,
                    // and the outer catch stays silent because the controller is stopping.
                    socketConnection = new SocketConnection(_TcpListener.EndAcceptSocket(asyncResult));
                }
                finally
                {
                    //wait for new client connections
                    _TcpListener.BeginAcceptSocket(AcceptSocketHandler, null);
                }

                lock (_ConnectionsLock)
                {
                    // Registering the connection before the first BeginReceive means replies and
                    // queued sends can reach it as soon as data arrives.
                    _Connections[socketConnection.RemoteEndPoint] = socketConnection;
                }

                // Each receive fills the connection's own ReceiveBuffer, at most BUFFER_SIZE
                // bytes, and hands the same connection on as state to ReceiveHandler.
                socketConnection.WorkSocket.BeginReceive(socketConnection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, ReceiveHandler, socketConnection);
            }
            catch (Exception e)
            {
                if (!Static.Globals.Controller.IsStopping)
                {
                    string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
                }
            }
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.AcceptSocketHandler"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.AcceptSocketHandler" + '\t' + "END" + '\t', EventLogEntryType.SuccessAudit);
        }

        private void ReceiveHandler(IAsyncResult asyncResult)
        {
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.ReceiveHandler"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.ReceiveHandler" + '\t' + "START" + '\t', EventLogEntryType.SuccessAudit);
            // Processes one received chunk. It can finish several messages, or just part of one,
            // before it re-arms the next receive. A zero-byte read means the peer closed, and the
            // connection and its buffer are removed.
            SocketConnection socketConnection = (SocketConnection)asyncResult.AsyncState;

            try
            {
                string remoteEndPoint = socketConnection.RemoteEndPoint;
                ReceiveBuffer receiveBuffer;

                // The buffer for this endpoint is created on first use and then kept across
                // receives, so a message split over several chunks keeps its progress.
                lock (_Buffers)
                {
                    if (!_Buffers.ContainsKey(remoteEndPoint))
                    {
                        _Buffers[remoteEndPoint] = new ReceiveBuffer();
                    }
                    receiveBuffer = _Buffers[remoteEndPoint];
                }

                int bytesRecieved = socketConnection.WorkSocket.EndReceive(asyncResult);
                if (bytesRecieved > 0)
                {
                    int workerIndex = 0;
                    while (workerIndex < bytesRecieved)
                    {
                        // A new header is read only when no message is in progress; otherwise the
                        // chunk continues the message already started.
                        if (!receiveBuffer.Pending)
                        {
                            int messageLength;
                            // ReadHead advances workerIndex through the chunk and supplies
                            // messageLength, which sizes the buffer for the next message. When it
                            // returns false the loop stops, and the rest of this chunk is not
                            // handled in this pass.
                            if (!receiveBuffer.ReadHead(socketConnection.ReceiveBuffer, ref workerIndex, bytesRecieved, out messageLength))
                                break;

                            receiveBuffer.Initialize(messageLength);
                        }

                        int remainingLength = bytesRecieved - workerIndex;
                        // Takes the smaller of what the message still needs and what the chunk has
                        // left. Example: 100 bytes received, header ends at index 4, message needs
                        // 150, so usableLength = min(150, 96) = 96; the remaining 54 bytes come
                        // from later receives. If the message needed only 30, it would complete at
                        // index 34 and the loop would read another header there.
                        int usableLength = receiveBuffer.RemainingBytes > remainingLength ? remainingLength : receiveBuffer.RemainingBytes;
                        byte[] messagePart = new byte[usableLength];

                        Array.Copy(socketConnection.ReceiveBuffer, workerIndex, messagePart, 0, usableLength);
                        workerIndex += usableLength;

                        receiveBuffer.Append(messagePart);

                        if (receiveBuffer.Complete)
                        {
                            // Encoding.Default is the platform's default encoding, so the text
                            // decoding depends on the machine the adapter runs on.
                            string messageComplete = Encoding.Default.GetString(receiveBuffer.Data);

                            InvokeAndRespondAsync(new DataFromConnection(socketConnection, messageComplete));

                            // Reset is needed so the next pass reads a fresh header instead of
                            // appending to a finished message.
                            receiveBuffer.Reset();
                        }
                    }
                    // The next receive is armed only after the whole chunk has been handled, so
                    // chunks from one connection are processed in order.
                    socketConnection.WorkSocket.BeginReceive(socketConnection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, ReceiveHandler, socketConnection);
                }
                else
                {
                    // A zero-byte read is the peer's orderly close; both the reassembly state and
                    // the connection entry are dropped.
                    lock (_Buffers)
                    {
                        _Buffers.Remove(remoteEndPoint);
                    }
                    lock (_ConnectionsLock)
                    {
                        socketConnection.Guarded = false;
                        socketConnection.WorkSocket.Close();
                        socketConnection.WorkSocket = null;
                        _Connections.Remove(remoteEndPoint);
                    }
                }
            }
            catch (Exception e)
            {
                if (!Static.Globals.Controller.IsStopping)
                {
                    string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
                }
            }
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.ReceiveHandler"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.ReceiveHandler" + '\t' + "END" + '\t', EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Stops the TCP listener and closes all connections.
        /// </summary>
        public void Stop()
        {
            // Stopping the listener makes the pending accept complete with an error, which
            // AcceptSocketHandler handles.
            try { _TcpListener.Stop(); }
            catch { }

            _ConnectionMaintenanceTimer.Enabled = false;
            _ConnectionMaintenanceTimer.Elapsed -= connectionMaintenanceTimer_Elapsed;

            lock (_ConnectionsLock)
            {
                foreach (SocketConnection connection in _Connections.Values)
                {
                    try
                    {
                        connection.Guarded = false;
                        connection.WorkSocket.Close();
                    }
                    catch (Exception e)
                    {
                        if (!Static.Globals.Controller.IsStopping)
                        {
                            string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
                        }
                    }
                    finally
                    {
                        connection.WorkSocket = null;
                    }
                }
                // The dictionary is emptied once after the loop, because removing entries while
                // iterating over its Values would throw.
                _Connections.Clear();
            }
        }

        #endregion

        #region Value Queue Send

        /// <summary>
        /// One queued value update. The wire string is built once at enqueue time, so later sends
        /// only copy it.
        /// </summary>
        private class QueuedB2ValtabexValue
        {
            public readonly string TargetLocation;
            public readonly string B2ValtabexValueString;

            public QueuedB2ValtabexValue(string targetLocation, string senderIP, string tag, string value, double timestamp, int quality, int operation)
            {
                TargetLocation = targetLocation;
                // Fields are joined with fixed markers. For example, sender S1, tag T1, value 5,
                // timestamp 3700000000, quality 0 and operation 2 give
                // 0|~°S1|~°T1|#°5|#°3700000000|#°0|#°2. The timestamp is formatted with the
                // current culture.
                B2ValtabexValueString = string.Format("0|~°{0}|~°{1}|#°{2}|#°{3}|#°{4}|#°{5}", senderIP, tag, value, timestamp, quality, operation);
            }
        }
        /// <summary>
        /// Timed-queue callback for values: it groups the batch by target location and sends one
        /// UpdateSubscribedValues message per group.
        /// </summary>
        private void sendQueuedValues(QueuedB2ValtabexValue[] queueItems)
        {
            var locationGroups = queueItems.GroupBy(queueItem => queueItem.TargetLocation);

            foreach (var locationGroup in locationGroups)
            {
                IEnumerable<string> updateValues = locationGroup.Select(item => item.B2ValtabexValueString);

                // Serialisieren
                ValueWrapper updateValueWrapper = new ValueWrapper(1, 0, 0, 0);
                updateValueWrapper.SetStringValues(0, updateValues.ToArray());
                string responseMessage = _JsonTools.CreateResponseSerialization("UpdateSubscribedValues", null, updateValueWrapper);

                //Senden mit Beginn Sender IDs
                IEnumerable<SocketConnection> connections;
                lock (_ConnectionsLock)
                {
                    // Matching is by prefix of the connection key. Location "ab" reaches keys "ab"
                    // and "abc" but not "xab", so one group can go to several connections or to
                    // none. The lazy query is enumerated inside the lock, so it reads the
                    // dictionary under the lock.
                    connections = _Connections.Where(connection => connection.Key.StartsWith(locationGroup.Key)).Select(connection => connection.Value);

                    foreach (SocketConnection connection in connections)
                    {
                        if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedValues"))
                            DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedValues" + '\t' + "SENDING" + '\t' + updateValues.Count().ToString(), EventLogEntryType.SuccessAudit);
                        connection.SendMessageAsync(responseMessage);
                    }
                }
            }
        }

        #endregion

        #region Value Dispatch

        /// <summary>
        /// Queues one value entry per target location; an empty sequence queues nothing and returns
        /// true. A null value makes ToString throw, which is logged and yields false, and entries
        /// already queued for earlier locations stay queued.
        /// </summary>
        public bool DispatchValue(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            bool result = true;
            try
            {
                foreach (var targetLocation in targetLocations)
                {
                    if (DebugEngine.WantTagAudit(sourceTag))
                        DebugEngine.CreateLogEntry(string.Format("[Tag] B2ValtabexAdapter.DispatchValue" + '\t' + "{0}" + '\t' + "{1}" + '\t' + "{2}", sourceTag, value, targetLocation), EventLogEntryType.SuccessAudit);

                    // The timestamp is converted through TimeToSecSince1904 and the quality is
                    // cast to its integer value; the operation is always 2 here.
                    QueuedB2ValtabexValue val = new QueuedB2ValtabexValue(targetLocation, SenderIP, sourceTag, value.ToString(), timeStamp.TimeToSecSince1904(), (int)quality, 2);
                    _ValueQueue.EnqueueWithLock(val);
                }
            }
            catch (Exception e)
            {
                result = false;

                string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
            }
            return result;
        }

        private void dispatchValueAsyncWorker(object state)
        {
            ValueDispatchContainer valueDispatchContainer = state as ValueDispatchContainer;
            if (valueDispatchContainer != null)
            {
                DispatchValue(valueDispatchContainer.TargetLocations, valueDispatchContainer.SourceTag, valueDispatchContainer.Value, valueDispatchContainer.TimeStamp, valueDispatchContainer.Quality);
            }
        }
        /// <summary>
        /// Runs DispatchValue on the thread pool, so its true/false result is lost and failures
        /// show up only in the log.
        /// </summary>
        public void DispatchValueAsync(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            ValueDispatchContainer valueDispatchContainer = new ValueDispatchContainer(targetLocations, sourceTag, value, timeStamp, quality);
            ThreadPool.QueueUserWorkItem(dispatchValueAsyncWorker, valueDispatchContainer);
        }

        #endregion

        #region Event Data Queue Send

        private class QueuedEventData
        {
            public readonly string TargetLocation;
            public readonly ValueWrapper EventData;
            public readonly DateTime TimeStamp;

            public QueuedEventData(string targetLocation, ValueWrapper eventData, DateTime timeStamp)
            {
                TargetLocation = targetLocation;
                EventData = eventData;
                TimeStamp = timeStamp;
            }
        }

        /// <summary>
        /// Timed-queue callback for events: each queued event becomes its own BACnetEvent message,
        /// sent to every open connection regardless of TargetLocation.
        /// </summary>
        private void sendQueuedEventData(QueuedEventData[] queueItems)
        {
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedEventData"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedEventData" + '\t' + "START" + '\t' + (queueItems == null ? 0 : queueItems.Length), EventLogEntryType.SuccessAudit);
            foreach (var queueItem in queueItems)
            {
                string responseMessage = _JsonTools.CreateResponseSerialization("BACnetEvent", null, queueItem.EventData);
                IEnumerable<SocketConnection> connections;
                lock (_ConnectionsLock)
                {
                    connections = _Connections.Select(connection => connection.Value);
                    foreach (SocketConnection connection in connections)
                    {
                        if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedEventData"))
                            DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedEventData" + '\t' + "CONTINUE" + '\t' + connection, EventLogEntryType.SuccessAudit);
                        connection.SendMessageAsync(responseMessage);
                    }
                }
            }
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedEventData"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedInformation" + '\t' + "END", EventLogEntryType.SuccessAudit);
        }


        #endregion

        #region Event Dispatch

        /// <summary>
        /// targetLocations is not used; the event is queued with a null location and later goes to
        /// all connections.
        /// </summary>
        public bool DispatchEvent(IEnumerable<string> targetLocations, ValueWrapper eventData, DateTime timeStamp)
        {
            bool result = true;

            try
            {
                QueuedEventData val = new QueuedEventData(null, eventData, timeStamp);
                _EventDataQueue.EnqueueWithLock(val);
            }
            catch (Exception e)
            {
                result = false;

                string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Thread-pool entry for DispatchEventAsync; a state object of another type is ignored.
        /// </summary>
        private void dispatchEventAsyncWorker(object state)
        {
            EventDispatchContainer eventDispatchContainer = state as EventDispatchContainer;
            if (eventDispatchContainer != null)
            {
                DispatchEvent(eventDispatchContainer.TargetLocations, eventDispatchContainer.EventData, eventDispatchContainer.TimeStamp);
            }
        }

        /// <summary>
        /// Like DispatchValueAsync, the success flag from DispatchEvent is discarded.
        /// </summary>
        public void DispatchEventAsync(IEnumerable<string> targetLocations, ValueWrapper eventData, DateTime timeStamp)
        {
            EventDispatchContainer eventDispatchContainer = new EventDispatchContainer(targetLocations, eventData, timeStamp);
            ThreadPool.QueueUserWorkItem(dispatchEventAsyncWorker, eventDispatchContainer);
        }

        #endregion

        #region Information Queue Send

        private class QueuedInformation
        {
            public readonly string TargetLocation;
            public readonly ValueWrapper Information;
            public readonly DateTime TimeStamp;

            public QueuedInformation(string targetLocation, ValueWrapper information, DateTime timeStamp)
            {
                TargetLocation = targetLocation;
                Information = information;
                TimeStamp = timeStamp;
            }
        }

        /// <summary>
        /// Timed-queue callback for information: each item becomes a separate
        /// ServerInformationEvent message, broadcast to all open connections.
        /// </summary>
        private void sendQueuedInformation(QueuedInformation[] queueItems)
        {
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedInformation"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedInformation" + '\t' + "START" + '\t' + (queueItems == null ? 0 : queueItems.Length), EventLogEntryType.SuccessAudit);
            foreach (var queueItem in queueItems)
            {
                string responseMessage = _JsonTools.CreateResponseSerialization("ServerInformationEvent", null, queueItem.Information);
                IEnumerable<SocketConnection> connections;
                lock (_ConnectionsLock)
                {
                    connections = _Connections.Select(connection => connection.Value);

                    foreach (SocketConnection connection in connections)
                    {
                        if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedInformation"))
                            DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedInformation" + '\t' + "CONTINUE" + '\t' + connection, EventLogEntryType.SuccessAudit);
                        connection.SendMessageAsync(responseMessage);
                    }
                }
            }
            if (DebugEngine.WantMethodAudit("B2ValtabexAdapter.sendQueuedInformation"))
                DebugEngine.CreateLogEntry("B2ValtabexAdapter.sendQueuedInformation" + '\t' + "END", EventLogEntryType.SuccessAudit);
        }

        #endregion

        #region Information Dispatch

        /// <summary>
        /// As with events, targetLocations is not used; every item is queued with a null location
        /// and reaches all connections.
        /// </summary>
        public bool DispatchInformation(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp)
        {
            bool result = true;

            try
            {
                QueuedInformation val = new QueuedInformation(null, information, timeStamp);
                _InformationQueue.EnqueueWithLock(val);
            }
            catch (Exception e)
            {
                result = false;

                string errorLocation = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorLocation + e.Message, EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Thread-pool entry for DispatchInformationAsync; anything other than an
        /// InformationDispatchContainer is ignored.
        /// </summary>
        private void dispatchInformationAsyncWorker(object state)
        {
            InformationDispatchContainer informationDispatchContainer = state as InformationDispatchContainer;
            if (informationDispatchContainer != null)
            {
                DispatchInformation(informationDispatchContainer.TargetLocations, informationDispatchContainer.Information, informationDispatchContainer.TimeStamp);
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper; enqueue failures only appear in the log.
        /// </summary>
        public void DispatchInformationAsync(IEnumerable<string> targetLocations, ValueWrapper information, DateTime timeStamp)
        {
            InformationDispatchContainer informationDispatchContainer = new InformationDispatchContainer(targetLocations, information, timeStamp);
            ThreadPool.QueueUserWorkItem(dispatchInformationAsyncWorker, informationDispatchContainer);
        }

        #endregion
    }
}
