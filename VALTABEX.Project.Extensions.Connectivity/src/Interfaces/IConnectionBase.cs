namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// Raised when a connection has received a message.
    /// </summary>
    public delegate void ConnectionEvent(object sender, ConnectionEventArgs e);

    /// <summary>
    /// A connection that sends and receives messages.
    /// </summary>
    public interface IConnectionBase
    {
        event ConnectionEvent OnMessageReceived;
        void StartServer();
        void StopServer();
        bool SendMessage(byte[] message);
    }
}
