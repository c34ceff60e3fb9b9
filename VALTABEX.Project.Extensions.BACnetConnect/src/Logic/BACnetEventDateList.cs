using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic
{
    /// <summary>
    /// BACnet property date-list
    /// components: a sequence of calendar entries
    /// </summary>    
    public class BACnetEventDateList : SimpleBACnetProperty
    {
        /// <summary>
        /// backing field of data type CSequenceOfBACnetCalendarEntry
        /// </summary>
        private CSequenceOfBACnetCalendarEntry _BackingEventDateList = null;

        /// <summary>
        /// Binds the property to SimpleBACnetObject.DummyObject rather than a given object, with
        /// DateList as its property identifier.
        /// </summary>
        public BACnetEventDateList() 
            : base(SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.DateList) { }     
    }
}
