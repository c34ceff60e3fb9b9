/*
 * Runs a TCP server that receives length-prefixed JSON requests, calls the named public method on
 * the assigned logic object through reflection, and sends the serialized result back on the same
 * connection; it also pushes values, events and server information to connected clients. Incoming
 * bytes go from AcceptSocketHandler to ReceiveHandler, which rebuilds each message per remote
 * endpoint and hands it to a thread-pool worker that parses it, invokes the method and replies.
 * Outgoing data is first collected in three timed queues, whose send callbacks serialize batches
 * and write them to the connections in _Connections. That table is shared under _ConnectionsLock
 * by the accept, receive, maintenance, send and Stop paths. Logic must be set before requests are
 * answered, and Start must run before any client can connect.
 */
using VALTABEX.Project.Extensions.BACnetConnect.DAE;
using VALTABEX.Project.Extensions.BACnetConnect.Webserver;
using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Reflection;
using System.Threading;
using Timer = System.Timers.Timer;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.B2Valtabex
{
    /// <summary>
    /// One instance owns one listener, one connection table and one set of outgoing queues, so
    /// every public call on it shares that state across thread-pool and timer threads.
    /// </summary>
    public class B2ValtabexAdapter : Identity, IValueDistributor, IEventDistributor, IInformationDistributor
    {
        #region Server
        #region Fields

        /// <summary>
        /// Holds the object that handles JSON serialization and deseriaization
        /// </summary>
        private JsonTools _JsonTools = new JsonTools();

        /// <summary>
        /// Holds the logic object that is invoked (e.g. See <see cref="BACnetConnect.Logic.Server.SimpleMapper"/>)
        /// </summary>
        private LogicPost _Logic;

        /// <summary>
        /// Holds the type of the invoked logic object
        /// </summary>
        private Type _LogicType;

        /// <summary>
        /// Holds information about the methods that are invokable via remote call. Only methods found here can be remotely invoked.
        /// </summary>
        private readonly Dictionary<String, InvokeTarget> _InvokeTargets = new Dictionary<String, InvokeTarget>();

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the logic object that is invoked (e.g. See <see cref="BACnetConnect.Logic.Server.SimpleMapper"/>). Any time the logic object is set its type is saved to determine svilable process methods.
        /// </summary>
        public LogicPost Logic
        {
            get
            {
                return _Logic;
            }
            set
            {
                _Logic = value;
                // Storing the runtime type here lets invokeAndRespondWorker reach methods of the
                // concrete subclass, not only those declared on LogicPost. A null value throws on
                // this line after _Logic was already cleared, so InvokeAndRespondAsync then
                // declines all work.
                _LogicType = _Logic.GetType();
            }
        }

        #endregion

        #region Logic

        /// <summary>
        /// Turns a plain method result into the ValueWrapper the response serializer expects. A
        /// List&lt;String&gt; goes into string values at index 0, a Boolean[] into bool values at
        /// index 0, and anything else, including null, is stored unchanged in AnyValue. A string[]
        /// result, for example, falls to the last branch because only List&lt;String&gt; is tested.
        /// </summary>
        private ValueWrapper CreateResultWrapper(Object value)
        {
            ValueWrapper result = new ValueWrapper();
            if (value is List<String>)
            {
                result.SetStringValues(0, ((List<String>)value).ToArray());
                return result;
            }
            else if (value is Boolean[])
            {
                result.SetBoolValues(0, (Boolean[])value);
                return result;
            }
            else
            {
                result.AnyValue = value;
                return result;
            }
        }

        #endregion

        #region Invocation and Response

        /// <summary>
        /// Method to call asynchronously by the sever to invoke a method on the logic object
        /// </summary>
        /// <param name="state">Instance of a <see cref="DataFromConnection"/> object</param>
        private void invokeAndRespondWorker(Object state)
        {
            // Work items queued before shutdown still run on the pool; returning here drops the
            // request without a reply once the controller is stopping.
            if (Controller.Stopping) return;

            DataFromConnection dataFromConnection = state as DataFromConnection;
            SocketConnection socketConnection = dataFromConnection.Connection;
            String input = dataFromConnection.Data;

            String result = String.Empty;
            String method = String.Empty;
            // Starts as an empty wrapper so the error replies below always have a parameters
            // object, even when parsing fails before one is produced.
            ValueWrapper parameters = new ValueWrapper();

            // Try to extract the parameters from teh received json string
            try
            {
                // Parsing returns the argument wrapper and passes the requested method name out
                // through the out parameter. A malformed string throws and is answered with code
                // 400, while a well-formed request without a name is answered with 406.
                parameters = _JsonTools.ExtractRequestParameters(input, out method);
                if (String.IsNullOrEmpty(method))
                {
                    result = _JsonTools.CreateInformationSerialization(406, "Method name must not be empty.");
                    socketConnection.SendMessageAsync(result);
                    return;
                }
            }
            catch (Exception ex)
            {
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                // When parsing throws, method is still empty, so the log entry carries only the
                // exception text.
                DebugEngine.CreateLogEntry(method + ex.Message, EventLogEntryType.Error);
                // The raw input is echoed in the reply so the client can see which payload was
                // rejected.
                result = _JsonTools.CreateInformationSerialization(400, String.Format("Could not deserialize data: {0}.\r\nException: {1}", input, ex.Message));
                socketConnection.SendMessageAsync(result);
                return;
            }

            // Create an invokeTarget object that holds information about the queried method.
            InvokeTarget invokeTarget;
            // Several pool threads can run this worker at once, so lookup and insertion into the
            // method cache happen under one lock. The first request for a name pays for the
            // reflection lookup, and later requests reuse the stored InvokeTarget.
            lock (_InvokeTargets)
            {
                if (!_InvokeTargets.TryGetValue(method, out invokeTarget))
                {
                    // Type.GetMethod(String) searches only public methods, so non-public members
                    // of the logic object cannot be called by name. An unknown name is answered
                    // with 404 and is not cached, so each retry repeats the lookup.
                    var targetMethod = _LogicType.GetMethod(method);
                    if (targetMethod == null)
                    {
                        result = _JsonTools.CreateInformationSerialization(404, "Method not found.", method, parameters);
                        socketConnection.SendMessageAsync(result);
                        return;
                    }
                    invokeTarget = new InvokeTarget(targetMethod);
                    _InvokeTargets[method] = invokeTarget;
                }
            }

            // Invoke the method and build the result
            ValueWrapper resultWrapper = new ValueWrapper();
            try
            {
                // InvokeTarget maps the request's wrapped values onto the method's parameter list.
                // A mismatch throws and lands in the 422 branch below, as does any exception from
                // the invoked method, which MethodInfo.Invoke wraps in a
                // TargetInvocationException.
                Object[] invokeParameters = invokeTarget.AssembleInvokeParameters(parameters);

                var objResult = invokeTarget.Method.Invoke(_Logic, invokeParameters);

                // Every invokable method must return an object with a public Value property, read
                // here by reflection so differently typed return objects are handled alike. A null
                // return or a missing Value property raises a NullReferenceException and is
                // reported with code 422.
                var objValue = objResult.GetType().GetProperty("Value").GetValue(objResult);
                // A ValueWrapper result is passed through unchanged; any other value is wrapped by
                // CreateResultWrapper.
                if (objValue is ValueWrapper)
                {
                    resultWrapper = (ValueWrapper)objValue;
                }
                else
                {
                    resultWrapper = CreateResultWrapper(objValue);
                }
            }
            catch (Exception ex)
            {
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + ex.Message, EventLogEntryType.Error);
                result = _JsonTools.CreateInformationSerialization(422, String.Format("Could not execute method call.\r\nException: {0}", ex.Message), method, parameters);
                socketConnection.SendMessageAsync(result);
                return;
            }

            // Send the result
            result = _JsonTools.CreateResponseSerialization(method, parameters, resultWrapper);
            // The successful reply repeats the method name and parameters next to the result,
            // letting the client pair it with its request.
            socketConnection.SendMessageAsync(result);
        }

        /// <summary>
        /// Invokes a method on the <see cref="BACnetConnect.Logic.Server.Logic"/> object asynchronously and sends the results back to the client.
        /// </summary>
        /// <param name="dataFromConnection">Holds the remote endpoint of the receiving socket and the received json string.</param>
        private Boolean InvokeAndRespondAsync(DataFromConnection dataFromConnection)
        {
            // The Logic setter sets both fields together. Without them no worker is queued and
            // false is returned; ReceiveHandler does not check this, so such a message gets no
            // reply.
            if (_Logic == null || _LogicType == null) return false;
            // Running the invocation on the thread pool lets ReceiveHandler post its next
            // BeginReceive at once. Because several requests can run at the same time, replies may
            // leave in a different order than the requests arrived.
            return ThreadPool.QueueUserWorkItem(new WaitCallback(invokeAndRespondWorker), dataFromConnection);
        }
        #endregion

        #region Connection
        #region Fields

        /// <summary>
        /// Holds all orperational connections. Key is the tcp remote endpoint of a given connection.
        /// </summary>
        private readonly Dictionary<String, SocketConnection> _Connections = new Dictionary<String, SocketConnection>();

        /// <summary>
        /// Used to lock the connection dictionary for exclusive access
        /// </summary>
        private readonly Object _ConnectionsLock = new Object();

        /// <summary>
        /// Holds the socket that accepts incoming tcp connections
        /// </summary>
        private TcpListener _TcpListener = null;

        /// <summary>
        /// Holds the timer that guards the Keep Alive of existing connections
        /// </summary>
        private Timer _ConnectionMaintenanceTimer = new Timer(3000);

        #endregion

        /// <summary>
        /// Returns the addresses in string representation of all connected tcp endpoints.
        /// </summary>
        public String[] Connections
        {
            get
            {
                // The keys are copied into a new array, so callers get a snapshot that later
                // connects or removals do not change.
                return _Connections.Keys.ToArray<String>();
            }
        }

        /// <summary>
        /// Guards the Keep Alive of existing connections
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void connectionMaintenanceTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer ticks every 3000 ms, as set in its field initializer. Nothing is pruned
            // during shutdown because Stop closes all connections itself.
            if (Controller.Stopping) return;

            lock (_ConnectionsLock)
            {
                // A connection whose BadSends count has reached three or more is dropped.
                var badConnections = _Connections.Values.Where(connection => connection.BadSends >= 3);
                // ToArray evaluates the lazy Where before the loop removes entries; removing from
                // the dictionary while it is being enumerated would throw
                // InvalidOperationException.
                foreach (var connection in badConnections.ToArray())
                {
                    try
                    {
                        connection.Guarded = false;
                        connection.WorkSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                        DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
                    }
                    finally
                    {
                        // The finally block removes the entry even when Close throws, so a
                        // connection picked here always leaves the table.
                        connection.WorkSocket = null;
                        _Connections.Remove(connection.RemoteEndPoint);
                    }
                }
            }
        }
        #endregion

        #region Receiving
        #region Fields

        /// <summary>
        /// Holds all receiving data buffers
        /// </summary>
        private Dictionary<String, ReceiveBuffer> _Buffers = new Dictionary<String, ReceiveBuffer>();

        /// <summary>
        /// Holds the length header bytes received so far for each connection
        /// </summary>
        private Dictionary<String, List<Byte>> _HeaderBytes = new Dictionary<String, List<Byte>>();

        #endregion

        #region Init

        /// <summary>
        /// Starts listening for incoming tcp connections and starts guarding existing connections.
        /// </summary>
        /// <param name="state"></param>
        public void Start(Object state)
        {
            try
            {
                // IPAddress.Any binds the listener on every local interface, at the port passed to
                // the constructor.
                _TcpListener = new TcpListener(IPAddress.Any, B2ValtabexPort);
                _TcpListener.Start();
                // Only one accept is outstanding at a time; AcceptSocketHandler posts the next
                // one, which keeps the accept loop going.
                _TcpListener.BeginAcceptSocket(new AsyncCallback(AcceptSocketHandler), null);
                // Stop removes this handler again, so calling Start after Stop does not attach it
                // twice.
                _ConnectionMaintenanceTimer.Elapsed += connectionMaintenanceTimer_Elapsed;
                _ConnectionMaintenanceTimer.Enabled = true;
            }
            catch (Exception ex)
            {
                // Errors, such as a SocketException for a port already in use, are only logged;
                // the caller cannot tell from Start whether the listener is running.
                String message = MethodBase.GetCurrentMethod().Name + ":\r\n";
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Starts accepting incoming TcpClient connections and eventually starts communications with each.
        /// </summary>
        /// <param name="asyncResult"></param>
        private void AcceptSocketHandler(IAsyncResult asyncResult)
        {
            try
            {
                Socket workSocket = null;
                try
                {
                    // EndAcceptSocket throws once the listener has stopped. The finally block
                    // still posts a new accept, which then throws too and ends in the outer catch,
                    // where nothing is logged while the controller is stopping.
                    workSocket = _TcpListener.EndAcceptSocket(asyncResult);
                }
                finally
                {
                    // Posting the next accept in finally keeps the listener accepting even when
                    // completing this accept fails, so one failed client attempt does not end the
                    // accept loop.
                    _TcpListener.BeginAcceptSocket(new AsyncCallback(AcceptSocketHandler), null);
                }
                SocketConnection connection = new SocketConnection(workSocket);

                // Save connection
                lock (_ConnectionsLock)
                {
                    // Connections are keyed by their remote endpoint string, and the indexer
                    // replaces any existing entry with the same key.
                    _Connections[connection.RemoteEndPoint] = connection;
                }

                // Start receiving from this connection
                connection.WorkSocket.BeginReceive(connection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHandler), connection);
            }
            catch (Exception ex)
            {
                if (!Controller.Stopping)
                {
                    String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
                }
            }
        }

        /// <summary>
        /// Receives data from a given connection. Assembles bytes to a given length, as indicated by the first four bytes.
        /// </summary>
        /// <param name="asyncResult">Holds the current connection</param>
        private void ReceiveHandler(IAsyncResult asyncResult)
        {
            // The connection travels as the async state, so one handler serves every socket and
            // finds that socket's buffers by RemoteEndPoint.
            SocketConnection connection = (SocketConnection)asyncResult.AsyncState;
            try
            {
                String remoteEndPoint = connection.RemoteEndPoint;

                ReceiveBuffer buffer;
                List<Byte> headerBytes;
                // The lock on _Buffers guards both dictionaries. The first receive for an endpoint
                // creates its message buffer and an empty header list, and both persist between
                // receives, so a header or a message body may span several reads.
                lock (_Buffers)
                {
                    if (!_Buffers.TryGetValue(remoteEndPoint, out buffer))
                    {
                        buffer = new ReceiveBuffer();
                        _Buffers[remoteEndPoint] = buffer;
                    }
                    if (!_HeaderBytes.TryGetValue(remoteEndPoint, out headerBytes))
                    {
                        // The header list never holds more than HEAD_SIZE bytes, because the copy
                        // below takes no more than the header still lacks.
                        headerBytes = new List<Byte>(SocketConnection.HEAD_SIZE);
                        _HeaderBytes[remoteEndPoint] = headerBytes;
                    }
                }

                Int32 receivedByteCount = connection.WorkSocket.EndReceive(asyncResult);
                // A count of zero means the peer closed its side in an orderly way. The state for
                // this endpoint is removed first, so a later connection from the same endpoint
                // starts clean. Returning without BeginReceive ends the receive loop for this
                // socket.
                if (receivedByteCount == 0)
                {
                    lock (_Buffers)
                    {
                        _Buffers.Remove(remoteEndPoint);
                        _HeaderBytes.Remove(remoteEndPoint);
                    }
                    lock (_ConnectionsLock)
                    {
                        _Connections.Remove(remoteEndPoint);
                    }
                    connection.Guarded = false;
                    connection.WorkSocket.Close();
                    return;
                }
                if (receivedByteCount > 0)
                {
                    // processedByteCount is the read position inside ReceiveBuffer. The loop
                    // alternates between header and body bytes until every received byte is used,
                    // so one read can complete several messages.
                    Int32 processedByteCount = 0;
                    Byte[] bytesForLength = new Byte[SocketConnection.HEAD_SIZE];
                    while (processedByteCount < receivedByteCount)
                    {
                        // When no message is pending, the next bytes belong to a length header.
                        if (!buffer.Pending)
                        {
                            // Takes only what the header still lacks. For example, with a
                            // four-byte header, a read of 2 bytes leaves the count at 2 and
                            // breaks; the next read supplies the other 2 bytes, and the body
                            // starts at offset 2 of that read.
                            Int32 headerBytesToCopy = Math.Min(SocketConnection.HEAD_SIZE - headerBytes.Count, receivedByteCount - processedByteCount);
                            headerBytes.AddRange(connection.ReceiveBuffer.Skip(processedByteCount).Take(headerBytesToCopy));
                            processedByteCount += headerBytesToCopy;
                            if (headerBytes.Count < SocketConnection.HEAD_SIZE) break;
                            bytesForLength = headerBytes.ToArray();
                            headerBytes.Clear();
                            // The length arrives most significant byte first, so on a
                            // little-endian machine the bytes are reversed before BitConverter
                            // reads them. Header bytes 00 00 01 2C, for example, become 2C 01 00
                            // 00 and yield 300.
                            if (BitConverter.IsLittleEndian) Array.Reverse(bytesForLength);
                            Int32 dataLength = BitConverter.ToInt32(bytesForLength, 0);
                            // From here the buffer expects exactly dataLength body bytes, and
                            // RemainingBytes counts down as bytes are appended.
                            buffer.Initialize(dataLength);
                        }

                        Int32 bytesLeftInReceiveBuffer = receivedByteCount - processedByteCount;
                        // Copies no more than the current message still needs, leaving any surplus
                        // for the next header. For example, with 10 bytes left in the read and 4
                        // remaining in the message, 4 are copied and complete it, and the next
                        // pass treats the other 6 as the following header and body.
                        Int32 bytesToCopy = buffer.RemainingBytes > bytesLeftInReceiveBuffer ? bytesLeftInReceiveBuffer : buffer.RemainingBytes;
                        Byte[] bytes = new Byte[bytesToCopy];
                        Array.Copy(connection.ReceiveBuffer, processedByteCount, bytes, 0, bytesToCopy);
                        processedByteCount += bytesToCopy;

                        buffer.Append(bytes);

                        if (buffer.Complete)
                        {
                            // Encoding.Default depends on the runtime and platform, so the
                            // sender's encoding must match it for non-ASCII text.
                            String data = Encoding.Default.GetString(buffer.Data);
                            InvokeAndRespondAsync(new DataFromConnection(connection, data));
                            // Reset clears the message state, so the next pass of the loop starts
                            // on a new header.
                            buffer.Reset();
                        }
                    }
                }

                // Continue receiving from this connection
                connection.WorkSocket.BeginReceive(connection.ReceiveBuffer, 0, SocketConnection.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveHandler), connection);
            }
            catch (Exception ex)
            {
                // Exceptions after shutdown, such as an ObjectDisposedException from a closed
                // socket, are expected and not logged. On this path no new receive is posted, so
                // the connection is no longer read.
                if (!Controller.Stopping)
                {
                    String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
                }
            }
        }

        #endregion

        /// <summary>
        /// Stops listening for incoming tcp connections and closes all existing connections.
        /// </summary>
        public void Stop()
        {
            try
            {
                // _TcpListener is null if Start was never called or failed before creating it; the
                // empty catch lets Stop go on either way.
                _TcpListener.Stop();
            }
            catch
            {
            }
            // Disabling the timer and unsubscribing its handler stops further maintenance ticks,
            // and a later Start subscribes afresh.
            _ConnectionMaintenanceTimer.Enabled = false;
            _ConnectionMaintenanceTimer.Elapsed -= connectionMaintenanceTimer_Elapsed;

            // Holding the connection lock while closing keeps the accept path from adding
            // connections and the queued send paths from writing during the sweep. The receive
            // callbacks of the closed sockets then fail and end without logging if the controller
            // is stopping.
            lock (_ConnectionsLock)
            {
                foreach (SocketConnection connection in _Connections.Values)
                {
                    try
                    {
                        connection.Guarded = false;
                        connection.WorkSocket.Close();
                    }
                    catch (Exception ex)
                    {
                        if (!Controller.Stopping)
                        {
                            String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                            DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
                        }
                    }
                    finally
                    {
                        // WorkSocket is cleared even if Close throws. Entries are removed only by
                        // Clear below, because the loop is enumerating _Connections.Values.
                        connection.WorkSocket = null;
                    }
                }
                _Connections.Clear();
            }
        }
        #endregion

        #region Sending
        #region Fields

        /// <summary>
        /// Holds the beacon (I'm-Alive) message byte representation.
        /// </summary>
        private Byte[] _BeaconMessage;

        /// <summary>
        /// Timer to elsapse whenver the beacon should be send
        /// </summary>
        private Timer _BeaconTimer = new Timer(5000);

        #endregion

        #region Event Handling

        private void beaconTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
        }

        #endregion
        #endregion

        #endregion

        #region IDispatch

        #region Fields

        private String _SenderIP;

        private int _B2ValtabexPort;

        #endregion

        #region Propeties

        /// <summary>
        /// The sender address is written as the first field of every value string. Only the
        /// constructor sets it, through the private setter.
        /// </summary>
        public String SenderIP
        {
            get { return _SenderIP; }
            private set { _SenderIP = value; }
        }

        /// <summary>
        /// The port the listener binds in Start; only the constructor sets it.
        /// </summary>
        public Int32 B2ValtabexPort
        {
            get { return _B2ValtabexPort; }
            private set { _B2ValtabexPort = value; }
        }

        #endregion

        #region QueuedValue
        /// <summary>
        /// Keeps a value already rendered as its delimited string, built once when it is queued, so
        /// sendQueuedValues only groups and copies strings.
        /// </summary>
        private class QueuedValue
        {
            public readonly String TargetLocation;

            public readonly String B2ValtabexValueString;

            public QueuedValue(String targetLocation, String senderIP, String tag, String value, Double timestamp, Int32 quality, Int32 operation)
            {
                TargetLocation = targetLocation;
                // Fields in order are sender address, tag, value text, timestamp, quality and
                // operation, joined by the markers shown. The numbers are formatted with the
                // current culture.
                B2ValtabexValueString = String.Format("0|~°{0}|~°{1}|#°{2}|#°{3}|#°{4}|#°{5}", senderIP, tag, value, timestamp, quality, operation);
            }
        }
        /// <summary>
        /// Holds one event payload. DispatchEvent always creates it with a null TargetLocation, and
        /// sendQueuedEventData reads only EventData.
        /// </summary>
        private class QueuedEventData
        {
            public readonly String TargetLocation;

            public readonly ValueWrapper EventData;

            public readonly DateTime TimeStamp;

            public QueuedEventData(String targetLocation, ValueWrapper eventData, DateTime timeStamp)
            {
                TargetLocation = targetLocation;
                EventData = eventData;
                TimeStamp = timeStamp;
            }
        }
        /// <summary>
        /// Same shape as QueuedEventData, for server information; sendQueuedInformation reads only
        /// Information.
        /// </summary>
        private class QueuedInformation
        {
            public readonly String TargetLocation;

            public readonly ValueWrapper Information;

            public readonly DateTime TimeStamp;

            public QueuedInformation(String targetLocation, ValueWrapper information, DateTime timeStamp)
            {
                TargetLocation = targetLocation;
                Information = information;
                TimeStamp = timeStamp;
            }
        }
        
        #endregion
        #region Dispatch of IValue
        #region Fields

        /// <summary>
        /// One queue for each kind of outgoing data. Each queue collects items and passes them as
        /// an array to the send method given in the constructor.
        /// </summary>
        private readonly TimedQueue<QueuedValue> _ValueQueue;
        private readonly TimedQueue<QueuedEventData> _EventDataQueue;
        private readonly TimedQueue<QueuedInformation> _InformationQueue;

        #endregion

        #region Init

        public B2ValtabexAdapter(String senderIP, Int32 b2bConPort, Int32 queueInterval)
        {
            SenderIP = senderIP;
            B2ValtabexPort = b2bConPort;

            // Each queue has its own send callback but all three use the same interval, so values,
            // events and information are batched independently on the same cadence.
            _ValueQueue = new TimedQueue<QueuedValue>(sendQueuedValues, queueInterval);
            _EventDataQueue = new TimedQueue<QueuedEventData>(sendQueuedEventData, queueInterval);
            _InformationQueue = new TimedQueue<QueuedInformation>(sendQueuedInformation, queueInterval);

            // The beacon bytes are prepared here, but the timer is left disabled, and nothing in
            // this class enables it.
            _BeaconMessage = "Hello".ToTCPMessageByteArray();
            _BeaconTimer.Elapsed += beaconTimer_Elapsed;
            _BeaconTimer.Enabled = false;

            // Compression applies to every serialization this instance makes, both replies and
            // pushed data.
            _JsonTools.UseCompression = true;
        }

        #endregion

        private void sendQueuedValues(QueuedValue[] queueItems)
        {
            // Groups the batch by target location, so each location gets one message carrying all
            // its value strings. For example, three values for location A and one for B produce
            // two JSON messages, holding three strings and one string.
            var locationGroups = queueItems.GroupBy(queueItem => queueItem.TargetLocation);

            foreach (var locationGroup in locationGroups)
            {
                var b2ValtabexValueStrings = locationGroup.Select(item => item.B2ValtabexValueString);
                ValueWrapper valueWrapper = new ValueWrapper(1,0,0,0);
                valueWrapper.SetStringValues(0, b2ValtabexValueStrings.ToArray());
                // Parameters are null because this message is a push rather than a reply; the
                // method name tells the client what the payload is.
                String json = _JsonTools.CreateResponseSerialization("UpdateSubscribedValues", null, valueWrapper);

                lock (_ConnectionsLock)
                {
                    // A connection matches when its remote endpoint string starts with the
                    // location, so a location given as an address reaches every port connected
                    // from that address. A group may go to no connection or to several.
                    var connectionsForLocation = _Connections.Where(connection => connection.Key.StartsWith(locationGroup.Key))
                        .Select(connection=> connection.Value);

                    foreach (var connection in connectionsForLocation)
                    {
                        connection.SendMessageAsync(json);
                    }
                }
            }
        }

        /// <summary>
        /// Creates one queued item per target location and returns before anything is sent; the
        /// queue callback delivers later. On an exception, such as a null value at ToString, false
        /// is returned, and items already queued for earlier locations stay queued.
        /// </summary>
        public bool DispatchValue(IEnumerable<String> targetLocations, String sourceTag, Object value, DateTime timeStamp, ValueQuality quality)
        {
            bool result = true;
            try
            {
                foreach (String targetLocation in targetLocations)
                {
                    // The audit entry is written for each location only when tag auditing is
                    // enabled for this tag.
                    if (DebugEngine.WantTagAudit(sourceTag))
                        DebugEngine.CreateLogEntry(String.Format("[Tag] B2ValtabexAdapter.DispatchValue\t{0}\t{1}\t{2}", sourceTag, value, targetLocation), EventLogEntryType.SuccessAudit);

                    // The value becomes text here through ToString. The timestamp is converted by
                    // TimeToSecSince1904, the quality is cast to its integer, and the operation is
                    // fixed at 2.
                    QueuedValue queuedValue = new QueuedValue(targetLocation, SenderIP, sourceTag, value.ToString(), timeStamp.TimeToSecSince1904(), (int)quality, 2);

                    _ValueQueue.Enqueue(queuedValue);
                }
            }
            catch (Exception ex)
            {
                result = false;
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }
        /// <summary>
        /// Ignores any state that is not a ValueDispatchContainer.
        /// </summary>
        private void dispatchValueAsyncWorker(Object state)
        {
            ValueDispatchContainer container = state as ValueDispatchContainer;
            if (container != null)
            {
                DispatchValue(container.TargetLocations, container.SourceTag, container.Value, container.TimeStamp, container.Quality);
            }
        }
        /// <summary>
        /// Returns at once and discards the results of QueueUserWorkItem and DispatchValue, so
        /// failures show only in the log.
        /// </summary>
        public void DispatchValueAsync(IEnumerable<String> targetLocations, String sourceTag, Object value, DateTime timeStamp, ValueQuality quality)
        {
            ValueDispatchContainer container = new ValueDispatchContainer(targetLocations, sourceTag, value, timeStamp, quality);
            ThreadPool.QueueUserWorkItem(new WaitCallback(dispatchValueAsyncWorker), container);
        }
        #endregion
        #region Dispatch of EventData
        /// <summary>
        /// Sends each event in the batch as its own "BACnetEvent" message to every open connection,
        /// keeping the batch order. The lock is taken once per item, so other paths can use the
        /// table between items.
        /// </summary>
        private void sendQueuedEventData(QueuedEventData[] queueItems)
        {
            if (DebugEngine.WantMethodAudit("sendQueuedEventData")) DebugEngine.CreateLogEntry("sendQueuedEventData\tSTART\t" + (queueItems != null ? queueItems.Length : 0), EventLogEntryType.SuccessAudit);
            foreach (var item in queueItems)
            {
                string json = _JsonTools.CreateResponseSerialization("BACnetEvent", null, item.EventData);

                lock (_ConnectionsLock)
                {
                    var connections = _Connections.Select(connection => connection.Value);

                    foreach (var connection in connections)
                    {
                        if (DebugEngine.WantMethodAudit("sendQueuedEventData")) DebugEngine.CreateLogEntry("sendQueuedEventData\tCONTINUE\t" + connection, EventLogEntryType.SuccessAudit);
                        connection.SendMessageAsync(json);
                    }
                }
            }
            if (DebugEngine.WantMethodAudit("sendQueuedEventData")) DebugEngine.CreateLogEntry("sendQueuedInformation\tEND", EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Queues the event without a target location. sendQueuedEventData sends to all
        /// connections, so targetLocations does not change who receives it. Returns false only when
        /// enqueuing throws.
        /// </summary>
        public bool DispatchEvent(IEnumerable<String> targetLocations, ValueWrapper eventData, DateTime timeStamp)
        {
            bool result = true;
            try
            {
                QueuedEventData queuedEventData = new QueuedEventData(null, eventData, timeStamp);

                _EventDataQueue.Enqueue(queuedEventData);
            }
            catch (Exception ex)
            {
                result = false;
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }
        private void dispatchEventAsyncWorker(object state)
        {
            // Ignores any state that is not an EventDispatchContainer.
            EventDispatchContainer container = state as EventDispatchContainer;
            if (container != null)
            {
                DispatchEvent(container.TargetLocations, container.EventData, container.TimeStamp);
            }
        }
        /// <summary>
        /// Returns before the event is even queued, so enqueuing failures show only in the log.
        /// </summary>
        public void DispatchEventAsync(IEnumerable<String> targetLocations, ValueWrapper eventData, DateTime timeStamp)
        {
            EventDispatchContainer container = new EventDispatchContainer(targetLocations, eventData, timeStamp);
            ThreadPool.QueueUserWorkItem(new WaitCallback(dispatchEventAsyncWorker), container);
        }
        #endregion
        #region Dispatch of InformationData
        /// <summary>
        /// Works like sendQueuedEventData under the name "ServerInformationEvent": one message per
        /// item, sent to every connection, with the lock taken per item.
        /// </summary>
        private void sendQueuedInformation(QueuedInformation[] queueItems)
        {
            if (DebugEngine.WantMethodAudit("sendQueuedInformation")) DebugEngine.CreateLogEntry("sendQueuedInformation\tSTART\t" + (queueItems != null ? queueItems.Length : 0), EventLogEntryType.SuccessAudit);
            foreach (var item in queueItems)
            {
                string json = _JsonTools.CreateResponseSerialization("ServerInformationEvent", null, item.Information);

                lock (_ConnectionsLock)
                {
                    var connections = _Connections.Select(connection => connection.Value);

                    foreach (var connection in connections)
                    {
                        if (DebugEngine.WantMethodAudit("sendQueuedInformation")) DebugEngine.CreateLogEntry("sendQueuedInformation\tCONTINUE\t" + connection, EventLogEntryType.SuccessAudit);
                        connection.SendMessageAsync(json);
                    }
                }
            }
            if (DebugEngine.WantMethodAudit("sendQueuedInformation")) DebugEngine.CreateLogEntry("sendQueuedInformation\tEND", EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Queues the information item without a location, so it goes to all connections, like
        /// events; returns false only when enqueuing throws.
        /// </summary>
        public bool DispatchInformation(IEnumerable<String> targetLocations, ValueWrapper information, DateTime timeStamp)
        {
            bool result = true;
            try
            {
                QueuedInformation queuedInformation = new QueuedInformation(null, information, timeStamp);
                _InformationQueue.Enqueue(queuedInformation);
            }
            catch (Exception ex)
            {
                result = false;
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }
        private void dispatchInformationAsyncWorker(object state)
        {
            // Ignores any state that is not an InformationDispatchContainer.
            InformationDispatchContainer container = state as InformationDispatchContainer;
            if (container != null)
            {
                DispatchInformation(container.TargetLocations, container.Information, container.TimeStamp);
            }
        }
        /// <summary>
        /// Returns before the item is queued, so enqueuing failures show only in the log.
        /// </summary>
        public void DispatchInformationAsync(IEnumerable<String> targetLocations, ValueWrapper information, DateTime timeStamp)
        {
            InformationDispatchContainer container = new InformationDispatchContainer(targetLocations, information, timeStamp);
            ThreadPool.QueueUserWorkItem(new WaitCallback(dispatchInformationAsyncWorker), container);
        }
        #endregion

        /// <summary>
        /// Builds the same string that QueuedValue builds, from a property's tag, value, timestamp
        /// and quality, with the operation fixed at 2. On any exception, such as a null property or
        /// value, the error is logged and an empty string is returned.
        /// </summary>
        public String AssembleValueString(SimpleBACnetProperty property)
        {
            String valueString = String.Empty;
            try
            {
                valueString = String.Format("0|~°{0}|~°{1}|#°{2}|#°{3}|#°{4}|#°{5}",
                                    SenderIP,
                                    property.Tag,
                                    property.Value.ToString(),
                                    property.TimeStamp.TimeToSecSince1904(),
                                    (int)property.Quality,
                                    2);
            }
            catch (Exception ex)
            {
                String message = String.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return valueString;
        }

        #endregion
    }
}
