using System;

namespace VALTABEX.Project.Configuration.Alarm
{
    /// <summary>
    /// Holds the information for the MDS locations and ports.
    /// </summary>
    [Serializable]
    public class GeneralNetworkConfiguration
    {
        /// <summary>
        /// Empty until configured; Serializable keeps both fields in saved configuration.
        /// </summary>
        public string MDSLocation = string.Empty;
        /// <summary>
        /// Used unless a loaded configuration supplies another port.
        /// </summary>
        public int MDSPort = 8080;
    }
}
