/*
 * A serializable bag of values that crosses a call to the BACnet server in both directions. Every
 * member is a plain get/set property without checks or defaults, so each array and string starts
 * null until set, and arrays are stored by reference.
 */
using System;

namespace JsonNetWrapper
{
    /// <summary>
    /// Values passed with a call to the BACnet server or returned from it: rows of strings, ints,
    /// doubles and bools, plus any other value (schedules, objects) in AnyValue.
    /// </summary>
    [Serializable]
    public class ValueWrapper
    {
        #region Public Members

        /// <summary>
        /// Jagged: each row has its own length, so readers check both, e.g. ServerConfiguration
        /// reads IntValues[4][0] only with at least five rows and a non-empty fifth.
        /// </summary>
        private string[][] _stringValues;
        private int[][] _intValues;
        private double[][] _doubleValues;
        private bool[][] _boolValues;
        /// <summary>
        /// Typed only as object; the receiver casts it to what it expects, such as a
        /// BACnetWeeklySchedule.
        /// </summary>
        private object _anyValue;
        private string _clientLocation;
        private string _callerId;

        #endregion

        #region Underlying Data Accessors

        public string[][] StringValues
        {
            get
            {
                return this._stringValues;
            }
            set
            {
                this._stringValues = value;
            }
        }

        public int[][] IntValues
        {
            get
            {
                return this._intValues;
            }
            set
            {
                this._intValues = value;
            }
        }

        public double[][] DoubleValues
        {
            get
            {
                return this._doubleValues;
            }
            set
            {
                this._doubleValues = value;
            }
        }

        public bool[][] BoolValues
        {
            get
            {
                return this._boolValues;
            }
            set
            {
                this._boolValues = value;
            }
        }

        public object AnyValue
        {
            get
            {
                return this._anyValue;
            }
            set
            {
                this._anyValue = value;
            }
        }

        public string ClientLocation
        {
            get
            {
                return this._clientLocation;
            }
            set
            {
                this._clientLocation = value;
            }
        }

        public string CallerId
        {
            get
            {
                return this._callerId;
            }
            set
            {
                this._callerId = value;
            }
        }
        #endregion
    }
}
