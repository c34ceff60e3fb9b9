using System;

namespace VALTABEX.Project.Extensions.Connectivity.Communication
{
    /// <summary>
    /// A struct of plain public fields, so JsonConvert writes each entry as a flat object.
    /// </summary>
    public struct QueuedConfiguratorValue
    {
        /// <summary>
        /// Value Reference
        /// </summary>
        public string Tag;

        /// <summary>
        /// Value Data as String
        /// </summary>
        public string Value;

        /// <summary>
        /// Value's Time Stamp
        /// </summary>
        public DateTime Timestamp;

        /// <summary>
        /// Quality Flags of Value, see XML
        /// </summary>
        public int Quality;

        /// <summary>
        /// Ctor
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        /// <param name="timestamp"></param>
        /// <param name="quality"></param>
        public QueuedConfiguratorValue(string tag, string value, DateTime timestamp, int quality)
        {
            this.Tag = tag;
            this.Value = value;
            this.Timestamp = timestamp;
            this.Quality = quality;
        }        
    }
}
