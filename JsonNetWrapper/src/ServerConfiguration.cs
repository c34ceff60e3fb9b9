using System;

namespace JsonNetWrapper
{
    /// <summary>
    /// The BACnet server's configuration as its GetConfiguration answers it: int row 4 holds the
    /// write priority, string row 14 the decimal separator the server formats numbers with.
    /// </summary>
    [Serializable]
    public class ServerConfiguration
    {
        #region Public Members

        private int _bacnetWritePriority;
        private string _numberDecimalSeparator;

        #endregion

        #region Constructors

        /// <summary>
        /// Rows the answer lacks (an empty wrapper when the server did not answer) leave the write
        /// priority at 0 and the separator empty.
        /// </summary>
        public ServerConfiguration(ValueWrapper wrapper)
        {
            this.NumberDecimalSeparator = String.Empty;

            if (wrapper.IntValues != null && wrapper.IntValues.Length > 4 && wrapper.IntValues[4].Length > 0)
            {
                this.BACnetWritePriority = wrapper.IntValues[4][0];
            }
            if (wrapper.StringValues != null && wrapper.StringValues.Length > 14 && wrapper.StringValues[14].Length > 0)
            {
                this.NumberDecimalSeparator = wrapper.StringValues[14][0];
            }
        }

        #endregion

        #region Underlying Data Accessors

        public int BACnetWritePriority
        {
            get
            {
                return this._bacnetWritePriority;
            }
            set
            {
                this._bacnetWritePriority = value;
            }
        }

        public string NumberDecimalSeparator
        {
            get
            {
                return this._numberDecimalSeparator;
            }
            set
            {
                this._numberDecimalSeparator = value;
            }
        }
        #endregion
    }
}
