using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// TimezoneInfo configuration access helper class
    /// </summary>
    public class TimezoneInfo
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public TimezoneInfo() : base() { }

        /// <summary>
        /// Gets or Sets the Zone identifier of the timezone
        /// </summary>
        public string _zone { get; set; }
        /// <summary>
        /// Gets or Sets an enumeration of time spans of which the Timezone collects
        /// </summary>
        public List<DstTimeSpan> zone { get; set; }
    }
}
