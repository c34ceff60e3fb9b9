/*
 * Three property identifiers, each pinned to an explicit integer value.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  public enum ValtabexSpecificPropertyIdentifier {
    Property_valtabexDeviceOnline = 1000,
    Property_valtabexSourceId = 1555001,
    Property_valtabexDeviceEndpoint = 1555002
  }
}
