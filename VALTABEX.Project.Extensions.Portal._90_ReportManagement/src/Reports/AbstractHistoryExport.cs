namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.Reports
{
    /// <summary>
    /// Enthält alle Variablen für Historischeverläufe
    /// </summary>
    class AbstractHistoryExport : AbstractDataExport
    {
        /// <summary>
        /// Der Messwert der Zeile
        /// </summary>
        protected const string DP_ROW_VALUE = "{DP_ROW_VALUE}";

        /// <summary>
        /// Der Modus des Datenpunktes
        /// </summary>
        protected const string DP_HIST_MOD = "{DP_HIST_MOD}";

        /// <summary>
        /// Der Median der Datenpunkte
        /// </summary>
        protected const string DP_HIST_MED = "{DP_HIST_MED}";

        /// <summary>
        /// Das Minimum der Datenpunktwerte
        /// </summary>
        protected const string DP_HIST_MIN = "{DP_HIST_MIN}";

        /// <summary>
        /// Der Durchschnitt der Datenpunktwerte
        /// </summary>
        protected const string DP_HIST_AVG = "{DP_HIST_AVG}";

        /// <summary>
        /// Das Maximum der Datenpunktwerte
        /// </summary>
        protected const string DP_HIST_MAX = "{DP_HIST_MAX}";
    }
}
