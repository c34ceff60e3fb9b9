using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// A schedule object: its weekly and exception schedules and the properties it writes.
    /// </summary>
    [Serializable]
    public class BACnetSchedule : SimpleBACnetObject
    {
        public BACnetSchedule(SimpleBACnetDevice hostingDevice, Int32 instance, string name) : base(hostingDevice, BACnetObjectType.BACNET_OBJECT_TYPE_SCHEDULE, instance, name)
        {
        }

        internal BACnetSchedule(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        /// <summary>
        /// The weekly schedule, read from the device with its days; null when the object has none.
        /// </summary>
        public BACnetWeeklySchedule ReadWeeklySchedule()
        {
            var weeklySchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE) as BACnetWeeklySchedule;
            if (weeklySchedule != null && weeklySchedule.ReadValueFromDevice(true, true))
            {
                weeklySchedule.Populate();
            }
            return weeklySchedule;
        }

        /// <summary>
        /// Writes the days of the given weekly schedule to the device.
        /// </summary>
        public bool WriteWeeklySchedule(BACnetWeeklySchedule source, int writePriority)
        {
            var weeklySchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE) as BACnetWeeklySchedule;
            return weeklySchedule != null && weeklySchedule.Copy(source) && weeklySchedule.WriteValueToDevice(weeklySchedule.GetString(), writePriority, true);
        }

        /// <summary>
        /// The exception schedule, read from the device with its special events; null when the
        /// object has none.
        /// </summary>
        public BACnetExceptionSchedule ReadExceptionSchedule()
        {
            var exceptionSchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE) as BACnetExceptionSchedule;
            if (exceptionSchedule != null && exceptionSchedule.ReadValueFromDevice(true, true))
            {
                exceptionSchedule.Populate();
            }
            return exceptionSchedule;
        }

        /// <summary>
        /// Writes the special events of the given exception schedule to the device.
        /// </summary>
        public bool WriteExceptionSchedule(BACnetExceptionSchedule source, int writePriority)
        {
            var exceptionSchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE) as BACnetExceptionSchedule;
            return exceptionSchedule != null && exceptionSchedule.Copy(source) && exceptionSchedule.WriteValueToDevice(exceptionSchedule.GetString(), writePriority, true);
        }

        /// <summary>
        /// The properties the schedule writes, read from the device and resolved against the
        /// discovered devices; null when the object has none.
        /// </summary>
        public BACnetListOfObjectPropertyReferences ReadListOfObjectPropertyReferences(ConcurrentDictionary<int, SimpleBACnetDevice> discoveredDevices)
        {
            var references = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES) as BACnetListOfObjectPropertyReferences;
            if (references != null && references.ReadValueFromDevice(true, true))
            {
                references.Populate(discoveredDevices);
            }
            return references;
        }
    }
}
