namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.Reports
{
    /// <summary>
    /// Enthält alle Variablen für Meterdaten
    /// </summary>
    class AbstractMeterDataExport : AbstractDataExport
    {
        /// <summary>
        /// Der Startwert des angewählten Intervalls
        /// </summary>
        protected const string DP_ROW_INTERVAL_VALUE_START = "{DP_ROW_INTERVAL_VALUE_START}";

        /// <summary>
        /// Der End- bzw. Differenzwert des angewählten Intervalls
        /// </summary>
        protected const string DP_ROW_INTERVAL_VALUE_END = "{DP_ROW_INTERVAL_VALUE_END}";

        /// <summary>
        /// Die Differenz der Werrt des angewählten Intervalls
        /// </summary>
        protected const string DP_ROW_INTERVAL_VALUE_DIFF = "{DP_ROW_INTERVAL_VALUE_DIFF}";

        /// <summary>
        /// Der Refernzwert des angewählten Intervalls
        /// </summary>
        protected const string DP_ROW_INTERVAL_REF_VALUE = "{DP_ROW_INTERVAL_REF_VALUE}";

        /// <summary>
        /// Der Zeitstempel des Beginns des Intervalls
        /// </summary>
        protected const string DP_ROW_TIMPSTAMP_INTERVAL_BEGIN = "{DP_ROW_TIMPSTAMP_INTERVAL_BEGIN}";

        /// <summary>
        /// Der Zeitstempel des Ende des Intervalls
        /// </summary>
        protected const string DP_ROW_TIMESTAMP_INTERVAL_END = "{DP_ROW_TIMESTAMP_INTERVAL_END}";

        /// <summary>
        /// Der Wert des komplett gewählten Intervalls
        /// </summary>
        protected const string DP_INTERVAL_COMPLETE_VALUE_START = "{DP_INTERVAL_COMPLETE_VALUE_START}";

        /// <summary>
        /// Der Wert des komplett gewählten Intervalls
        /// </summary>
        protected const string DP_INTERVAL_COMPLETE_VALUE_END = "{DP_INTERVAL_COMPLETE_VALUE_END}";

        /// <summary>
        /// Der Wert des komplett gewählten Intervalls
        /// </summary>
        protected const string DP_INTERVAL_COMPLETE_VALUE_DIFF = "{DP_INTERVAL_COMPLETE_VALUE_DIFF}";

        /// <summary>
        /// Der Zeitstempel des komplett gewählten Intervalls
        /// </summary>
        protected const string DP_INTERVAL_COMPLETE_TIMESTAMP_START = "{DP_INTERVAL_COMPLETE_TIMESTAMP_START}";

        /// <summary>
        /// Der Zeitstempel des komplett gewälten Intervalls
        /// </summary>
        protected const string DP_INTERVAL_COMPLETE_TIMESTAMP_END = "{DP_INTERVAL_COMPLETE_TIMESTAMP_END}";
    }
}
