namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// History time series data class.
    /// </summary>
    public class HistorySection : DataSection
    {
        /// <summary>
        /// An array because a sample set can have several equally frequent values.
        /// </summary>
        private double[] mMode;

        /// <summary>
        /// Mode property of the sampling values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_HIST_MODE(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double[] Mode
        {
            get
            {
                return mMode;
            }
            set
            {
                mMode = value;
            }
        }

        /// <summary>
        /// Backing field for the median of the samples.
        /// </summary>
        private double mMedian;

        /// <summary>
        /// Median of the sampling values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_HIST_MEDIAN(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double Median
        {
            get
            {
                return mMedian;
            }
            set
            {
                mMedian = value;
            }
        }

        /// <summary>
        /// Backing field for the smallest sample.
        /// </summary>
        private double mMinimum;
        
        /// <summary>
        /// Minimum of the sampling values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_HIST_MIN(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double Minimum
        {
            get
            {
                return mMinimum;
            }
            set
            {
                mMinimum = value;
            }
        }

        /// <summary>
        /// Backing field for the arithmetic mean.
        /// </summary>
        private double mAverage;

        /// <summary>
        /// Mean of the sampling values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_HIST_AVG(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double Average
        {
            get
            {
                return mAverage;
            }
            set
            {
                mAverage = value;
            }
        }

        /// <summary>
        /// Backing field for the largest sample.
        /// </summary>
        private double mMaximum;

        /// <summary>
        /// Maximum of the sampling values.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_HIST_MAX(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double Maximum
        {
            get
            {
                return mMaximum;
            }
            set
            {
                mMaximum = value;
            }
        }
    }
}
