using System;

namespace JsonNetWrapper
{
    /// <summary>
    /// One entry of a daily schedule or special event: from this time of day on, the value holds.
    /// DataType is the BACnet application tag number of the value (4: real).
    /// </summary>
    [Serializable]
    public class BACnetTimeValue : Identity
    {
        #region Public Members

        private int _dataType;
        private int _hour;
        private int _minute;
        private int _second;
        private object _value;

        #endregion

        #region Underlying Data Accessors

        public int DataType
        {
            get
            {
                return this._dataType;
            }
            set
            {
                this._dataType = value;
            }
        }

        public int Hour
        {
            get
            {
                return this._hour;
            }
            set
            {
                this._hour = value;
            }
        }

        public int Minute
        {
            get
            {
                return this._minute;
            }
            set
            {
                this._minute = value;
            }
        }

        public int Second
        {
            get
            {
                return this._second;
            }
            set
            {
                this._second = value;
            }
        }

        public object Value
        {
            get
            {
                return this._value;
            }
            set
            {
                this._value = value;
            }
        }
        #endregion
    }
}
