/*
 * Live point naming a BACnet object by type and instance, carrying the property points subscribed
 * on it.
 */
using VALTABEX.Interface.Project.Configuration.Data.BACnet;

namespace VALTABEX.Interface.Project.Data.Live.BACnet
{
    public interface IBACnetLiveDataPoint : ILiveDataPoint, IContainerLiveDataPoint
    {
        BACnetObjectType BACnetObjectType { get; set; }
        int Instance { get; set; }
        IBACnetLiveProperty[] SubscribedBACnetProperties { get; set; }
    }
}
