using System;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// Meter single data class.
    /// </summary>
    public class MeterRecord : DataRecord
    {
        /// <summary>
        /// Starts the reference value as NaN so it is distinguishable from a computed zero when not
        /// set.
        /// </summary>
        public MeterRecord()
        {
            // Ensure reference value gets not exported when not calculated lately due to unplausible measuring values, simply set to double.NaN whenever possible.
            IntervalRefValue = double.NaN;
        }

        /// <summary>
        /// Backing field for the reading at the beginning of the interval.
        /// </summary>
        private double mIntervalValueStart;
        
        /// <summary>
        /// Start values of a time period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_INTERVAL_VALUE_START(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double IntervalValueStart
        {
            get
            {
                return mIntervalValueStart;
            }
            set
            {
                mIntervalValueStart = value;
            }
        }

        /// <summary>
        /// Backing field for the reading at the end of the interval.
        /// </summary>
        private double mIntervalValueEnd;

        /// <summary>
        /// Current (end) values of a time period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_INTERVAL_VALUE_END(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double IntervalValueEnd
        {
            get
            {
                return mIntervalValueEnd;
            }
            set
            {
                mIntervalValueEnd = value;
            }
        }

        /// <summary>
        /// Backing field for the consumption over the interval, kept as its own value and not
        /// computed from start and end here.
        /// </summary>
        private double mIntervalValueDiff;

        /// <summary>
        /// Current consumption values of a time period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_INTERVAL_VALUE_DIFF(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double IntervalValueDiff
        {
            get
            {
                return mIntervalValueDiff;
            }
            set
            {
                mIntervalValueDiff = value;
            }
        }

        /// <summary>
        /// Stays NaN unless set, which marks a reference value that was not calculated.
        /// </summary>
        private double mIntervalRefValue;

        /// <summary>
        /// Reference consumption values for comparing values in a time period and storing a reference values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_INTERVAL_REF_VALUE(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double IntervalRefValue
        {
            get
            {
                return mIntervalRefValue;
            }
            set
            {
                mIntervalRefValue = value;
            }
        }

        /// <summary>
        /// Backing field for the interval start time.
        /// </summary>
        private DateTime mBeginIntervalTimestamp;

        /// <summary>
        /// Start of the time period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_TIMPSTAMP_INTERVAL_BEGIN(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampIntervalBegin
        {
            get
            {
                return mBeginIntervalTimestamp;
            }
            set
            {
                mBeginIntervalTimestamp = value;
            }
        }

        /// <summary>
        /// Backing field for the interval end time.
        /// </summary>
        private DateTime mEndIntervalTimestamp;

        /// <summary>
        /// End of the time period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_TIMPSTAMP_INTERVAL_END(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampIntervalEnd
        {
            get
            {
                return mEndIntervalTimestamp;
            }
            set
            {
                mEndIntervalTimestamp = value;
            }
        }
    }
}
