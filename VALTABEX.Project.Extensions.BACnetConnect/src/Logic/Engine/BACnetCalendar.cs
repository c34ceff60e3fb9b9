using System;
using System.Runtime.Serialization;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// A calendar object and its date list.
    /// </summary>
    [Serializable]
    public class BACnetCalendar : SimpleBACnetObject
    {
        public BACnetCalendar(SimpleBACnetDevice hostingDevice, Int32 instance, string name) : base(hostingDevice, BACnetObjectType.BACNET_OBJECT_TYPE_CALENDAR, instance, name)
        {
        }

        internal BACnetCalendar(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The date list, read from the device; null when the object has none.
        /// </summary>
        public BACnetDateList ReadDateList()
        {
            var dateList = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_DATE_LIST) as BACnetDateList;
            if (dateList != null && dateList.ReadValueFromDevice(true, true))
            {
                dateList.Populate();
            }
            return dateList;
        }

        /// <summary>
        /// Writes the entries of the given date list to the device.
        /// </summary>
        public bool WriteDateList(BACnetDateList source, int writePriority)
        {
            var dateList = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_DATE_LIST) as BACnetDateList;
            return dateList != null && dateList.Copy(source) && dateList.WriteValueToDevice(dateList.GetString(), writePriority, true);
        }
    }
}
