/*
 * Translates the exception schedule of a schedule object between the text form of the scadaengine
 * BACnet library and serializable BACnetSpecialEvent objects. Populate parses the property's Value
 * with the CBACnetAny helper, keeps the resulting sequence and wraps each of its items, looking up
 * the tags of referenced calendars through the hosting device's connector. Copy instead builds a
 * fresh sequence from another instance's events, and GetString renders whichever sequence is
 * current back to text for writing. Each BACnetSpecialEvent constructor either reads a library
 * item or writes a template into a newly added one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using com.scadaengine.bacnet;
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// The exception schedule of a schedule object: its special events. Only the events are
    /// serialized; the backing sequence and parser helper are rebuilt by Populate or Copy.
    /// </summary>
    [Serializable]
    public class BACnetExceptionSchedule : SimpleBACnetProperty
    {
        /// <summary>
        /// Library objects are not serialized; after deserialization this is null, so GetString
        /// returns empty until Populate or Copy runs again.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private CSequenceOfBACnetSpecialEvent _BackingExceptionSchedule;
        /// <summary>
        /// GetString reads this helper's parser, so the sequence must always come from this same
        /// helper. The initializer also runs in the deserialization constructor, so the helper is
        /// never null.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private CBACnetAny _BackingHelper = new CBACnetAny();

        private BACnetSpecialEvent[] _SpecialEvents;

        public BACnetExceptionSchedule() : base(SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE)
        {
            // The dummy host and empty array make this instance usable as a source for Copy
            // without any device.
            SpecialEvents = new BACnetSpecialEvent[0];
        }

        /// <summary>
        /// SpecialEvents stays null until Populate or Copy fills it.
        /// </summary>
        public BACnetExceptionSchedule(SimpleBACnetObject hostingObject) : base(hostingObject, BACnetPropertyIdentifier.PROP_EXCEPTION_SCHEDULE)
        {
        }

        internal BACnetExceptionSchedule(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                // A missing or unreadable entry is logged as a warning rather than thrown, which
                // leaves SpecialEvents null.
                SpecialEvents = (BACnetSpecialEvent[])info.GetValue("SpecialEvents", typeof(BACnetSpecialEvent[]));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The key must match the one read by the deserialization constructor.
            info.AddValue("SpecialEvents", SpecialEvents);
        }

        public BACnetSpecialEvent[] SpecialEvents
        {
            get { return _SpecialEvents; }
            // Assigning the array does not change the backing sequence; GetString keeps returning
            // what the last Populate or Copy built.
            set { _SpecialEvents = value; }
        }

        /// <summary>
        /// Reads the special events from the value last read from the device; a referenced
        /// calendar gets the tag of its object when the connector knows it. False, with no events,
        /// when the value does not parse.
        /// </summary>
        public bool Populate()
        {
            bool success = false;
            List<BACnetSpecialEvent> specialEvents = new List<BACnetSpecialEvent>();
            try
            {
                // A null Value throws here and ends up in the catch, so the method returns false.
                if (_BackingHelper.GetASN1Parser().SetString(Value.ToString(), BACnetApplicationTagNumber.bacnetDT_ArrayOfSpecialEvent) == CBACnetErrorCode.BACNET_STATUS_OK)
                {
                    _BackingExceptionSchedule = _BackingHelper.GetSequenceOfSpecialEvent();
                    for (int i = 0; i < _BackingExceptionSchedule.GetSize(); i++)
                    {
                        BACnetSpecialEvent specialEvent = new BACnetSpecialEvent(_BackingExceptionSchedule.GetItem(i));
                        // Only calendar references need a lookup; calendar entries carry their
                        // dates themselves.
                        if (specialEvent.PeriodType == BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE)
                        {
                            // Addresses are built like those of the objects, e.g. "B-CON|BACnet|1200|Calendar1".
                            string calendarAddress = string.Format("{0}|{1}{2}", HostingObject.HostingDevice.Address, specialEvent.CalendarReferenceObjectType.ToString().Replace("BACnetObjectType", string.Empty), specialEvent.CalendarReferenceObjectInstance);
                            SimpleBACnetObject calendar = HostingObject.HostingDevice.HostingConnector.TagMappedObjects.GetByAddress(calendarAddress);
                            // A calendar the connector does not map gets an empty tag rather than
                            // failing the read.
                            specialEvent.CalendarReferenceObjectTag = calendar != null ? calendar.Tag : string.Empty;
                        }
                        specialEvents.Add(specialEvent);
                    }
                    success = true;
                }
            }
            catch (Exception ex)
            {
                string methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            // SpecialEvents is assigned in every case, replacing earlier events. It is empty if
            // the text did not parse, or holds the events read so far if an item threw.
            SpecialEvents = specialEvents.ToArray();
            return success;
        }

        /// <summary>
        /// Takes the special events of the source into a new backing sequence, which GetString
        /// then writes.
        /// </summary>
        public bool Copy(BACnetExceptionSchedule source)
        {
            bool success = false;
            try
            {
                // A new helper discards the parser state of an earlier Populate, so GetString
                // writes only the copied events.
                _BackingHelper = new CBACnetAny();
                _BackingExceptionSchedule = _BackingHelper.GetSequenceOfSpecialEvent();
                // Each template event gets a freshly added library item, in the source's order. A
                // null source array throws and is logged; SpecialEvents is left as it was, but the
                // backing sequence has already been replaced.
                SpecialEvents = source.SpecialEvents.Select(se => new BACnetSpecialEvent(_BackingExceptionSchedule.Add(), se)).ToArray();
                success = true;
            }
            catch (Exception ex)
            {
                string methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            return success;
        }

        /// <summary>
        /// The backing sequence in the parser's text form; empty before Populate or Copy.
        /// </summary>
        public string GetString()
        {
            // The helper always exists, so the sequence is what shows whether anything was parsed
            // or built.
            return _BackingExceptionSchedule != null ? _BackingHelper.GetASN1Parser().GetString() : string.Empty;
        }
    }

    /// <summary>
    /// One special event of an exception schedule: its time values and priority for a period that
    /// is either a calendar entry or a reference to a calendar object (PeriodType says which).
    /// </summary>
    [Serializable]
    public class BACnetSpecialEvent : Identity
    {
        public BACnetSpecialEvent()
        {
            TimeValues = new BACnetTimeValue[0];
            CalendarEntry = new BACnetCalendarEntry();
            CalendarReferenceObjectTag = string.Empty;
        }

        /// <summary>
        /// Only the branch chosen by the item is read, so for a calendar reference CalendarEntry
        /// stays null. The tag is left empty for Populate to fill.
        /// </summary>
        public BACnetSpecialEvent(CBACnetSpecialEvent specialEvent)
        {
            PeriodType = specialEvent.GetChoice();
            if (PeriodType == BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE)
            {
                CalendarReferenceObjectType = specialEvent.GetCalendarReference().GetObjectType();
                CalendarReferenceObjectInstance = specialEvent.GetCalendarReference().GetInstance();
            }
            else
            {
                CalendarEntry = new BACnetCalendarEntry(specialEvent.GetCalendarEntry());
            }
            CalendarReferenceObjectTag = string.Empty;
            EventPriority = specialEvent.GetEventPriority();
            CSequenceOfBACnetTimeValue timeValues = specialEvent.GetListOfTimeValues();
            TimeValues = Enumerable.Range(0, timeValues.GetSize()).Select(i => new BACnetTimeValue(timeValues.GetItem(i))).ToArray();
        }

        /// <summary>
        /// Writes the period, priority and time values of the template into the backing event.
        /// </summary>
        public BACnetSpecialEvent(CBACnetSpecialEvent specialEvent, BACnetSpecialEvent specialEventTemplate)
        {
            PeriodType = specialEventTemplate.PeriodType;
            // The choice is set on the library item before its variant is written, so the item
            // holds the matching branch.
            specialEvent.SetChoice(PeriodType);
            if (PeriodType == BACnetSpecialEventPeriodType.SE_CALENDAR_REFERENCE)
            {
                CalendarReferenceObjectType = specialEventTemplate.CalendarReferenceObjectType;
                CalendarReferenceObjectInstance = specialEventTemplate.CalendarReferenceObjectInstance;
                specialEvent.GetCalendarReference().SetObjectType(CalendarReferenceObjectType);
                specialEvent.GetCalendarReference().SetInstance(CalendarReferenceObjectInstance);
            }
            else
            {
                CalendarEntry = new BACnetCalendarEntry(specialEvent.GetCalendarEntry(), specialEventTemplate.CalendarEntry);
            }
            // The tag is taken from the template as it is, not looked up again.
            CalendarReferenceObjectTag = specialEventTemplate.CalendarReferenceObjectTag;
            EventPriority = specialEventTemplate.EventPriority;
            specialEvent.SetEventPriority(EventPriority);
            CSequenceOfBACnetTimeValue timeValues = specialEvent.GetListOfTimeValues();
            // Each template time value is appended to the item's list of time values, in order.
            TimeValues = specialEventTemplate.TimeValues.Select(tv => new BACnetTimeValue(timeValues.Add(), tv.DataType, tv.Value, tv.Hour, tv.Minute, tv.Second)).ToArray();
        }

        public BACnetTimeValue[] TimeValues { get; set; }
        public int EventPriority { get; set; }
        public BACnetSpecialEventPeriodType PeriodType { get; set; }
        public BACnetObjectType CalendarReferenceObjectType { get; set; }
        /// <summary>
        /// The reference type and instance are meaningful only when PeriodType is
        /// SE_CALENDAR_REFERENCE.
        /// </summary>
        public int CalendarReferenceObjectInstance { get; set; }
        public BACnetCalendarEntry CalendarEntry { get; set; }
        public string CalendarReferenceObjectTag { get; set; }
    }
}
