using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// Interface for Objects that want to receive COV Notifications directly.
    /// </summary>
    public interface IOnCOVHost
    {
        /// <summary>
        /// Called with one change-of-value notification for a device object property.
        /// </summary>
        void OnCOV(CBACnetObjectPropertyValue cov);
    }
}
