using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Static;
using System.Diagnostics;

namespace VALTABEX.Internal.Communication
{
#region "SocketConnection"

    /// <summary>
    ///   Class to support an accepted connection in TCP MS.
    /// </summary>
    public class SocketConnection
    {
        /// <summary>
        ///   The message header size
        /// </summary>
        public static readonly int HEAD_SIZE = 4;

        /// <summary>
        ///   The receive buffer size
        /// </summary>
        public static readonly int BUFFER_SIZE = 1024 * 1024 * 4;

        /// <summary>
        /// Queue for messages that should be sent to the TCP client
        /// </summary>
        private TimedQueue<IServiceCommand> _SendQueue;

        /// <summary>
        ///   Holds the accepted socket
        /// </summary>
        public Socket WorkSocket = null;

        /// <summary>
        ///   The receive buffer
        /// </summary>
        public byte[] ReceiveBuffer = new byte[BUFFER_SIZE];

        /// <summary>
        ///   Constructor
        /// </summary>
        public SocketConnection(Socket socket)
        {
            // The socket is stored first so that a failure reading RemoteEndPoint still leaves it
            // reachable for Close.
            WorkSocket = socket;
            this.RemoteEndPoint = socket.RemoteEndPoint.ToString();
            // RemoteEndPoint is only an IPEndPoint for IP sockets; for any other kind, Address,
            // AddressAsString and Port keep their defaults of null, null and 0.
            IPEndPoint RemoteIPEndPoint = socket.RemoteEndPoint as IPEndPoint;
            if (RemoteIPEndPoint != null)
            {
                this.Address = RemoteIPEndPoint.Address;
                this.AddressAsString = this.Address.ToString(); 
                this.Port = RemoteIPEndPoint.Port;
            }

            // Commands queued through SendMessage are delivered in batches to SendQueueCallback
            // rather than on the caller's thread.
            _SendQueue = new TimedQueue<IServiceCommand>(SendQueueCallback, TimedQueue<IServiceCommand>.MinimumInterval);
        }

        private string _RemoteEndPoint;

        public string RemoteEndPoint
        {
            get
            {
                return _RemoteEndPoint;
            }
            private set
            {
                _RemoteEndPoint = value;
            }
        }
        private IPAddress _Address;

        public IPAddress Address
        {
            get
            {
                return _Address;
            }
            private set
            {
                _Address = value;
            }
        }

        private string _AddressAsString;

        public string AddressAsString
        {
            get
            {
                return _AddressAsString;
            }
            private set
            {
                _AddressAsString = value;
            }
        }

        private int _Port;

        public int Port
        {
            get
            {
                return _Port;
            }
            private set
            {
                _Port = value;
            }
        }

        private int _BadSends;

        public int BadSends
        {
            get
            {
                return _BadSends;
            }
            private set
            {
                _BadSends = value;
            }
        }

        /// <summary>
        /// Sends each command in array order; a failure on one command is logged and the loop
        /// continues with the next, so a batch is never aborted part way.
        /// </summary>
        private void SendQueueCallback(IServiceCommand[] Commands)
        {
            for (int i = 0; i < Commands.Length; i++)
            {
                try
                {
                    // Serialize the Command object into a bytestream with format
                    // 4 bytes containing the number of bytes to follow (length), followed
                    // by the length number of bytes containing the serialized command object
                    byte[] ForSending = (Config.UseTcpCompression == false) ? Commands[i].Serialize().ToTCPMessageByteArray() : Extensions.Compress(Commands[i].Serialize()).ToTCPMessageByteArray();
                    // The header is HEAD_SIZE bytes, so a command whose serialized (and possibly
                    // compressed) form is 1000 bytes goes out as 1004 bytes.
                    WorkSocket.Send(ForSending);

                    // Leave the CPU alone for a while (50 ms) to allow commands for other clients to be sent
                    // This helps avoid that sending large commands blocks new incoming connections for too long
                    Thread.Sleep(50);
                }
                catch (Exception e)
                {
                    // BadSends is never incremented here, so failed sends are visible only in the
                    // debug output.
                    Debug.WriteLine("### " + DateTime.Now.ToString() + ": SendQueueCallback in TcpMessageServer: " + e.Message);
                }
            }          
        }

		/// <summary>
		///   Sends a message to the client socket connection.
		/// </summary>
        public void SendMessage(IServiceCommand Command)
        {
            // Enqueueing takes a lock, so several threads may call SendMessage on the same
            // connection.
            _SendQueue.EnqueueWithLock(Command);
		}

		/// <summary>
		/// Closes the client socket
		/// </summary>
		public void Close(bool SetWorkSocketToNull)
		{
            try
            {
                // WorkSocket is set to null only after Close succeeds; if Close throws, it stays
                // set unless SetWorkSocketToNull is true.
                WorkSocket.Close();
                WorkSocket = null;
            }
			catch(Exception e)
			{
                Debug.WriteLine("### " + DateTime.Now.ToString() + ": Close() in SocketConnection: " + e.Message);
			}
            finally
            {
                // Runs even when Close threw, so passing true always leaves WorkSocket null.
                if (SetWorkSocketToNull == true) WorkSocket = null;
                _SendQueue.Dispose();
            }
		}
	}
    #endregion "SocketConnection"
}
