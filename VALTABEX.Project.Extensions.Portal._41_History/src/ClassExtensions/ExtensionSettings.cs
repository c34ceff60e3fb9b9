/*
 * Reads application settings for this assembly straight from the .config file next to it, as
 * extension methods on the generated Settings class. Each call reloads and queries the XML, so an
 * edited file is seen on the next read, and the Settings instance's own values are never
 * consulted.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Reg = VALTABEX.Project.Extensions.Portal._41_History.Properties;

namespace VALTABEX.Project.Extensions.Portal._41_History.ClassExtensions {
    public static class ExtensionSettings {

        /// <summary>
        /// Finds the setting element under applicationSettings and the Settings section whose name
        /// attribute equals name, and returns the text of its first value child. A missing setting
        /// gives an empty string, so callers cannot tell it apart from an empty value.
        /// </summary>
        internal static string ReadString(this Reg.Settings instance, string name) {

            XDocument configDoc = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var settingsQuery = from setting in
                                    (from settingsSection in configDoc.Descendants("applicationSettings")
                                                                                  .Descendants("VALTABEX.Project.Extensions.Portal._41_History.Properties.Settings")
                                     select settingsSection).Descendants("setting")
                                where setting.Attribute("name").Value == name
                                select setting.Descendants("value").First();
            if (settingsQuery.Count() > 0) {
                return settingsQuery.First().Value;
            }
            else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Does the same lookup as ReadString and converts the result with Convert.ToInt32: a value
        /// of "25" gives 25, a missing setting gives 0, and non-numeric text throws a
        /// FormatException.
        /// </summary>
        internal static int ReadNumber(this Reg.Settings instance, string name) {

            XDocument configDoc = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var settingsQuery = from setting in
                                    (from settingsSection in configDoc.Descendants("applicationSettings")
                                                                                  .Descendants("VALTABEX.Project.Extensions.Portal._41_History.Properties.Settings")
                                     select settingsSection).Descendants("setting")
                                where setting.Attribute("name").Value == name
                                select setting.Descendants("value").First();
            if (settingsQuery.Count() > 0) {
                return Convert.ToInt32(settingsQuery.First().Value);
            }
            else {
                return 0;
            }
        }
    }
}
