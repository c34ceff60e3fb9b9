using System;

using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Timers;


using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Static;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;


namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
    /// <summary>
    /// Each accepted socket gets one instance; the constructor turns on a 15-second heartbeat that
    /// keeps sending until Guarded is set to false.
    /// </summary>
    public class SocketConnection : Identity
    {

        #region Footer
        /// <summary>
        /// Static, so all connections share one serializer instance.
        /// </summary>
        internal static JsonTools _JsonTools = new JsonTools();

        #endregion

        /// <summary>
        /// Network Socket to be used by Server and Clients
        /// </summary>
        public Socket WorkSocket = null;

        /// <summary>
        /// Size of header on tcp/ip datagram
        /// </summary>
        public static readonly int HEAD_SIZE = 4;

        /// <summary>
        /// size of text buffer for inbound data. Server will load datagrams if
        /// larger than buffer size. Clients will be disconnected
        /// </summary>
        public static readonly int BUFFER_SIZE = 5 * 1024 * 1024;
        
        /// <summary>
        /// Receive Buffer  
        /// </summary>
        public byte[] ReceiveBuffer = new byte[BUFFER_SIZE];

        /// <summary>
        /// Internal Timer for Guarding the connection
        /// </summary>
        private System.Timers.Timer _GuardConnectionTimer = new System.Timers.Timer(15000);

        /// <summary>
        /// Internal Value Wrapper for connection guard events
        /// </summary>
        private ValueWrapper _GuardConnectionInfo = new ValueWrapper(1, 0, 1, 0);

        /// <summary>
        /// Let us know the remote endpoint
        /// </summary>
        private string remoteEndPoint;

        /// <summary>
        /// Let us know the remote endpoint
        /// </summary>
        public string RemoteEndPoint
        {
            get { return remoteEndPoint; }
            private set { remoteEndPoint = value; }
        }

        /// <summary>
        /// Remote IP Address, when available
        /// </summary>

        private IPAddress address;
        /// <summary>
        /// Remote IP Address, when available
        /// </summary>

        public IPAddress Address
        {
            get { return address; }
            private set { address = value; }
        }

        /// <summary>
        /// Remote Port, when available
        /// </summary>
        private int port;

        /// <summary>
        /// Remote Port, when available
        /// </summary>
        public int Port
        {
            get { return port; }
            private set { port = value; }
        }

        /// <summary>
        /// Counter for sends with no reply, due to invalid connections. Reset to zero on successful send or receive
        /// </summary>
        private int badSends =  0;

        /// <summary>
        /// Counter for sends with no reply, due to invalid connections. Reset to zero on successful send or receive
        /// </summary>
        public int BadSends
        {
            get { return badSends; }
            private set { badSends = value; }
        }

        /// <summary>
        /// Is this a connection that with the remote stuff?
        /// </summary>
        public bool Guarded
        {
            get
            {
                return _GuardConnectionTimer.Enabled;
            }
            set
            {
                // Only a real change of state touches the handler. Without this check, setting
                // true twice would attach the handler twice and every tick would send two
                // heartbeats.
                if (value != _GuardConnectionTimer.Enabled)
                {
                    if (value == true)
                    {
                        // The handler is attached before the timer starts, so no tick can fire
                        // without it.
                        _GuardConnectionTimer.Elapsed += new ElapsedEventHandler(_GuardConnectionTimer_Elapsed);
                    }
                    else
                    {
                        // Removing a new delegate still detaches the earlier one, because
                        // delegates built from the same instance method compare equal.
                        _GuardConnectionTimer.Elapsed -= new ElapsedEventHandler(_GuardConnectionTimer_Elapsed);
                    }
                    _GuardConnectionTimer.Enabled = value;
                }
            }
        }

        /// <summary>
        /// Ctor taking a Useable Socket from Accept
        /// </summary>
        /// <param name="socket">Accept Socket</param>
        public SocketConnection(Socket socket)
        {
            this.WorkSocket = socket;
            // RemoteEndPoint is read right away, so a socket that is not connected fails here,
            // before any field is set.
            this.RemoteEndPoint = socket.RemoteEndPoint.ToString();
            

            // Are we talking native tcp? then fill in some details
            IPEndPoint ipe = socket.RemoteEndPoint as IPEndPoint;
            if (ipe != null)
            {
                this.Address = ipe.Address;
                this.Port = ipe.Port;
            }

            // Slot 0 holds the event name; the timer handler writes its timestamp into the double
            // slot 0.
            _GuardConnectionInfo.SetStringValue(0, "GuardConnectionInformation");
            this.Guarded = true;
        }

        void _GuardConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The heartbeat time is in seconds since 1904, not the Unix epoch. It is written into
            // a shared wrapper, so overlapping ticks can overwrite each other's value.
            _GuardConnectionInfo.SetDoubleValue(0,Tools.TimeToSecSince1904(DateTime.UtcNow));
            string _response = _JsonTools.CreateResponseSerialization("SocketConnectionEvent", null, _GuardConnectionInfo);
            // Queued on the thread pool, so the timer thread never blocks on the socket.
            SendMessageAsync(_response);

        }

        /// <summary>
        /// TheadPool Worker for Asynch send
        /// </summary>
        /// <param name="state"></param>
        private void sendMessageWorker(Object state)
        {
            if (DebugEngine.WantMethodAudit("SocketConnection.sendMessageWorker")) DebugEngine.CreateLogEntry("SocketConnection.sendMessageWorker\tSTART\t",System.Diagnostics.EventLogEntryType.SuccessAudit);
            
            // During shutdown the message is dropped quietly and BadSends does not change.
            if (Globals.Controller.IsStopping)
                return;

            try
            {
                string message = (string)state;

                // Null or empty messages are skipped and leave BadSends as it is.
                if (!String.IsNullOrEmpty(message))
                {
                    byte[] byteData = message.ToTCPMessageByteArray();
                    // BadSends is reset once BeginSend has started. A failure reported later in
                    // SendHandler is only logged and never counted.
                    this.WorkSocket.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, new AsyncCallback(SendHandler), null);
                    this.BadSends = 0;
                }
            }
            catch (Exception exception)
            {
                // Errors during shutdown are expected as sockets close, so they are neither logged
                // nor counted.
                if (!Globals.Controller.IsStopping)
                {
                    string mess = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(mess + exception.Message, System.Diagnostics.EventLogEntryType.Error);
                    BadSends++;
                }
            }
            if (DebugEngine.WantMethodAudit("SocketConnection.sendMessageWorker")) DebugEngine.CreateLogEntry("SocketConnection.sendMessageWorker\tEND\t", System.Diagnostics.EventLogEntryType.SuccessAudit);
        }

        /// <summary>
        /// Async Send Handler
        /// </summary>
        /// <param name="asyncResult"></param>
        private void SendHandler(IAsyncResult asyncResult)
        {
            if (DebugEngine.WantMethodAudit("SocketConnection.SendHandler")) DebugEngine.CreateLogEntry("SocketConnection.SendHandler\tSTART\t", System.Diagnostics.EventLogEntryType.SuccessAudit);

            try
            {
                int messageSize = this.WorkSocket.EndSend(asyncResult);
            }
            catch (Exception exception)
            {
                if (!Globals.Controller.IsStopping)
                {
                    string mess = string.Format("[{0}] ", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(mess + exception.Message, System.Diagnostics.EventLogEntryType.Error);
                }
            }
            if (DebugEngine.WantMethodAudit("SocketConnection.SendHandler")) DebugEngine.CreateLogEntry("SocketConnection.SendHandler\tEND\t", System.Diagnostics.EventLogEntryType.SuccessAudit);

        }

        /// <summary>
        /// Async send message. Will be queued in threadpool, delivered as string encoded utf8 to the othger end, 
        /// transparently adding the header. Sending on a dead connection does not throw an exception and will
        /// return true, since invalid connections will not be discovered most of the time. This relys on 
        /// Keepalives to achieve this goal
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool SendMessageAsync(string message)
        {
            // The return value only tells whether the work item was queued, not whether any bytes
            // reached the peer.
            return ThreadPool.QueueUserWorkItem(new WaitCallback(sendMessageWorker), message);            
        }
    }
}
