/*
 * Asks a server over TCP for its HTTP port. fetchHttpPortFromServer sends a framed
 * GetConfiguration request, reads a four-byte length header and then that many body bytes, and
 * deserializes the reply to take the port from its result. ServerAvailable is only stored here and
 * is set by subclasses.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;

using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;


namespace VALTABEX.Project.Extensions.Connectivity.Clients
{
    public abstract class ControllerBase
    {
        private bool _ServerAvailable;

        public bool ServerAvailable
        {
            get { return _ServerAvailable; }
            protected set { _ServerAvailable = value; }
        }

        /// <summary>
        /// Returns the port from the reply, or 0 when any step throws, because every exception is
        /// caught and logged.
        /// </summary>
        protected int fetchHttpPortFromServer(string serverLocation, int b2ValtabexPort, bool useCompression)
        {
            int port = 0;

            try
            {
                JsonTools jsonTools = new JsonTools() { UseCompression = useCompression };  
                TransportCarrier transportCarrier = new TransportCarrier("GetConfiguration",new ValueWrapper());
                string transportString = jsonTools.SerializeTransportCarrier(transportCarrier);

                byte[] data = transportString.ToTCPMessageByteArray();

                using (TcpClient tcpClient = new TcpClient(serverLocation, b2ValtabexPort))
                {
                    using (NetworkStream networkStream = tcpClient.GetStream())
                    {
                        networkStream.Write(data, 0, data.Length);

                        // Now we wait for the confirmation;
                        data = new Byte[B2Valtabex.SocketConnection.HEAD_SIZE];
                        networkStream.Read(data, 0, data.Length);
                        // The header is read as big-endian: on little-endian hosts the bytes are
                        // reversed before conversion, so 00 00 01 2C gives 300.
                        if (BitConverter.IsLittleEndian) Array.Reverse(data);
                        int length = BitConverter.ToInt32(data, 0);
                        if (length < 0)
                            throw new InvalidDataException("Invalid message length " + length);

                        using (MemoryStream received = new MemoryStream())
                        {
                            byte[] chunk = new byte[4096];
                            // Reads at most 4096 bytes per call and never past the announced
                            // length, so 10000 is read as 4096, 4096 and 1808; if the stream ends
                            // early, the loop stops and only the bytes received are decoded.
                            int remaining = length;
                            while (remaining > 0)
                            {
                                int bytes = networkStream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                                if (bytes <= 0)
                                    break;
                                received.Write(chunk, 0, bytes);
                                remaining -= bytes;
                            }
                            // GetBuffer can include unused capacity, so only received.Length bytes
                            // are decoded as ASCII.
                            transportString = Encoding.ASCII.GetString(received.GetBuffer(), 0, (int)received.Length);
                        }
                        
                        networkStream.Close();
                    }
                    tcpClient.Close();
                }
                transportCarrier = jsonTools.DeserializeTransportCarrier(transportString);
                // A reply without a usable result throws here and ends in the catch, leaving the
                // port at 0.
                port = transportCarrier.Method.Result.GetIntValue(0, 0, 0);
            }
            catch (Exception exception)
            {
                string mess = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(mess + exception.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return port;
        }
    }
}
