namespace VALTABEX.Project.Extensions.BACnetConnect.Properties
{
    /// <summary>
    /// Texts the extension writes.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Head of an EDE file (layout 2.2): the header lines and the column line of the object
        /// rows that follow, one row per object as SimpleBACnetDevice.ToEdeFileStrings makes them.
        /// </summary>
        internal static string EdeTemplate
        {
            get
            {
                return "#Engineering-Data-Exchange - B.I.G.-EU\r\n"
                    + "PROJECT_NAME;\r\n"
                    + "VERSION_OF_REFERENCEFILE;1\r\n"
                    + "TIMESTAMP_OF_LAST_CHANGE;\r\n"
                    + "AUTHOR_OF_LAST_CHANGE;\r\n"
                    + "VERSION_OF_LAYOUT;2.2\r\n"
                    + "#mandatory;mandatory;mandatory;mandatory;mandatory;optional;optional;optional;optional;optional;optional;optional;optional\r\n"
                    + "# keyname;device obj.-instance;object-name;object-type;object-instance;description;present-value-default;min-present-value;max-present-value;commandable;supports COV;hi-limit;low-limit\r\n";
            }
        }
    }
}
