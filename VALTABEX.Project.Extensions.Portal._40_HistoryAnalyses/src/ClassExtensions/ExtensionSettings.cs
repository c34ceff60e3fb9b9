/*
 * Reads application settings from the assembly's own .config file, found by appending ".config" to
 * the assembly's code base URI. Both extension methods reload and search the file on every call,
 * matching each setting element under the Settings section by its name attribute and taking its
 * first value child. The Settings instance itself is never read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Reflection;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Properties;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.ClassExtensions
{
	public static class ExtensionSettings
	{
		internal static string ReadString(this Settings instance, string name)
		{
			string code = System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config";
			XDocument document = XDocument.Load(code);
			// If several settings share the name, only the first match's value is used.
			IEnumerable<XElement> enumerable = from setting in document.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Properties.Settings").Descendants("setting")
											   where setting.Attribute("name").Value == name
											   select setting.Descendants("value").First();
			// A missing setting yields an empty string rather than an exception.
			if (enumerable.Count() <= 0)
			{
				return string.Empty;
			}

			return enumerable.First().Value;
		}
		internal static int ReadNumber(this Settings instance, string name)
		{
			string code = System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase + ".config";
			XDocument document = XDocument.Load(code);
			IEnumerable<XElement> enumerable = from setting in document.Descendants("applicationSettings").Descendants("VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Properties.Settings").Descendants("setting")
											   where setting.Attribute("name").Value == name
											   select setting.Descendants("value").First();
			// A missing setting yields 0; text that is present but not numeric makes
			// Convert.ToInt32 throw.
			if (enumerable.Count() <= 0)
			{
				return 0;
			}
			return Convert.ToInt32(enumerable.First().Value);
		}
	}
}
