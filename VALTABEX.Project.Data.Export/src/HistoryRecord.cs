using System;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// History single data class.
    /// </summary>
    public class HistoryRecord : DataRecord
    {
        /// <summary>
        /// Backing field for the single reading.
        /// </summary>
        private double mValue;
        /// <summary>
        /// Single reading value.
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_VALUE(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double Value
        {
            get
            {
                return mValue;
            }
            set
            {
                mValue = value;
            }
        }
    }
}
