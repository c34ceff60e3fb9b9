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
        /// The weekly schedule, read from the device; null when the object has none.
        /// </summary>
        public BACnetWeeklySchedule ReadWeeklySchedule()
        {
            var weeklySchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE) as BACnetWeeklySchedule;
            weeklySchedule?.ReadValueFromDevice();
            return weeklySchedule;
        }

        /// <summary>
        /// Writes the value of the given weekly schedule to the device.
        /// </summary>
        public bool WriteWeeklySchedule(BACnetWeeklySchedule source, int writePriority)
        {
            var weeklySchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE) as BACnetWeeklySchedule;
            return weeklySchedule != null && source.Value != null && weeklySchedule.WriteValueToDevice(source.Value.ToString(), writePriority, true);
        }

        /// <summary>
        /// The exception schedule, read from the device; null when the object has none.
        /// </summary>
        public BACnetExceptionSchedule ReadExceptionSchedule()
        {
            var exceptionSchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE) as BACnetExceptionSchedule;
            exceptionSchedule?.ReadValueFromDevice();
            return exceptionSchedule;
        }

        /// <summary>
        /// Writes the value of the given exception schedule to the device.
        /// </summary>
        public bool WriteExceptionSchedule(BACnetExceptionSchedule source, int writePriority)
        {
            var exceptionSchedule = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE) as BACnetExceptionSchedule;
            return exceptionSchedule != null && source.Value != null && exceptionSchedule.WriteValueToDevice(source.Value.ToString(), writePriority, true);
        }

        /// <summary>
        /// The properties the schedule writes, read from the device and resolved against the
        /// discovered devices; null when the object has none.
        /// </summary>
        public BACnetListOfObjectPropertyReferences ReadListOfObjectPropertyReferences(ConcurrentDictionary<int, SimpleBACnetDevice> discoveredDevices)
        {
            var references = Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_LIST_OF_OBJECT_PROPERTY_REFERENCES) as BACnetListOfObjectPropertyReferences;
            if (references != null && references.ReadValueFromDevice())
            {
                references.Populate(discoveredDevices);
            }
            return references;
        }
    }

    /// <summary>
    /// The weekly schedule property of a schedule object.
    /// </summary>
    [Serializable]
    public class BACnetWeeklySchedule : SimpleBACnetProperty
    {
        public BACnetWeeklySchedule() : base(SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE)
        {
        }

        public BACnetWeeklySchedule(SimpleBACnetObject hostingObject) : base(hostingObject, BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE)
        {
        }

        internal BACnetWeeklySchedule(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// The exception schedule property of a schedule object.
    /// </summary>
    [Serializable]
    public class BACnetExceptionSchedule : SimpleBACnetProperty
    {
        public BACnetExceptionSchedule() : base(SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE)
        {
        }

        public BACnetExceptionSchedule(SimpleBACnetObject hostingObject) : base(hostingObject, BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE)
        {
        }

        internal BACnetExceptionSchedule(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
