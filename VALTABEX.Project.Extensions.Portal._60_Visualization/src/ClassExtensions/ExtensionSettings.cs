/*
 * Reads single values from the applicationSettings section of the .config file that sits next to
 * this assembly. It finds a setting element by its name attribute under this extension's settings
 * section, and it loads and queries the file again on every call.
 */
using System.Linq;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.ClassExtensions
{
    public static class ExtensionSettings
    {
        internal static string ReadString(this Properties.Settings instance, string name)
        {
            System.Xml.Linq.XDocument appSettingsDoc = System.Xml.Linq.XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            // A setting element without a name attribute makes this comparison throw. A matching
            // setting without a value child makes First throw.
            var queryResult = (from setting in appSettingsDoc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._60_Visualization.Properties.Settings").Descendants("setting")
                               where setting.Attribute("name").Value == name
                               select setting.Descendants("value").First());
            // Returns the text of the first matching value, or an empty string when no setting has
            // this name.
            if (queryResult.Count() > 0) return queryResult.First().Value; else return string.Empty;
        }

        internal static int ReadNumber(this Properties.Settings instance, string name)
        {
            System.Xml.Linq.XDocument appSettingsDoc = System.Xml.Linq.XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var queryResult = (from setting in appSettingsDoc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._60_Visualization.Properties.Settings").Descendants("setting")
                               where setting.Attribute("name").Value == name
                               select setting.Descendants("value").First());
            // A missing name gives 0, while a value that is not integer text makes Convert.ToInt32
            // throw.
            if (queryResult.Count() > 0) return System.Convert.ToInt32(queryResult.First().Value); else return 0;
        }
    }
}
