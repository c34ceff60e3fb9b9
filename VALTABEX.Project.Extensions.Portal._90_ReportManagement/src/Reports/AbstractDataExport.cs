namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.Reports
{
    /// <summary>
    /// Holds the placeholder tokens shared by all exports. AbstractHistoryExport adds the row value
    /// and statistic tokens on top. Each token is its constant's name wrapped in braces, so new
    /// tokens should follow the same pattern to stay consistent.
    /// </summary>
    class AbstractDataExport
    {
        /// <summary>
        /// Name und Email des Erstellers des
        /// </summary>
        protected const string CREATOR = "{CREATOR}";

        /// <summary>
        /// Der niedrigere Timestamp
        /// </summary>
        protected const string TIMESTAMP_PERIOD_BEGIN = "{TIMESTAMP_PERIOD_BEGIN}";

        /// <summary>
        /// Der Höhere Timestamp
        /// </summary>
        protected const string TIMESTAMP_PERIOD_END = "{TIMESTAMP_PERIOD_END}";

        /// <summary>
        /// OPC Tag des Datenpunktes
        /// </summary>
        protected const string DP_OPC_TAG = "{DP_OPC_TAG}";

        /// <summary>
        /// Die Beschreibung des Datenpunktes
        /// </summary>
        protected const string DP_DESCRIPTION = "{DP_DESCRIPTION}";

        /// <summary>
        /// Die Einheit des Datenpunktes
        /// </summary>
        protected const string DP_UNIT = "{DP_UNIT}";

        /// <summary>
        /// Der Kommentar des Datenpunktes
        /// </summary>
        protected const string DP_COMMENT = "{DP_COMMENT}";

        /// <summary>
        /// Der Zeitstempel der Zeile
        /// </summary>
        protected const string DP_ROW_TIMESTAMP = "{DP_ROW_TIMESTAMP}";

        /// <summary>
        /// Der Zeitstempel der Zeile in UTC format
        /// </summary>
        protected const string DP_ROW_TIMESTAMP_UTC = "{DP_ROW_TIMESTAMP_UTC}";

        /// <summary>
        /// Die ALARMBORDER
        /// </summary>
        protected const string DP_ROW_ALARMBORDER = "{DP_ROW_ALARMBORDER}";
    }
}
