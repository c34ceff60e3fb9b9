using System;
using System.Collections.Generic;
using VALTABEX.Project.Extensions.BACnetConnect.DAE;
using VALTABEX.Project.Extensions.BACnetConnect.DAE.Json;
using VALTABEX.Project.Extensions.BACnetConnect.DAE.Json.Linq;

namespace VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier
{
  public class BasicJsonSerializer : IBasicSerializer
  {
    public string SerializeObject(ResponseCarrier value)
    {
      return JsonConvert.SerializeObject(value);
    }

    /// <summary>
    /// The JSON reader leaves untyped parameters as JArray or JObject; this turns them back into
    /// the types callers expect.
    /// </summary>
    public RequestCarrier DeserializeObject(string value)
    {
      var result = JsonConvert.DeserializeObject<RequestCarrier>(value);

      var list = new List<object>();
      foreach (var element in result.Method.Parameters)
      {
        if (element.GetType().Equals(_TypeOfJArray))
        {
          // Arrays are always delivered as string arrays, whatever their element type.
          list.Add(element.AsType<JArray>().ToStringArray());
        }
        else if (element.GetType().Equals(_TypeOfJObject))
        {
          var typeName = ((JObject)element).Value<string>("_type");
          // Only an exact "FullName, AssemblyName" match in the "_type" field is read as
          // ExtensionSettings.
          if (typeName == typeof(ExtensionSettings).FullName + ", " + typeof(ExtensionSettings).Assembly.GetName().Name)
          {
            list.Add(((JObject)element).ToObject<ExtensionSettings>());
          }
          else
          {
            // Any other object that cannot be read as a ValueWrapper is silently left out, so the
            // parameter list can get shorter and later indexes shift.
            try
            {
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
          list.Add(element);
        }
      }

      result.Method.Parameters = list.ToArray();
      return result;
    }

    private static readonly Type _TypeOfJArray = typeof(JArray);

    private static readonly Type _TypeOfJObject = typeof(JObject);
  }
}
