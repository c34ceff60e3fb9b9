/*
 * Extends the shared value carrier with typed readers that turn AnyValue into arrays of BACnet
 * weekly schedules, exception schedules or date lists, accepting either a ready array or a JSON
 * array.
 */
using Newtonsoft.Json.Linq;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier {
  using com.scadaengine.bacnet;

  public class BACnetValueWrapper : ValueWrapper {
    /// <summary>
    /// Builds the subclass from a plain wrapper by assigning the location, caller id and value
    /// fields listed from the template.
    /// </summary>
    public static BACnetValueWrapper FromValueWrapper(ValueWrapper template) {
      var newWrapper = new BACnetValueWrapper {
        ClientLocation = template.ClientLocation,
        CallerId = template.CallerId,
        AnyValue = template.AnyValue,
        StringValues = template.StringValues,
        IntValues = template.IntValues,
        DoubleValues = template.DoubleValues,
        BoolValues = template.BoolValues
      };
      return newWrapper;
    }

    public BACnetWeeklySchedule[] AnyValueAsWeeklySchedules(BACnetWeeklySchedule[] defaultValue) {
      return anyValueAs(defaultValue);
    }

    public BACnetExceptionSchedule[] AnyValueAsExceptionSchedules(BACnetExceptionSchedule[] defaultValue) {
      return anyValueAs(defaultValue);
    }

    public BACnetDateList[] AnyValueAsDateLists(BACnetDateList[] defaultValue) {
      return anyValueAs(defaultValue);
    }

    /// <summary>
    /// AnyValue as an array of T; a JSON array as the request carried it is read into one.
    /// Anything else gives the default.
    /// </summary>
    private T[] anyValueAs<T>(T[] defaultValue) {
      if (AnyValue is T[]) {
        return (T[])AnyValue;
      }
      // A null AnyValue or any other type, such as a single JSON object, yields defaultValue;
      // ToObject follows Json.NET conversion rules.
      return AnyValue is JArray ? ((JArray)AnyValue).ToObject<T[]>() : defaultValue;
    }
  }
}
