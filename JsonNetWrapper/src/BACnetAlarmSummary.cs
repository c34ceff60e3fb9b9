/*
 * Groups the alarm elements read from one device under that device's tag. The constructor starts
 * with an empty tag and a zero-length array, so callers can enumerate AlarmElements without a null
 * check unless someone assigns null.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetAlarmSummary : Identity
    {
        #region Public Members

        private string _deviceTag;
        private BACnetALarmElement[] _alarmElements;

        #endregion

        #region Constructors

        public BACnetAlarmSummary()
        {
            this.DeviceTag = String.Empty;
            this.AlarmElements = new BACnetALarmElement[0];            
        }
        #endregion

        #region Underlying Data Accessors

        public string DeviceTag
        {
            get
            {
                return this._deviceTag;
            }
            set
            {
                this._deviceTag = value;
            }
        }


        /// <summary>
        /// The array reference is returned and stored as it is, so every holder of it shares the
        /// same array.
        /// </summary>
        public BACnetALarmElement[] AlarmElements
        {
            get
            {
                return this._alarmElements;
            }
            set
            {
                this._alarmElements = value;
            }
        }

        #endregion
    }
}
