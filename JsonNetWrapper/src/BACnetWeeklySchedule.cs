/*
 * Holds a weekly schedule as a tree of serializable objects: a schedule has one daily schedule per
 * day, and each daily schedule an array of time values. Both classes start with empty arrays and
 * offer plain get/set properties with no checks, so any content a caller or deserializer sets is
 * kept as is.
 */
using System;

namespace JsonNetWrapper
{
    /// <summary>
    /// A named weekly schedule: the time values of each day, Monday first.
    /// </summary>
    [Serializable]
    public class BACnetWeeklySchedule : Identity
    {
        #region Public Members

        private string _name;
        private string _address;
        private string _tag;

        private BACnetDailySchedule[] _dailySchedules;

        #endregion

        #region Constructors
        /// <summary>
        /// Only DailySchedules is initialized, to a zero-length array. Name, Address and Tag stay
        /// null until set.
        /// </summary>
        public BACnetWeeklySchedule()
        {
            this.DailySchedules = new BACnetDailySchedule[0];
        }

        #endregion

        #region Underlying Data Accessors

        public String Name
        {
            get
            {
                return this._name;
            }
            set
            {
                this._name = value;
            }
        }

        public string Address
        {
            get
            {
                return this._address;
            }
            set
            {
                this._address = value;
            }
        }

        public string Tag
        {
            get
            {
                return this._tag;
            }
            set
            {
                this._tag = value;
            }
        }

        /// <summary>
        /// The array is returned and stored by reference, so editing an element changes this
        /// schedule; its length is not checked, so it need not be seven.
        /// </summary>
        public BACnetDailySchedule[] DailySchedules
        {
            get
            {
                return this._dailySchedules;
            }
            set
            {
                this._dailySchedules = value;
            }
        }
        #endregion
    }

    /// <summary>
    /// The time values of one day of a weekly schedule.
    /// </summary>
    [Serializable]
    public class BACnetDailySchedule : Identity
    {
        #region Public Members

        private BACnetTimeValue[] _timeValues;

        #endregion

        #region Constructors

        public BACnetDailySchedule()
        {
            // Starts empty, so a day with no entries can be enumerated without a null check.
            this.TimeValues = new BACnetTimeValue[0];
        }

        #endregion

        #region Underlying Data Accessors

        /// <summary>
        /// Replacing the array discards the old entries; the setter accepts null.
        /// </summary>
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
        #endregion
    }
}
