using System;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// Meter time series data class.
    /// </summary>
    public class MeterSection : DataSection
    {
        /// <summary>
        /// Backing field for the group's start value.
        /// </summary>
        private double mValueStart;

        /// <summary>
        /// Compound start value of the meter group.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_INTERVAL_COMPLETE_VALUE_START(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double ValueStart
        {
            get
            {
                return mValueStart;
            }
            set
            {
                mValueStart = value;
            }
        }

        /// <summary>
        /// Backing field for the group's end value.
        /// </summary>
        private double mValueEnd;
        
        /// <summary>
        /// Compound end value of the meter group.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_INTERVAL_COMPLETE_VALUE_END(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double ValueEnd
        {
            get
            {
                return mValueEnd;
            }
            set
            {
                mValueEnd = value;
            }
        }

        /// <summary>
        /// Backing field for the group's difference value, set independently of start and end.
        /// </summary>
        private double mValueDiff;
        
        /// <summary>
        /// Compound difference value of the meter group.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_INTERVAL_COMPLETE_VALUE_DIFF(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double ValueDiff
        {
            get
            {
                return mValueDiff;
            }
            set
            {
                mValueDiff = value;
            }
        }

        /// <summary>
        /// Backing field for the start of the calculation period.
        /// </summary>
        private DateTime mTimestampStart;

        /// <summary>
        /// Start time of the meter calculation period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_INTERVAL_COMPLETE_TIMESTAMP_START(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampStart
        {
            get
            {
                return mTimestampStart;
            }
            set
            {
                mTimestampStart = value;
            }
        }

        /// <summary>
        /// Backing field for the end of the calculation period.
        /// </summary>
        private DateTime mTimestampEnd;
        
        /// <summary>
        /// End time of the meter calculation period.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_INTERVAL_COMPLETE_TIMESTAMP_END(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampEnd
        {
            get
            {
                return mTimestampEnd;
            }
            set
            {
                mTimestampEnd = value;
            }
        }
    }
}
