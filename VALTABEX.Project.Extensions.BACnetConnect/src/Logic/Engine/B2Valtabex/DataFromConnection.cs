/*
 * Pairs a received string with the socket connection it came from; both are fixed when the object
 * is built.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.B2Valtabex
{
  internal class DataFromConnection
  {
    public readonly SocketConnection Connection;

    public readonly string Data;

    public DataFromConnection(SocketConnection connection, string data)
    {
      Connection = connection;
      Data = data;
    }
  }
}
