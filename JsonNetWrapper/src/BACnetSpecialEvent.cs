/*
 * Describes one special event of an exception schedule: a list of time-value pairs, a priority, a
 * period type, and either a reference to a calendar object by type, instance and tag or an inline
 * calendar entry. The constructor creates an empty time-value array, a default calendar entry and
 * an empty tag, so every reference field is non-null on a new instance. PeriodType is the field
 * that says which of the two period forms applies, but this class does not enforce that choice.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetSpecialEvent : Identity
    {
        #region Public Members

        private BACnetTimeValue[] _timeValues;
        /// <summary>
        /// Event priority is a plain int with no range checks. It starts at 0 because the
        /// constructor does not set it.
        /// </summary>
        private int _eventPriority;
        private BACnetSpecialEventPeriodType _periodType;
        private BACnetObjectType _calendarReferenceObjectType;
        private int _calendarReferenceObjectInstance;
        private BACnetCalendarEntry _calendarEntry;
        private string _calendarReferenceObjectTag;

        #endregion

        #region Constructors
        public BACnetSpecialEvent()
        {
            this.TimeValues = new BACnetTimeValue[0];
            // A default calendar entry holds all-unspecified dates, and it stays present even when
            // the period is given by calendar reference instead.
            this.CalendarEntry = new BACnetCalendarEntry();
            this.CalendarReferenceObjectTag = String.Empty;
        }
        #endregion

        #region Underlying Data Accessors

        public BACnetTimeValue[] TimeValues
        {
            get
            {
                return this._timeValues;
            }
            set
            {
                this._timeValues = value;
            }
        }

        public int EventPriority
        {
            get
            {
                return this._eventPriority;
            }
            set
            {
                this._eventPriority = value;
            }
        }

        public BACnetSpecialEventPeriodType PeriodType
        {
            get
            {
                return this._periodType;
            }
            set
            {
                this._periodType = value;
            }
        }

        public BACnetObjectType CalendarReferenceObjectType
        {
            get
            {
                return this._calendarReferenceObjectType;
            }
            set
            {
                this._calendarReferenceObjectType = value;
            }
        }

        public int CalendarReferenceObjectInstance
        {
            get
            {
                return this._calendarReferenceObjectInstance;
            }
            set
            {
                this._calendarReferenceObjectInstance = value;
            }
        }

        public BACnetCalendarEntry CalendarEntry
        {
            get
            {
                return this._calendarEntry;
            }
            set
            {
                this._calendarEntry = value;
            }
        }

        public string CalendarReferenceObjectTag
        {
            get
            {
                return this._calendarReferenceObjectTag;
            }
            set
            {
                this._calendarReferenceObjectTag = value;
            }
        }
        #endregion
    }
}
