/*
 * Converts between JSON text and request or response carriers with no encryption. Responses and
 * outgoing requests are serialized directly. Incoming requests are parsed, then every method
 * parameter is normalized: JSON arrays become string arrays, JSON objects become the type named in
 * their "_type" field when TypeMap holds that name, and otherwise a ValueWrapper. TypeMap is
 * static, so entries added anywhere apply to every instance.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  public class BasicJsonSerializer : IBasicSerializer
  {
    public string SerializeObject(ResponseCarrier value)
    {
      return JsonConvert.SerializeObject(value);
    }

    public RequestCarrier DeserializeObject(string value)
    {
      var result = JsonConvert.DeserializeObject<RequestCarrier>(value);

      var list = new List<object>();
      // Parameters are rebuilt in a new list and swapped in at the end, because the array cannot
      // be changed while it is being enumerated.
      foreach (var element in result.Method.Parameters)
      {
        if (element.GetType().Equals(_TypeOfJArray))
        {
          list.Add(element.AsType<JArray>().ToStringArray());
        }
        else if (element.GetType().Equals(_TypeOfJObject))
        {
          var typeName = ((JObject)element).Value<string>("_type");
          Type mappedType;
          // Only an exact "FullName, AssemblyName" match in the "_type" field that TypeMap holds
          // is read as the mapped type.
          if (typeName != null && TypeMap.TryGetValue(typeName, out mappedType))
          {
            list.Add(((JObject)element).ToObject(mappedType));
          }
          else
          {
            try
            {
              // When the object cannot be read as a ValueWrapper, the exception is swallowed and
              // the parameter is dropped, so later parameters shift left; for example [unreadable
              // object, 5] becomes [5].
              var wrapper = ((JObject)element).ToObject<ValueWrapper>();
              list.Add(wrapper);
            }
            catch
            {
            }
          }
        }
        else
        {
          // Values Json.NET already produced as primitives, such as numbers, strings or booleans,
          // pass through unchanged.
          list.Add(element);
        }
      }

      result.Method.Parameters = list.ToArray();
      return result;
    }

    public string SerializeRequest(RequestCarrier value)
    {
      return JsonConvert.SerializeObject(value);
    }

    public ResponseCarrier DeserializeResponse(string value)
    {
      return JsonConvert.DeserializeObject<ResponseCarrier>(value);
    }

    /// <summary>
    /// Types that request parameters may name in their "_type" field, keyed by
    /// "FullName, AssemblyName".
    /// </summary>
    public static readonly Dictionary<string, Type> TypeMap = new Dictionary<string, Type>();

    private static readonly Type _TypeOfJArray = typeof(JArray);

    private static readonly Type _TypeOfJObject = typeof(JObject);
  }
}
