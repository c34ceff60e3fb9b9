using System.Linq;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// DstTimeSpan configuration access helper class
    /// </summary>
    public class DstTimeSpan
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public DstTimeSpan() : base() { }
        /// <summary>
        /// Gets or Sets the start point of the time span
        /// </summary>
        public long from { get; set; }
        /// <summary>
        /// Gets or Sets the end point of the time span
        /// </summary>
        public long to { get; set; }
        /// <summary>
        /// Gets or Sets the Dst switch of the time span
        /// </summary>
        public bool dst { get; set; }
        /// <summary>
        /// Gets or Sets the offset to GMT of the time span
        /// </summary>
        public int offset { get; set; }
        /// <summary>
        /// Gets or Sets the short name of the time span
        /// </summary>
        public string name { get; set; }
    }
}
