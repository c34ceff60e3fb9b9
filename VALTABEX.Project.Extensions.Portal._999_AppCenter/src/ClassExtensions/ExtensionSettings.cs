/*
 * Reads single application settings straight from this assembly's config file, located by
 * appending ".config" to its escaped code base URI. The file is loaded again on every call. Both
 * methods search applicationSettings, then the Settings section, then its setting elements, for
 * the one whose name attribute equals the requested name, and take that setting's first value
 * element.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Linq;
using System.Reflection;


namespace VALTABEX.Project.Extensions.Portal._999_AppCenter.ClassExtensions
{
	public static class ExtensionSettings
	{
        internal static string ReadString(this VALTABEX.Project.Extensions.Portal._999_AppCenter.Properties.Settings instance, string name)
        {
            XDocument doc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var query = from setting in
                            (from setting in
                                 doc.Descendants(
                                 "applicationSettings").Descendants(
                                    "VALTABEX.Project.Extensions.Portal._999_AppCenter.Properties.Settings").Descendants("setting")
                             where setting.Attribute("name").Value == name
                             select setting)
                        select setting.Descendants("value").First();
            // A name with no matching setting yields an empty string instead of an error.
            if (query.Count() <= 0)
                return string.Empty;
            return query.First().Value;
        }
        internal static int ReadNumber(this VALTABEX.Project.Extensions.Portal._999_AppCenter.Properties.Settings instance, string name)
        {
            XDocument doc = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            var query = from setting in
                            (from setting in
                                 doc.Descendants(
                                 "applicationSettings").Descendants(
                                    "VALTABEX.Project.Extensions.Portal._999_AppCenter.Properties.Settings").Descendants("setting")
                             where setting.Attribute("name").Value == name
                             select setting)
                        select setting.Descendants("value").First();
            // A name with no matching setting yields 0. A value that is not an integer makes
            // Convert.ToInt32 throw.
            if (query.Count() <= 0)
                return 0;
            return Convert.ToInt32(query.First().Value);
        }
    }
}
