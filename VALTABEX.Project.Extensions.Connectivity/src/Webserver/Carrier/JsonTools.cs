/*
 * Builds and reads the TransportCarrier messages exchanged over connections: requests with a
 * method name and parameters, responses that add a result, and information messages with a status
 * and text. Each Create method builds a carrier and passes it to SerializeTransportCarrier, and
 * each Extract method passes its text to DeserializeTransportCarrier and returns one part.
 * UseCompression controls whether the JSON text is compressed on write and decompressed on read,
 * so sender and receiver must use the same setting.
 */
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  public class JsonTools
  {
    /// <summary>
    /// This is a public field, not a property, and it is read on every call, so changing it affects
    /// later messages in both directions.
    /// </summary>
    public bool UseCompression;

    public string SerializeTransportCarrier(TransportCarrier request)
    {
      return (UseCompression) ? JsonConvert.SerializeObject(request).Compress() : JsonConvert.SerializeObject(request);
    }

    public TransportCarrier DeserializeTransportCarrier(string request)
    {
      // With compression on, text that was not compressed goes through Decompress before parsing.
      return (UseCompression) ? JsonConvert.DeserializeObject<TransportCarrier>(request.Decompress()) : JsonConvert.DeserializeObject<TransportCarrier>(request);
    }

    public string CreateRequestSerialization(string methodName, ValueWrapper parameters)
    {
      var transport = new TransportCarrier(methodName, parameters);
      return SerializeTransportCarrier(transport);
    }

    public string CreateRequestSerialization(string methodName, string[,] stringParameters, int[,] intParameters, double[,] doubleParameters, bool[,] boolParameters)
    {
      // Each two-dimensional array is turned into a jagged array for ValueWrapper; the order of
      // the slots is string, int, double, bool.
      var parameters = new ValueWrapper(
        stringParameters.ToJaggedArray<string>(),
        intParameters.ToJaggedArray<int>(),
        doubleParameters.ToJaggedArray<double>(),
        boolParameters.ToJaggedArray<bool>());
      return CreateRequestSerialization(methodName, parameters);
    }

    public ValueWrapper ExtractRequestParameters(string request, out string methodName)
    {
      var transport = DeserializeTransportCarrier(request);

      // The method name comes back through the out parameter, and only the parameters, not the
      // result, are returned.
      methodName = transport.Method.Name;
      return transport.Method.Parameters;
    }

    public string CreateResponseSerialization(string methodName, ValueWrapper parameters, ValueWrapper result)
    {
      var transport = new TransportCarrier(methodName, parameters, result);
      return SerializeTransportCarrier(transport);
    }

    public string CreateResponseSerialization(string methodName, ValueWrapper parameters, string[,] stringResult, int[,] intResult, double[,] doubleResult, bool[,] boolResult)
    {
      var result = new ValueWrapper(
        stringResult.ToJaggedArray<string>(),
        intResult.ToJaggedArray<int>(),
        doubleResult.ToJaggedArray<double>(),
        boolResult.ToJaggedArray<bool>());
      return CreateResponseSerialization(methodName, parameters, result);
    }

    public ValueWrapper ExtractResponseResult(string response, out string methodName)
    {
      var transport = DeserializeTransportCarrier(response);

      methodName = transport.Method.Name;
      // Result is read from the same Method part that holds the name, while the request parameters
      // in it are ignored here.
      return transport.Method.Result;
    }

    public string CreateInformationSerialization(int status, string information)
    {
      // Information messages put the status and text in Head, which ExtractTransportStatus reads
      // back.
      var transport = new TransportCarrier(status, information);
      return SerializeTransportCarrier(transport);
    }

    public string CreateInformationSerialization(int status, string information, string methodName, ValueWrapper parameters)
    {
      var transport = new TransportCarrier(status, information, methodName, parameters);
      return SerializeTransportCarrier(transport);
    }

    public int ExtractTransportStatus(string transport, out string information)
    {
      var temp = DeserializeTransportCarrier(transport);

      // Only the Head part is used; any method content in the carrier is discarded.
      information = temp.Head.Information;
      return temp.Head.Status;
    }
  }
}
