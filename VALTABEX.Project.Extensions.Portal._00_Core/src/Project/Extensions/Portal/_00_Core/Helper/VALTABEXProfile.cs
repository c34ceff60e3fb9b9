/*
 * Holds a portal profile read from JSON, with a set of feature flags and per-view access rights.
 * Some JSON keys differ from the property names: "ProfilID" fills ProfileID, "HistorieActive"
 * fills HistoryActive, and "AlarmRightsActive" fills the integer AlarmRights. View rights arrive
 * as string arrays in VIRightsTitle. Each lookup rebuilds a case-insensitive table from those
 * arrays, so changes to VIRightsTitle are seen at once. GetViAccessRight maps names with no entry
 * to AccessRight.Nothing.
 */
#region Using

using System;
using System.Collections.Generic;

using Newtonsoft;
using Newtonsoft.Json;
#endregion

namespace VALTABEX.Project.Extensions.Portal._00_Core.Helper
{
    /// <summary>
    /// Diese Klasse repräsentiert VALTABEX-Profile. Diese sind unterteilt von den internen
    /// IX-Profilen.
    /// </summary>
    public class VALTABEXProfile
    {
        #region Members

        /// <summary>
        /// Case-insensitive, so "Floor1" and "floor1" name the same right.
        /// </summary>
        private Dictionary<string, ViRight> _ViRights = new Dictionary<string, ViRight>(StringComparer.OrdinalIgnoreCase);

        #endregion Members

        #region Properties     
        [JsonProperty("ProfileName")]
        public string   ProfileName                 { get; set; }
        [JsonProperty("ProfilID")]
        public string   ProfileID                    { get; set; }
        [JsonProperty("VIRightsTitle")]
        public string[][] VIRightsTitle             { get; set; }
        [JsonProperty("ModuleNameRightsTitle")]
        public string[][] ModuleNameRightsTitle     { get; set; }
        [JsonProperty("ProfileTimeout")]
        public int      ProfileTimeout              { get; set; }
        [JsonProperty("TimeoutActive")]
        public bool     TimeoutActive               { get; set; }
        [JsonProperty("PortalUser")]
        public bool     IsPortalUser                 { get; set; }
        [JsonProperty("VisuPagesActive")]
        public bool     VisuPagesActive             { get; set; }
        [JsonProperty("AlarmhandlerActive")]
        public bool     AlarmHandlerActive          { get; set; }
        [JsonProperty("ENMSActive")]
        public bool     EnmsActive                  { get; set; }
        [JsonProperty("HistorieActive")]
        public bool     HistoryActive               { get; set; }
        [JsonProperty("PortalAdminActive")]
        public bool     IsPortalAdmin                { get; set; }
        [JsonProperty("MeterAnalysesActive")]
        public bool     MeterAnalysesActive         { get; set; }
        [JsonProperty("ReportingActive")]
        public bool     ReportingActive             { get; set; }
        [JsonProperty("MeasurementConfigurationActive")]
        public bool     MeasurementConfigurationActive { get; set; }
        [JsonProperty("ManualMeasurementActive")]
        public bool     ManualMeasurementDataLoggingActive { get; set; }
        [JsonProperty("AlarmRightsActive")]
        public int      AlarmRights                 { get; set; }
        [JsonProperty("AllowSuppressActive")]
        public bool     AllowSuppressAlarms         { get; set; }

        #endregion Properties

        #region IX-Access-Functions

        /// <summary>
        /// Returns null when the name has no entry; the table is rebuilt from VIRightsTitle on
        /// every call.
        /// </summary>
        public ViRight GetViRight(string viName)
        {
            AdaptViRights();
            ViRight viRight = null;
            viRight = this._ViRights.ContainsKey(viName) ? this._ViRights[viName] : null;
            return viRight;
        }

        public AccessRight GetViAccessRight(string viName)
        {
            
            ViRight viRight = GetViRight(viName);
            if (viRight == null)
            {
                // An unknown view name means no access rather than an error.
                return AccessRight.Nothing;
            }
            return viRight.AccessRight;
        }

        #endregion IX-Access-Functions

        /// <summary>
        /// Each array is read as [name, right number, title]; ["Pump", "1", "Pump room"] gives
        /// ViName "Pump", AccessRight View and ViTitle "Pump room". Missing elements keep their
        /// defaults, so an array holding only a name gets AccessRight 0, which is All.
        /// </summary>
        private void AdaptViRights()
        {
            this._ViRights.Clear();
            if (this.VIRightsTitle == null)
                return;
            ViRight viRight;
            foreach (string[] strList in this.VIRightsTitle)
            {
                viRight = new ViRight();
                if (strList.Length > 0)
                    viRight.ViName = strList[0];
                if (strList.Length > 1)
                    viRight.AccessRight = (AccessRight)int.Parse(strList[1]);
                if (strList.Length > 2)
                    viRight.ViTitle = strList[2];
                // A later array with the same name, ignoring case, replaces an earlier one; an
                // empty array leaves ViName null, which the dictionary rejects as a key.
                _ViRights[viRight.ViName] = viRight;

            }
        }

        #region Nested Types
        /// <summary>
        /// rights for viName
        /// </summary>
        public enum AccessRight
        {
            /// <summary>
            /// unrestricted access
            /// </summary>
            All = 0,
            /// <summary>
            /// no permission for handling any objects on this viName, only view access is permitted
            /// </summary>
            View = 1,
            /// <summary>
            /// no access
            /// </summary>
            Nothing = 2,
            /// <summary>
            /// Aliases with the same values as All, View and Nothing, so comparisons treat each
            /// pair as equal.
            /// </summary>
            FullAccess = All,
            ReadOnly = View,
            NoAccess = Nothing,
        }

        /// <summary>
        /// Ix 
        /// </summary>
        public class ViRight
        {
            /// <summary>
            /// Holds one parsed view right: the view name, its access level and its title.
            /// </summary>
            public String ViName { get; set; }
            public AccessRight AccessRight { get; set; }
            public String ViTitle { get; set; }
        }
        #endregion
    }
}
