/*
 * Turns a GET-style URL into a one-call request batch and writes responses as compact JSON. The
 * first two path segments give action and method, the session query value becomes the batch's
 * session id, and the params value is parsed as a JSON array of arguments. When a batch holds
 * exactly one entry, that entry is written alone without the wrapping batch. The settings and
 * serializer are created lazily in static properties and shared by all instances, and the
 * serializer uses the namespace-level DaeContractResolver at the end.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using ExtDirectStack.Interfaces;
using Newtonsoft.Json;
using System.Runtime.Serialization.Formatters;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace ExtDirectStack.Serializer
{
public class GetSerializer : ISerializer
{
    private static JsonSerializerSettings _DeserializerSettings = null;
    /// <summary>
    /// Private, unlike the POST serializer's property, and read only by DeserializeResponse.
    /// </summary>
    private static JsonSerializerSettings DeserializerSettings
    {
        get
        {
            if (_DeserializerSettings == null)
            {
                _DeserializerSettings = new JsonSerializerSettings();
                _DeserializerSettings.TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple;
                _DeserializerSettings.TypeNameHandling = TypeNameHandling.None;
                _DeserializerSettings.Converters.Add(new IsoDateTimeConverter());
            }
            return _DeserializerSettings;
        }
    }

    private static JsonSerializer _Serializer;

    public static JsonSerializer Serializer
    {
        get
        {
            if (_Serializer == null)
            {
                _Serializer = new JsonSerializer();
                _Serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                _Serializer.MaxDepth = 16;
                _Serializer.ContractResolver = new DaeContractResolver();
                _Serializer.Converters.Add(new IsoDateTimeConverter());
            }
            return _Serializer;
        }
    }

    public CompositeRequest DeserializeRequest(byte[] rawRequest)
    {
        // Decoded with Encoding.Default, while the other methods here use UTF-8.
        String raw = Encoding.Default.GetString(rawRequest);
        // Example: "Orders/Load?session=abc&params=%5B1%2C%22x%22%5D" splits into the path
        // "Orders/Load" and the query after '?'; parts after a second '?' are ignored.
        string[] urlParts = raw.Split(new string[] { "?" }, StringSplitOptions.RemoveEmptyEntries);
        // Empty segments are dropped, so a leading or doubled slash does not shift positions.
        // Fewer than two segments make the indexing below throw IndexOutOfRangeException, and
        // segments after the second are ignored.
        var pathSegments = urlParts[0].Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
        String method = pathSegments[1];
        String action = pathSegments[0];

        String session = string.Empty;

        var parameters = new List<object>();

        var queryParameters = new Dictionary<string, string>();
        if (urlParts.Length > 1)
        {
            var queryPairs = urlParts[1].Split(new string[] { "&" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var pair in queryPairs)
            {
                var parts = pair.Split(new string[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                // Only values are percent-decoded, not keys. A repeated key keeps its last value
                // and a key without '=' maps to an empty string. Because empty pieces are dropped,
                // "k=a=b" keeps only "a".
                queryParameters[parts[0]] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : string.Empty;
            }
        }

        if (queryParameters.ContainsKey("session"))
        {
            session = queryParameters["session"];
        }

        if (queryParameters.ContainsKey("params"))
        {
            // Parsed with JsonConvert defaults rather than DeserializerSettings. For the example,
            // the decoded value [1,"x"] becomes the arguments 1 and "x"; a value that is not a
            // JSON array throws.
            parameters.AddRange(JsonConvert.DeserializeObject<object[]>(queryParameters["params"]));
        }

        Request req = new Request();
        req.action = action;
        req.method = method;
        req.data = parameters.ToArray();
        // The batch always holds exactly one request; with no session key, sessionId stays the
        // empty string.
        CompositeRequest compositeRequest = new CompositeRequest() { data = new List<Request>() };
        compositeRequest.data.Add(req);
        compositeRequest.sessionId = session;
        return compositeRequest;
    }

    public void Serialize(CompositeResponse response, JsonSerializer serializer, Stream outStream)
    {
        object toSerialize;
        // Exactly one entry is written unwrapped, so the client receives a single object; zero or
        // several entries keep the batch wrapper.
        if (response.data.Count == 1)
        {
            toSerialize = response.data.First();
        }
        else
        {
            toSerialize = response;
        }

        var formatting = Newtonsoft.Json.Formatting.None;

        // Disposing the writers flushes the text and also closes outStream.
        using (StreamWriter sw = new StreamWriter(outStream))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            serializer.Formatting = formatting;
            serializer.Serialize(writer, toSerialize);
        }
    }

    public void Serialize(CompositeResponse response, Stream outStream)
    {
        Serialize(response, Serializer, outStream);
    }

    public byte[] Serialize(CompositeRequest request, JsonSerializerSettings settings)
    {
        object toSerialize;
        // Same unwrapping rule as the response overload: a single request is written as a bare
        // object.
        if (request.data.Count == 1)
        {
            toSerialize = request.data.First();
        }
        else
        {
            toSerialize = request;
        }

        var formatting = Newtonsoft.Json.Formatting.None;

        string data = JsonConvert.SerializeObject(toSerialize, formatting, settings);
        return Encoding.UTF8.GetBytes(data);
    }

    public byte[] Serialize(CompositeRequest request)
    {
        // Fresh settings are built on every call, holding only the ISO date converter, so neither
        // loop handling nor the custom contract resolver applies here.
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.Converters.Add(new IsoDateTimeConverter());
        return Serialize(request, settings);
    }

    public CompositeResponse DeserializeResponse(byte[] rawResponse)
    {
        String raw = Encoding.UTF8.GetString(rawResponse);
        CompositeResponse response = JsonConvert.DeserializeObject<CompositeResponse>(raw, DeserializerSettings);
        return response;
    }
}

/// <summary>
/// Used by GetSerializer.Serializer; it is a separate type from the POST serializer's nested
/// resolver but sets the same two flags.
/// </summary>
internal class DaeContractResolver : DefaultContractResolver
{
    public DaeContractResolver()
    {
        this.IgnoreSerializableAttribute = true;
        this.IgnoreSerializableInterface = true;
    }
}
}
