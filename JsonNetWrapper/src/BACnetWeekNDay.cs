/*
 * Describes a month, week-of-month and day-of-week pattern for a calendar entry. Each of the three
 * fields starts at 255 to mean any. Values are not checked, so out-of-range numbers are stored as
 * given.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetWeekNDay : Identity
    {

        #region Public Members

        private int _month;
        private int _weekOfMonth;
        private int _dayOfWeek;

        #endregion

        #region Constructors

        public BACnetWeekNDay()
        {
            // These three 255 defaults are what BACnetCalendarEntry's constructor leaves in its
            // WeekNDay member.
            this.Month = 255; // Any ("Don't Care")
            this.WeekOfMonth = 255;
            this.DayOfWeek = 255;
        }

        #endregion

        #region Underlying Data Accessors

        public int Month
        {
            get
            {
                return this._month;
            }
            set
            {
                this._month = value;
            }
        }

        public int WeekOfMonth
        {
            get
            {
                return this._weekOfMonth;
            }
            set
            {
                this._weekOfMonth = value;
            }
        }

        public int DayOfWeek
        {
            get
            {
                return _dayOfWeek;
            }
            set
            {
                this._dayOfWeek = value;
            }
        }
        #endregion
    }
}
