/*
 * Reads request and response batches from UTF-8 JSON bytes and writes them back as compact JSON,
 * to a stream for responses or to a byte array for requests. The settings and serializer objects
 * are built lazily by static properties on first access and then shared by every instance, so
 * changes made to them affect all later calls. Reading ignores type names and unknown members.
 * Writing ignores reference loops, writes ISO dates and uses a contract resolver that disregards
 * [Serializable]. The overloads without a serializer or settings argument delegate to the ones
 * that take them.
 */
using System.Text;
using ExtDirectStack.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization.Formatters;
using System.IO;
using Newtonsoft.Json.Serialization;

namespace ExtDirectStack.Serializer
{
public class ExtDirectPostSerializer : ISerializer
{
    #region SerializerMembers
    /// <summary>
    /// Default Deserializer to be used in normal call scenarios
    /// </summary>
    private static JsonSerializerSettings _DeserializerSettings = null;
    public static JsonSerializerSettings DeserializerSettings
    {
        get
        {
            // Built only on first read and kept afterwards; later reads return the same object, so
            // mutating it changes every later deserialization.
            if (_DeserializerSettings == null)
            {
                _DeserializerSettings = new JsonSerializerSettings();

                _DeserializerSettings.TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple;
                // With TypeNameHandling.None, $type entries in the JSON do not choose concrete
                // types; with MissingMemberHandling.Ignore, JSON properties lacking a matching
                // member are dropped instead of raising an error.
                _DeserializerSettings.TypeNameHandling = TypeNameHandling.None;
                _DeserializerSettings.NullValueHandling = NullValueHandling.Include;
                // Populate assigns a member's declared default value when the JSON omits it.
                _DeserializerSettings.DefaultValueHandling = DefaultValueHandling.Populate;
                _DeserializerSettings.MissingMemberHandling = MissingMemberHandling.Ignore;
                _DeserializerSettings.Converters.Add(new IsoDateTimeConverter());
            }
            return _DeserializerSettings;
        }
    }

    /// <summary>
    /// Default Serializer to be used in normal call scenarios
    /// </summary>
    private static JsonSerializerSettings _SerializerSettings = null;
    /// <summary>
    /// Used only by the byte-array request overloads; the stream overloads use the separate
    /// Serializer instance below, which is configured the same way.
    /// </summary>
    public static JsonSerializerSettings SerializerSettings
    {
        get
        {
            if (_SerializerSettings == null)
            {
                _SerializerSettings = new JsonSerializerSettings();
                _SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                _SerializerSettings.MaxDepth = 16;
                _SerializerSettings.Converters.Add(new IsoDateTimeConverter());
                _SerializerSettings.ContractResolver = new DaeContractResolver();
            }
            return _SerializerSettings;
        }
    }

    /// <summary>
    /// Default Serializer to be used in normal call scenarios
    /// </summary>
    private static JsonSerializer _Serializer;

    public static JsonSerializer Serializer
    {
        get
        {
            // Created once and reused; Serialize overwrites its Formatting on each call.
            if (_Serializer == null)
            {
                _Serializer = new JsonSerializer();
                _Serializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                _Serializer.MaxDepth = 16;
                _Serializer.Converters.Add(new IsoDateTimeConverter());
                _Serializer.ContractResolver = new DaeContractResolver();
            }
            return _Serializer;
        }
    }

    /// <summary>
    /// IgnoreSerializableAttribute makes Json.NET write public members rather than private fields
    /// of [Serializable] types, and IgnoreSerializableInterface stops ISerializable types from
    /// being written through GetObjectData.
    /// </summary>
    private class DaeContractResolver : DefaultContractResolver
    {
        public DaeContractResolver()
        {
            IgnoreSerializableAttribute = true;
            IgnoreSerializableInterface = true;
        }
    }
    #endregion

    #region ISerializer Members

    public CompositeRequest DeserializeRequest(byte[] rawRequest)
    {
        // Decoded as UTF-8; a null array throws from GetString before any JSON parsing.
        string data = Encoding.UTF8.GetString(rawRequest);
        CompositeRequest request = JsonConvert.DeserializeObject<CompositeRequest>(data, DeserializerSettings);
        return request;
    }

    public CompositeResponse DeserializeResponse(byte[] rawResponse)
    {
        string data = Encoding.UTF8.GetString(rawResponse);
        CompositeResponse response = JsonConvert.DeserializeObject<CompositeResponse>(data, DeserializerSettings);
        return response;
    }

    public void Serialize(CompositeResponse response, Stream outStream)
    {
        Serialize(response, Serializer, outStream);
    }

    public void Serialize(CompositeResponse response, JsonSerializer serializer, System.IO.Stream outStream)
    {
        var formatting = Newtonsoft.Json.Formatting.None;

        // Disposing the StreamWriter also closes outStream, so the caller cannot write to it after
        // this returns.
        using (StreamWriter sw = new StreamWriter(outStream))
        using (JsonWriter writer = new JsonTextWriter(sw))
        {
            // Formatting is set on the passed serializer itself, so a shared instance stays
            // compact for later callers too.
            serializer.Formatting = formatting;
            serializer.Serialize(writer, response);
            writer.Flush();
        }
    }

    public byte[] Serialize(CompositeRequest request, JsonSerializerSettings settings)
    {
        var formatting = Newtonsoft.Json.Formatting.None;

        string data = JsonConvert.SerializeObject(request, formatting, settings);

        // The same UTF-8 encoding as the deserializers, so bytes written here read back through
        // DeserializeRequest.
        return Encoding.UTF8.GetBytes(data);
    }

    public byte[] Serialize(CompositeRequest request)
    {
        return Serialize(request, SerializerSettings);
    }
    #endregion
}
}
