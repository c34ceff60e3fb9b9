/*
 * Callback contracts: one host receives change-of-value property updates, the other receives
 * BACnet notification events.
 */
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services {
  public interface IOnCOVHost {
    void OnCOV(CBACnetObjectPropertyValue cov);
  }
  public interface IOnEventHost {
    void OnEvent(BACnetNotificationEvent eventData);
  }
}
