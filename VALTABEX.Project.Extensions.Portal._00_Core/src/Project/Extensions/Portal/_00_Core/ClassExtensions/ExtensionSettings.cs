/*
 * Extension methods on Settings that read one named setting straight from the XML config file next
 * to the executing assembly, from the applicationSettings section for the Settings class. Each
 * call loads and parses the file again, so edits to it are picked up on the next call. A missing
 * setting yields an empty string, an empty array or zero rather than an error.
 */
using VALTABEX.Project.Extensions.Portal._00_Core.Properties;
using System;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions
{
    public static class ExtensionSettings
    {
        #region Get/Set functions by given reference
        internal static string ReadString(this Settings instance, string name)
        {
            // EscapedCodeBase is a file URI, which XDocument.Load accepts, so a module at
            // .../Core.dll is read from .../Core.dll.config.
            XDocument config_doc = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            // Matching on the name attribute is case-sensitive, and the query takes the first
            // value element below each matching setting.
            var settings_appsetting = from ns in config_doc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._00_Core.Properties.Settings").Descendants("setting")
                                      where ns.Attribute("name").Value == name
                                      select ns.Descendants("value").First();

            // The query is deferred, so Count and First each evaluate it again; if a name appears
            // twice, the first match wins.
            if (settings_appsetting.Count() <= 0) { return String.Empty; }
            return settings_appsetting.First().Value;
        }
        internal static String[] ReadStringArray(this Settings instance, string name)
        {
            XDocument config_doc = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            var settings_appsetting = from ns in config_doc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._00_Core.Properties.Settings").Descendants("setting")
                                      where ns.Attribute("name").Value == name
                                      select ns.Descendants("ArrayOfString").Descendants("string");
            // When no setting matches, FirstOrDefault gives null and the empty sequence stands in,
            // so ret is empty instead of throwing.
            var ret = from valueNode in (settings_appsetting.FirstOrDefault() ?? Enumerable.Empty<XElement>())
                      select valueNode.Value;

            // Both a missing setting and a setting with no string entries return a fresh empty
            // array, never null.
            if (settings_appsetting.Count() <= 0 || ret.Count() == 0) { return new string[] { }; }
            return ret.ToArray();
        }
        internal static int ReadNumber(this Settings instance, string name)
        {
            XDocument config_doc = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            var settings_appsetting = from ns in config_doc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._00_Core.Properties.Settings").Descendants("setting")
                                      where ns.Attribute("name").Value == name
                                      select ns.Descendants("value").First();

            if (settings_appsetting.Count() <= 0) { return 0; }
            // Convert.ToInt32 throws FormatException for text that is not an integer, including an
            // empty value.
            return Convert.ToInt32(settings_appsetting.First().Value);
        }
        #endregion
    }
}
