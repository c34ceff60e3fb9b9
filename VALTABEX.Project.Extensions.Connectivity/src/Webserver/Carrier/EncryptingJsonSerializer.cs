/*
 * Does the same conversions as the plain JSON serializer, but wraps the JSON text in
 * Tools.EncryptString or Tools.DecryptString whenever a key is set. Decryption runs before parsing
 * and encryption after serializing, so the key must match on both ends. Request parameter
 * normalization turns only JSON arrays into string arrays; JSON objects stay as JObject, with no
 * "_type" mapping and no ValueWrapper conversion.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;

namespace VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier
{
  /// <summary>
  /// Encrypts responses and decrypts requests only after ApplyEncryption has set a non-empty key;
  /// otherwise plain JSON passes through.
  /// A client encrypts its requests and decrypts responses alike.
  /// </summary>
  public class EncryptingJsonSerializer : IEncryptingSerializer, IBasicSerializer
  {
    public string SerializeObject(ResponseCarrier value)
    {
      var result = JsonConvert.SerializeObject(value);

      if (!string.IsNullOrEmpty(_EncryptionKey))
      {
        result = Tools.EncryptString(result, _EncryptionKey);
      }

      return result;
    }

    public RequestCarrier DeserializeObject(string value)
    {
      if (!string.IsNullOrEmpty(_EncryptionKey))
      {
        // The whole payload is decrypted before JSON parsing, so a wrong key makes the parse fail
        // instead of producing a partial request.
        value = Tools.DecryptString(value, _EncryptionKey);
      }

      var result = JsonConvert.DeserializeObject<RequestCarrier>(value);

      var list = new List<object>();
      foreach (var element in result.Method.Parameters)
      {
        if (element.GetType().Equals(_TypeOfJArray))
        {
          list.Add(element.AsType<JArray>().ToStringArray());
        }
        else
        {
          // JObject parameters are kept as they are.
          list.Add(element);
        }
      }

      result.Method.Parameters = list.ToArray();
      return result;
    }

    public string SerializeRequest(RequestCarrier value)
    {
      var result = JsonConvert.SerializeObject(value);
      return string.IsNullOrEmpty(_EncryptionKey) ? result : Tools.EncryptString(result, _EncryptionKey);
    }

    public ResponseCarrier DeserializeResponse(string value)
    {
      if (!string.IsNullOrEmpty(_EncryptionKey)) value = Tools.DecryptString(value, _EncryptionKey);
      return JsonConvert.DeserializeObject<ResponseCarrier>(value);
    }

    public void ApplyEncryption(string key)
    {
      // Passing null or an empty string turns encryption back off, because every method checks
      // IsNullOrEmpty.
      _EncryptionKey = key;
    }

    /// <summary>
    /// Starting empty means plain JSON until ApplyEncryption is called.
    /// </summary>
    private string _EncryptionKey = string.Empty;

    private static readonly Type _TypeOfJArray = typeof(JArray);
  }
}
