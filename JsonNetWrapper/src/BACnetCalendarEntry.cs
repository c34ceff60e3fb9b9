/*
 * Describes one calendar entry that can take a single date, a date range or a week-and-day
 * pattern, and CalendarEntryType states which one is meant. The constructor creates all three
 * sub-objects with their own "any" defaults, so each is non-null whichever type is chosen, and the
 * unused ones simply keep those defaults.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetCalendarEntry : Identity
    {
        #region Public Members

        private BACnetCalendarEntryType _calendarEntryType;
        private BACnetDate _date;
        private BACnetDateRange _dateRange;
        private BACnetWeekNDay _weekNDay;

        #endregion

        #region Constructors

        public BACnetCalendarEntry()
        {
            this.Date = new BACnetDate();
            this.DateRange = new BACnetDateRange();
            this.WeekNDay = new BACnetWeekNDay();
        }

        #endregion

        #region Underlying Data Accessors
        /// <summary>
        /// The constructor does not assign this, so it keeps the enum's default value.
        /// </summary>
        public BACnetCalendarEntryType CalendarEntryType
        {
            get
            {
                return this._calendarEntryType;
            }
            set
            {
                this._calendarEntryType = value;
            }
        }

        public BACnetDate Date
        {
            get
            {
                return this._date;
            }
            set
            {
                this._date = value;
            }
        }


        public BACnetDateRange DateRange
        {
            get
            {
                return this._dateRange;
            }
            set
            {
                this._dateRange = value;
            }
        }


        public BACnetWeekNDay WeekNDay
        {
            get
            {
                return this._weekNDay;
            }
            set
            {
                this._weekNDay = value;
            }
        }
        #endregion
    }
}
