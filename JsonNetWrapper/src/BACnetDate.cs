/*
 * Holds a date as separate integer fields, where the value 255 in month, day or day of week marks
 * that field as unspecified. No range checks are made, so any int can be stored.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetDate : Identity
    {
        #region Public Members

        private int _year;
        private int _month;
        private int _day;
        private int _dayOfWeek;

        #endregion

        #region Constructors

        public BACnetDate()
        {
            // Year starts at 2155 while the other three fields start at 255, so a caller testing
            // for an unspecified date has to compare each field with its own default.
            this.Year = 2155;
            this.Month = 255; // Any ("Don't Care")
            this.Day = 255; //Don't Care
            this.DayOfWeek = 255;  //Don't Care            
        }      

        #endregion

        #region Underlying Data Accessors

        public int Year
        {
            get
            {
                return _year;
            }
            set
            {
                _year = value;
            }
        }

        public int Month
        {
            get
            {
                return _month;
            }
            set
            {
                _month = value;
            }
        }

        public int Day
        {
            get
            {
                return _day;
            }
            set
            {
                _day = value;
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
                _dayOfWeek = value;
            }
        }
        #endregion
    }
}
