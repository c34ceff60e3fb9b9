/*
 * Converts request and response batches between objects and bytes or streams. Each operation has
 * an overload using built-in defaults and one taking a caller-supplied Json.NET serializer or
 * settings.
 */
using ExtDirectStack.Interfaces;
using Newtonsoft.Json;

namespace ExtDirectStack.Interfaces
{
public interface ISerializer
{
    CompositeRequest DeserializeRequest(byte[] rawRequest);
    CompositeResponse DeserializeResponse(byte[] rawResponse);

    void Serialize(CompositeResponse response, System.IO.Stream outStream);
    void Serialize(CompositeResponse response, JsonSerializer serializer, System.IO.Stream outStream);

    byte[] Serialize(CompositeRequest request);
    byte[] Serialize(CompositeRequest request, JsonSerializerSettings settings);
}
}
