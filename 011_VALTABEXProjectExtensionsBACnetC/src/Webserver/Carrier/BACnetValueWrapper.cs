using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

namespace VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier {
  using com.scadaengine.bacnet;

  public class BACnetValueWrapper : ValueWrapper {
    /// <summary>
    /// Copies each listed member of template into a new BACnetValueWrapper. Unlisted members keep
    /// their defaults. A null template throws.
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
  }
}
