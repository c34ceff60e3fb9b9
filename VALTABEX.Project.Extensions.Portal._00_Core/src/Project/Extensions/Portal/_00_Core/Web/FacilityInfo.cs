namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// FacilityInfo configuration access helper class
    /// </summary>
    public class FacilityInfo
    {
        /// <summary>
        /// Gets or Sets the the button's text
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Gets or Sets the button's hyperlink
        /// </summary>
        public string HRef { get; set; }

        /// <summary>
        /// quick Constructor
        /// </summary>
        public FacilityInfo(string text, string href)
            : base()
        {
            // Both values are stored as given, with no check for null or empty text or link.
            Text = text;
            HRef = href;
        }
    }
}
