/*
 * Holds flat values keyed by dotted property paths such as "MeasurementSetting.Location" and
 * writes them onto an object graph with CopyToObj. The dictionary is serialized by Newtonsoft.Json
 * under the name D. For each key, CopyToObj walks the path one property at a time, creates missing
 * intermediate objects through the overridable type lookups and assigns the value to the last
 * property. DataType names the class to instantiate when the object is an array element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
  /// <summary>
  /// Transfer object holding values by their dotted property path.
  /// </summary>
  public class BasicTransferObject
  {
    public BasicTransferObject()
    {
      Data = new Dictionary<string, object>();
    }

    /// <summary>
    /// Copies the entries into a new dictionary, so adding or removing keys on one object does not
    /// affect the other.
    /// </summary>
    protected BasicTransferObject(Dictionary<string, object> othersData)
    {
      Data = new Dictionary<string, object>(othersData);
    }

    [JsonProperty("D")]
    private Dictionary<string, object> Data { get; set; }

    public Type DataType { get; set; }

    /// <summary>
    /// The getter throws for a key that is not stored, so callers should check ContainsKey first.
    /// </summary>
    public object this[string key]
    {
      get
      {
        return Data[key];
      }
      set
      {
        Data[key] = value;
      }
    }

    public bool ContainsKey(string key)
    {
      return Data.ContainsKey(key);
    }

    /// <summary>
    /// Writes all stored values into the given object, creating intermediate objects as needed.
    /// </summary>
    public T CopyToObj<T>(T destination)
    {
      foreach (var key in Data.Keys)
      {
        object current = destination;
        var pathParts = key.Split('.');

        for (int i = 0; i < pathParts.Length; i++)
        {
          var currentPath = string.Join(".", pathParts.Take(i + 1).ToArray());
          var propertyName = pathParts[i];
          // Only public instance properties match. At the last segment, a missing or read-only
          // property means the value is skipped.
          var property = current.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty);

          if (i == pathParts.Length - 1)
          {
            if (property != null && property.CanWrite)
            {
              var value = Data[currentPath];

              // Array properties accept a List of BasicDaeTransferObject. Each item is
              // instantiated from its DataType, filled recursively and placed in a new array of
              // the property's element type. Any other value is assigned as it is.
              if (property.PropertyType.IsArray)
              {
                var items = value as List<BasicDaeTransferObject>;

                if (items != null)
                {
                  IList array = Array.CreateInstance(property.PropertyType.GetElementType(), items.Count);
                  int index = 0;

                  foreach (BasicTransferObject item in items)
                  {
                    var element = Activator.CreateInstance(item.DataType);
                    item.CopyToObj<object>(element);
                    array[index++] = element;
                  }

                  value = array;
                }
              }

              // Narrows long to int when it fits, because Json.NET deserializes integers as long.
              // For example, 42L becomes 42, while 5000000000 stays long.
              if (value != null && typeof(long).Equals(value.GetType()))
              {
                var longValue = (long)value;

                if (longValue >= int.MinValue && longValue <= int.MaxValue)
                {
                  value = Convert.ToInt32(longValue);
                }
              }

              property.SetValue(current, value, null);
            }
          }
          else
          {
            var child = property.GetValue(current, null);

            // A missing intermediate object is created from the first type found:
            // GetClassTypeByInterfaceType, then GetTypeByPropertyName with the path so far, then
            // the declared type if it is not an interface. If none applies, an exception aborts
            // the copy after earlier keys were already written.
            if (child == null)
            {
              var childType = GetClassTypeByInterfaceType(property.PropertyType);

              if (childType == null)
              {
                childType = GetTypeByPropertyName(currentPath);
              }

              if (childType == null && !property.PropertyType.IsInterface)
              {
                childType = property.PropertyType;
              }

              if (childType == null)
              {
                throw new Exception(string.Format("Object Type for path {0} not known!", currentPath));
              }

              var newChild = Activator.CreateInstance(childType);
              property.SetValue(current, newChild, null);
              current = newChild;
            }
            else
            {
              current = child;
            }
          }
        }
      }

      return destination;
    }

    /// <summary>
    /// These default hooks return null, so only non-interface intermediate types can be created
    /// unless a subclass overrides them.
    /// </summary>
    protected virtual Type GetTypeByPropertyName(string propertyName)
    {
      return null;
    }

    protected virtual Type GetClassTypeByInterfaceType(Type interfaceType)
    {
      return null;
    }
  }
}
