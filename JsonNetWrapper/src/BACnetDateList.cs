/*
 * Names a list of calendar entries and carries its name, address and tag strings. Only the entry
 * array is initialized, to a zero-length array; Name, Address and Tag stay null until assigned,
 * unlike the other types here that start their strings empty.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetDateList : Identity
    {
        #region Public Members

        private string _name;
        private string _address;
        private string _tag;

        private BACnetCalendarEntry[] _calendarEntries;

        #endregion

        #region Constructors

        public BACnetDateList()
        {   
            this.CalendarEntries = new BACnetCalendarEntry[0];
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
        /// Entries are held by reference. They start as an empty array rather than null, so callers
        /// can iterate over them straight away.
        /// </summary>
        public BACnetCalendarEntry[] CalendarEntries
        {
            get
            {
                return this._calendarEntries;
            }
            set
            {
                this._calendarEntries = value;
            }
        }
        #endregion
    }
}
