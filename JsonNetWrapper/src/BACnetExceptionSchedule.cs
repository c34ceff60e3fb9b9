/*
 * Holds an exception schedule's name, address and tag together with its list of special events,
 * each of which pairs a time-value list with a period and a priority. The constructor only sets
 * SpecialEvents, to a zero-length array; the three strings stay null until they are set.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetExceptionSchedule : Identity
    {
        #region Public Members

        private string _name;
        private string _address;
        private string _tag;

        private BACnetSpecialEvent[] _specialEvents;

        #endregion

        #region Constructors
        public BACnetExceptionSchedule()
        {
            this.SpecialEvents = new BACnetSpecialEvent[0];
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
        /// The stored array is returned directly, so changes made through it show up in this
        /// object. Assigning null here replaces the empty default.
        /// </summary>
        public BACnetSpecialEvent[] SpecialEvents
        {
            get
            {
                return this._specialEvents;
            }
            set
            {
                this._specialEvents = value;
            }
        }
        #endregion
    }
}
