/*
 * Reads named application settings straight from the executing assembly's .config file, found by
 * appending ".config" to its escaped code base URI, rather than through the Settings instance.
 * Each call loads and parses the whole file again. It then picks the setting elements under
 * applicationSettings and the portal Settings section whose name attribute matches the requested
 * name, and takes the text of each one's first value child. ReadString returns an empty string
 * when nothing matches, and ReadNumber returns 0.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal.ClassExtensions
{
    public static class ExtensionSettings
    {
        internal static string ReadString(this Properties.Settings instance, string name)
        {
            var xmlDoc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var querySetting = xmlDoc.Descendants("applicationSettings")
                                     .Descendants("VALTABEX.Project.Extensions.Portal.Properties.Settings")
                                     .Descendants("setting")
                                     .Where(setting => setting.Attribute("name").Value == name)
                                     .Select(setting => setting.Descendants("value").First());
            if (querySetting.Count() > 0)
                return querySetting.First().Value;
            else
                return string.Empty;
        }

        internal static int ReadNumber(this Properties.Settings instance, string name)
        {
            var xmlDoc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var querySetting = xmlDoc.Descendants("applicationSettings")
                                     .Descendants("VALTABEX.Project.Extensions.Portal.Properties.Settings")
                                     .Descendants("setting")
                                     .Where(setting => setting.Attribute("name").Value == name)
                                     .Select(setting => setting.Descendants("value").First());
            // A value such as "8080" becomes 8080; text that is not an integer makes
            // Convert.ToInt32 throw.
            if (querySetting.Count() > 0)
                return Convert.ToInt32(querySetting.First().Value);
            else
                return 0;
        }
    }
}
