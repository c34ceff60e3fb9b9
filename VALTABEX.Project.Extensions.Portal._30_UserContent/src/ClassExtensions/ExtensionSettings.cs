using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.Portal._30_UserContent.ClassExtensions
{
    public static class ExtensionSettings
    {
        /// <summary>
        /// Erweitert den von Visual Stuido erstellten Settings-Code um die Möglichkeit, auch String-Einstellungen aus dem Projekt auszulesen
        /// </summary>
        /// <param name="instance">Default-Instance von "_30_UserContent.Properties.Settings .Default"</param>
        /// <param name="name">Einstellungsname, der ausgelesen werden soll</param>
        /// <returns>Gibt Inhalt der Einstellung als String zurück</returns>
        internal static string ReadString(this VALTABEX.Project.Extensions.Portal._30_UserContent.Properties.Settings instance, string name)
        {
            XDocument xmlSettings = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            // The query is lazy, so Count() and First() each run it again. A setting without a
            // "name" attribute throws a NullReferenceException, and one without a "value" child
            // makes First() throw.
            IEnumerable<XElement> Settings =
            from setting in xmlSettings
                           .Descendants("applicationSettings")
                           .Descendants("VALTABEX.Project.Extensions.Portal._30_UserContent.Properties.Settings")
                           .Descendants("setting")
            where setting.Attribute("name").Value == name
            select setting.Descendants("value").First();

            // An unknown name gives an empty string rather than null, so callers such as the
            // Controller constructor can call string methods on the result directly.
            if (Settings.Count() > 0)
                return Settings.First().Value;
            else
                return string.Empty;
        }

        /// <summary>
        /// Erweitert den von Visual Stuido erstellten Settings-Code um die Möglichkeit, auch Int-Einstellungen aus dem Projekt auszulesen
        /// </summary>
        /// <param name="instance">Default-Instance von "_30_UserContent.Properties.Settings .Default"</param>
        /// <param name="name">Einstellungsname, der ausgelesen werden soll</param>
        /// <returns>Gibt Inhalt der Einstellung als Int zurück</returns>
        internal static int ReadNumber(this VALTABEX.Project.Extensions.Portal._30_UserContent.Properties.Settings instance, string name)
        {
            XDocument xmlSettings = XDocument.Load(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");

            IEnumerable<XElement> Settings =
            from setting in xmlSettings
                           .Descendants("applicationSettings")
                           .Descendants("VALTABEX.Project.Extensions.Portal._30_UserContent.Properties.Settings")
                           .Descendants("setting")
            where setting.Attribute("name").Value == name
            select setting.Descendants("value").First();

            // Text that is not a number makes Convert.ToInt32 throw. An unknown name returns 0,
            // which looks the same as a stored 0.
            if (Settings.Count() > 0)
                return Convert.ToInt32(Settings.First().Value);
            else
                return 0;
        }
    }
}
