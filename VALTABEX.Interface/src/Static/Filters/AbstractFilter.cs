/*
 * A base for filters that decide whether an object matches. Subclasses implement Eval against a
 * TypePropertyCache. Filters round-trip through JSON with type names embedded, so deserialization
 * recreates the concrete subclass and casts it back to this base.
 */
using System.Linq.Expressions;
using Newtonsoft.Json;
using VALTABEX.Repository;
using VALTABEX.Repository.ReflectionHelper;
using System.Runtime.Serialization.Formatters;

namespace VALTABEX.Interface.Static.Filters
{
  /// <summary>
  /// This abstract class serves as the base class for implementing function call filters
  /// that can be used for filtering based on object data of any kind.
  /// </summary>
  public abstract class AbstractFilter
  {
    /// <summary>
    /// Builds a fresh cache on every call. When evaluating many objects, call the two-argument
    /// overload with one shared cache instead.
    /// </summary>
    public bool Eval(object instance)
    {
      var typePropertyCache = new TypePropertyCache();
      return Eval(instance, typePropertyCache);
    }
    public abstract bool Eval(object instance, TypePropertyCache typePropertyCache);

    public string SerializeToJson(JsonSerializerSettings settings)
    {
      return JsonConvert.SerializeObject(this, settings);
    }
    /// <summary>
    /// TypeNameHandling.All writes "$type" on every object with full assembly names, which
    /// DeserializeFromJson relies on to pick the concrete subclass. Null members are written out.
    /// </summary>
    public string SerializeToJson()
    {
      var settings = new JsonSerializerSettings
      {
        TypeNameAssemblyFormat = FormatterAssemblyStyle.Full,
        TypeNameHandling = TypeNameHandling.All,
        NullValueHandling = NullValueHandling.Include,
        DefaultValueHandling = DefaultValueHandling.Populate,
        MissingMemberHandling = MissingMemberHandling.Ignore
      };
      return SerializeToJson(settings);
    }
    /// <summary>
    /// The cast throws InvalidCastException if the JSON describes a type that isn't an
    /// AbstractFilter.
    /// </summary>
    public static AbstractFilter DeserializeFromJson(string value, JsonSerializerSettings settings)
    {
      return (AbstractFilter)JsonConvert.DeserializeObject(value, settings);
    }
    /// <summary>
    /// Uses TypeNameHandling.All to read back the "$type" entries written by SerializeToJson.
    /// Unknown members are ignored, and missing ones get their default values.
    /// </summary>
    public static AbstractFilter DeserializeFromJson(string value)
    {
      var settings = new JsonSerializerSettings
      {
        TypeNameHandling = TypeNameHandling.All,
        NullValueHandling = NullValueHandling.Include,
        DefaultValueHandling = DefaultValueHandling.Populate,
        MissingMemberHandling = MissingMemberHandling.Ignore,
      };
      return DeserializeFromJson(value, settings);
    }

    /// <summary>
    /// Serialized under the JSON name "$model" instead of "Model".
    /// </summary>
    [JsonProperty("$model")]
    public abstract string Model { get; }
  }
}
