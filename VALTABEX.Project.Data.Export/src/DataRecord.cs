using System;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// A <see cref="DataRecord"/> instance contains all required data to be exported.
    /// </summary>
    public class DataRecord : ExportAttributed
    {
        /// <summary>
        /// Each property matches its markup alone or with ":format" appended. The captured
        /// formatStr excludes the colon and cannot contain "}".
        /// </summary>
        private int _count;
        private DateTime _timestamp;
        /// <summary>
        /// Nothing here derives this from Timestamp. Both values must be set separately.
        /// </summary>
        private DateTime _timestampUtc;
        private double _alarmBorder;

        /// <summary>
        /// The property <see cref="Count"/> is exported using {DP_ROW_COUNT} or {DP_ROW_COUNT:<formatStr>} markup
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_COUNT(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public int Count { get => _count; set => _count = value; }
        /// <summary>
        /// The property <see cref="Timestamp"/> is exported using {DP_ROW_TIMESTAMP} or {DP_ROW_TIMESTAMP:<formatStr>} markup
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_TIMESTAMP(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime Timestamp { get => _timestamp; set => _timestamp = value; }
        /// <summary>
        /// The property <see cref="TimestampUtc"/> is exported using {DP_ROW_TIMESTAMP_UTC} or {DP_ROW_TIMESTAMP_UTC:<formatStr>} markup
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_TIMESTAMP_UTC(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampUtc { get => _timestampUtc; set => _timestampUtc = value; }
        /// <summary>
        /// The property <see cref="AlarmBorder"/> is exported using {DP_ROW_ALARMBORDER} or {DP_ROW_ALARMBORDER:<formatStr>} markup
        /// </summary>
        [Export(TemplateMarkup = @"\{DP_ROW_ALARMBORDER(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public double AlarmBorder { get => _alarmBorder; set => _alarmBorder = value; }
    }
}
