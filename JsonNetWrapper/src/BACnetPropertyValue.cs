/*
 * Holds one property reading: its identifier, a name, a timestamp and the value as a string. The
 * default constructor starts Name and Value empty, while the two-flag constructor lets the caller
 * choose which of them start empty and which stay null. Neither constructor sets TimeStamp, so it
 * keeps DateTime's default.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetPropertyValue : Identity
    {
        #region Public Members

        private BACnetPropertyIdentifier _bacnetPropertyIdentifier;
        private string _name;
        private DateTime _timeStamp;
        /// <summary>
        /// The value is always kept as a string, whatever the property's own type, so any
        /// conversion is left to the caller.
        /// </summary>
        private string _bacnetPropertyValue;
        #endregion

        #region Constructors
        public BACnetPropertyValue()
        {
            this.Name = String.Empty;
            this.Value = String.Empty;
        }

        /// <summary>
        /// Name and Value start empty only where asked for; otherwise they stay null until set.
        /// </summary>
        public BACnetPropertyValue(bool initializeName, bool initializeValue)
        {
            if (initializeName)
                this.Name = String.Empty;
            if (initializeValue)
                this.Value = String.Empty;
        }
        #endregion

        #region Underlying Data Accessors

        /// <summary>
        /// This is the key that BACnetObject.MapToRequiredPropertyValues matches on.
        /// </summary>
        public BACnetPropertyIdentifier PropertyIdentifier
        {
            get
            {
                return this._bacnetPropertyIdentifier;
            }
            set
            {
                this._bacnetPropertyIdentifier = value;
            }
        }

        public string Name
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

        public DateTime TimeStamp
        {
            get
            {
                return this._timeStamp;
            }
            set
            {
                this._timeStamp = value;
            }
        }

        public string Value
        {
            get
            {
                return this._bacnetPropertyValue;
            }
            set
            {
                this._bacnetPropertyValue = value;
            }
        }
        #endregion
    }
}
