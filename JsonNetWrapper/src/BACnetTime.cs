/*
 * Stores a time of day as four integer fields, each started at a value outside its normal clock
 * range to mark it as unspecified. Nothing limits the values assigned later.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetTime : Identity
    {
        #region Public Members

        private int _hour;
        private int _minute;
        private int _second;
        private int _miliSecond;

        #endregion

        #region Constructors

        public BACnetTime()
        {
            this.Hour = 255;  // Any ("Don't Care")
            this.Minute = 255;
            this.Second = 255;
            // Milliseconds starts at 2550 while hour, minute and second use 255, so a check for
            // the unspecified state must compare each field with its own starting value.
            this.MilliSecond = 2550;
        }

        #endregion

        #region Underlying Data Accessors

        public int Hour
        {
            get
            {
                return _hour;
            }
            set
            {
                _hour = value;
            }
        }

        public int Minute
        {
            get
            {
                return _minute;
            }
            set
            {
                _minute = value;
            }
        }

        public int Second
        {
            get
            {
                return _second;
            }
            set
            {
                _second = value;
            }
        }

        public int MilliSecond
        {
            get
            {
                return _miliSecond;
            }
            set
            {
                _miliSecond = value;
            }
        }
        #endregion
    }
}
