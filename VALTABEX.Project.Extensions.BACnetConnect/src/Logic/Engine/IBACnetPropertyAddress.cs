/*
 * Names one BACnet property by device instance, object type, object instance and property
 * identifier.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  using com.scadaengine.bacnet;

  public interface IBACnetPropertyAddress {
    int DeviceInstance { get; }
    BACnetObjectType ObjectType { get; }
    int ObjectInstance { get; }
    BACnetPropertyIdentifier PropertyIdentifier { get; }
  }
}
