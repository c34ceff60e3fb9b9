/*
 * Live data point for one BACnet property, identified by its property identifier.
 */
using VALTABEX.Interface.Project.Configuration.Data.BACnet;

namespace VALTABEX.Interface.Project.Data.Live.BACnet
{
    public interface IBACnetLiveProperty : ILiveDataPoint
    {
        BACnetPropertyIdentifier BACnetPropertyIdentifier { get; set; }
    }
}
