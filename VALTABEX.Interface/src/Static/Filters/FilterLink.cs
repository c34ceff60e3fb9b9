/*
 * Combines child filters with And or Or and reads them back from JSON. Every child's Eval gets the
 * same TypePropertyCache. Any and All stop at the first child that decides the result, so later
 * children may not run. FilterModelConverter picks each child's class from its "$model" field,
 * then lets the serializer fill it; because CanWrite is false, writing falls back to the
 * serializer's default handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALTABEX.Repository.ReflectionHelper;

namespace VALTABEX.Interface.Static.Filters
{
  /// <summary>
  /// Joins the filters in LinkedChilds: with LinkTypes.And an object has to match all of them,
  /// with LinkTypes.Or one of them. A link without children matches every object.
  /// </summary>
  public class FilterLink : AbstractFilter
  {
    public FilterLink()
    {
      LinkType = LinkTypes.And;
      // The list is created here because Eval reads its Count without a null check.
      LinkedChilds = new List<AbstractFilter>();
    }

    public LinkTypes LinkType { get; set; }

    [JsonProperty(ItemConverterType = typeof(FilterModelConverter))]
    public List<AbstractFilter> LinkedChilds { get; set; }

    public override string Model { get { return "FilterLink"; } }

    public override bool Eval(object instance, TypePropertyCache typePropertyCache)
    {
      if (LinkedChilds.Count == 0) return true;
      // Any LinkType other than Or is evaluated as And.
      if (LinkType == LinkTypes.Or)
        return LinkedChilds.Any(child => child.Eval(instance, typePropertyCache));
      return LinkedChilds.All(child => child.Eval(instance, typePropertyCache));
    }

    /// <summary>
    /// Reads a child filter as the class its "$model" names, e.g. "FilterExpression".
    /// </summary>
    internal class FilterModelConverter : JsonConverter
    {
      public override bool CanConvert(Type objectType)
      {
        return typeof(AbstractFilter).IsAssignableFrom(objectType);
      }

      public override bool CanWrite { get { return false; } }

      public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
      {
        if (reader.TokenType == JsonToken.Null) return null;
        var json = JObject.Load(reader);
        // The class is looked up only in AbstractFilter's assembly and namespace, so "FilterLink"
        // becomes VALTABEX.Interface.Static.Filters.FilterLink. A missing "$model" gives a name
        // ending in "." that finds no type and throws below.
        var type = typeof(AbstractFilter).Assembly.GetType(typeof(AbstractFilter).Namespace + "." + (string)json["$model"]);
        if (type == null || !typeof(AbstractFilter).IsAssignableFrom(type) || type.IsAbstract)
          throw new JsonSerializationException("Unknown filter model: " + (string)json["$model"]);
        var filter = Activator.CreateInstance(type);
        // Populate fills the new instance, so a nested FilterLink's LinkedChilds pass through this
        // converter again.
        serializer.Populate(json.CreateReader(), filter);
        return filter;
      }

      public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
      {
        throw new NotSupportedException();
      }
    }
  }
}
