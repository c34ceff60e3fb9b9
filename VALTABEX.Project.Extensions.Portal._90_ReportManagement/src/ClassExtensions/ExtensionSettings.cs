/*
 * Reads named values from the applicationSettings section of this assembly's own .config file. The
 * file is parsed again on every call, with nothing cached. Both readers match setting elements by
 * their name attribute and take the first value child of a match. When no setting has the name,
 * ReadString returns an empty string and ReadNumber returns zero.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement.ClassExtensions
{
    public static class ExtensionSettings
    {
        /// <summary>
        /// reads a certain string setting from the applicationSettings section of the assembly configuration
        /// </summary>
        internal static string ReadString(this VALTABEX.Project.Extensions.Portal._90_ReportManagement.Properties.Settings instance, string name)
        {
            // Because the document is loaded fresh here, later calls see any change made to the
            // config file on disk.
            var xDoc = LoadConfiguration();
            var settings =
                from setting in xDoc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._90_ReportManagement.Properties.Settings").Descendants("setting")
                where setting.Attribute("name").Value == name
                select setting.Descendants("value").First();
            // If several settings share the name, the first one in document order wins.
            if (settings.Count() > 0)
                return settings.First().Value;
            else
                return string.Empty;
        }

        internal static int ReadNumber(this VALTABEX.Project.Extensions.Portal._90_ReportManagement.Properties.Settings instance, string name)
        {
            var xDoc = LoadConfiguration();
            var settings =
                from setting in xDoc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._90_ReportManagement.Properties.Settings").Descendants("setting")
                where setting.Attribute("name").Value == name
                select setting.Descendants("value").First();
            if (settings.Count() > 0)
                return Convert.ToInt32(settings.First().Value);
            else
                return 0;
        }

        private static XDocument LoadConfiguration()
        {
            // DTDs are ignored and no XmlResolver is set, so the reader fetches no external DTD or
            // entity referenced by the config.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            // The path is the assembly's code base URI with ".config" appended, so X.dll is read
            // from X.dll.config beside it.
            using (var reader = XmlReader.Create(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config", readerSettings))
                return XDocument.Load(reader);
        }
    }
}
