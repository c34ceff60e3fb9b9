using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// Reads requests and writes responses on the server side, writes requests and reads responses
    /// on the client side.
    /// </summary>
    public interface IBasicSerializer
    {
        string SerializeObject(ResponseCarrier value);
        RequestCarrier DeserializeObject(string value);
        string SerializeRequest(RequestCarrier value);
        ResponseCarrier DeserializeResponse(string value);
    }
}
