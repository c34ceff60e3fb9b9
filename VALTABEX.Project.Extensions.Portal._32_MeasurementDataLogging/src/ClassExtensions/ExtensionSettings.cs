/*
 * Extension methods on the settings object that look up one named value in the applicationSettings
 * section of the assembly's own .config file. They reload and search the XML on every call.
 * ReadString returns the text and ReadNumber an integer; each falls back to an empty string or
 * zero when no setting with that name exists.
 */
namespace VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.ClassExtensions
{
    using VALTABEX.Project.Extensions.Portal.Configuration;
    using VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Properties;
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Linq;

    public static class ExtensionSettings
    {
        internal static string ReadString(this Settings instance, string name)
        {
            XDocument doc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            var result = doc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Properties.Settings")
                            .Descendants("setting")
                            .Where((setting) => { return setting.Attribute("name").Value == name; })
                            .Select((setting) => { return setting.Descendants("value").First(); });


            if (result.Count<XElement>() <= 0)
                return string.Empty;
            else
                return result.First().Value;
        }
        internal static int ReadNumber(this Settings instance, string name)
        {
            XDocument doc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            var result = doc.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging.Properties.Settings")
                            .Descendants("setting")
                            .Where((setting) => { return setting.Attribute("name").Value == name; })
                            .Select((setting) => { return setting.Descendants("value").First(); });


            // A missing setting yields 0, while a value that is present but not numeric makes
            // Convert.ToInt32 throw.
            if (result.Count<XElement>() <= 0)
                return 0;
            else
                return Convert.ToInt32(result.First().Value);
        }
    }
}
