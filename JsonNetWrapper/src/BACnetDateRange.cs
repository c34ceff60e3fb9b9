/*
 * Pairs a start date and an end date, each created with BACnetDate's unspecified defaults. A new
 * range therefore has both ends set to year 2155, with month, day and weekday at 255. Nothing
 * checks that the start falls before the end.
 */
using System;

namespace JsonNetWrapper
{
    [Serializable]
    public class BACnetDateRange : Identity
    {
        #region Public Members

        private BACnetDate _startDate;
        private BACnetDate _endDate;

        #endregion

        #region Constructors

        public BACnetDateRange()
        {
            this.StartDate = new BACnetDate();
            this.EndDate = new BACnetDate();
        }

        #endregion

        #region Underlying Data Accessors

        public BACnetDate StartDate
        {
            get
            {
                return this._startDate;
            }
            set
            {
                this._startDate = value;
            }
        }

        public BACnetDate EndDate
        {
            get
            {
                return this._endDate;
            }
            set
            {
                this._endDate = value;
            }
        }
        #endregion
    }
}
