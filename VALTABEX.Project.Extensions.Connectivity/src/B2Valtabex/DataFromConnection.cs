using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;

namespace VALTABEX.Project.Extensions.Connectivity.B2Valtabex
{
    /// <summary>
    /// Container informing the caller about new Data
    /// </summary>
    public class DataFromConnection
    {
        /// <summary>
        /// our Socket Connection for Identifier
        /// </summary>
        public readonly SocketConnection Connection;

        /// <summary>
        /// the data we captured from the socket
        /// </summary>
        public readonly string Data;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="data"></param>
        public DataFromConnection(SocketConnection connection, string data)
        {
            // Bundles the received text with its source connection, so one handler can serve many
            // sockets.
            this.Connection = connection;
            this.Data = data;
        }
    }
}
