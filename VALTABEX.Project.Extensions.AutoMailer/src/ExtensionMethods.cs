/*
 * Small helpers used across the extension: a null-or-empty test for sequences, flag tests for
 * Weekday and Month values, a Base64 round trip for strings, and reading and writing named entries
 * of the applicationSettings section in the assembly's .config file. The settings helpers find an
 * entry by its name attribute under the section named after the extension namespace plus
 * .Properties.Settings. On failure they log the exception and fall back to the default or to false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public static class ExtensionMethods
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> instance)
        {
            return (instance == null || instance.Count() == 0);
        }

        public static bool HasDay(this Weekday instance, Weekday comparand)
        {
            // True only when every bit of comparand is also set in instance. With bits 0110,
            // comparand 0010 gives true, 0011 gives false, and a zero comparand always gives true.
            return (instance & comparand) == comparand;
        }

        public static bool HasMonth(this Month instance, Month comparand)
        {
            return (instance & comparand) == comparand;
        }

        public static string Blur(this string instance)
        {
            // Base64 of the text in the system's default code page; Unblur reverses it, and
            // characters that code page cannot hold do not survive the round trip.
            byte[] source = Encoding.Default.GetBytes(instance);
            return Convert.ToBase64String(source);
        }

        public static string Unblur(this string instance)
        {
            byte[] source = Convert.FromBase64String(instance);
            return Encoding.Default.GetString(source);
        }

        internal static T GetSettingsValue<T>(this XDocument configFile, string elementName, T defaultValue)
        {
            T val = defaultValue;
            try
            {
                // The query is deferred, so Count() and First() below each run it again. A
                // matching setting with no value element, or any setting without a name attribute,
                // throws inside it, and the catch returns the default.
                IEnumerable<XElement> vlist = from setting in configFile.Descendants("applicationSettings").Descendants(Extension.Namespace + ".Properties.Settings").Descendants("setting")
                                              where setting.Attribute("name").Value == elementName
                                              select setting.Descendants("value").First();

                if (vlist.Count() > 0)
                {
                    // Conversion uses the current culture, so "25" becomes 25 for int and "True"
                    // becomes true for bool; text that cannot convert throws and the default is
                    // returned.
                    val = (T)Convert.ChangeType(vlist.First().Value, typeof(T));
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return val;
        }

        internal static string ReadString(this Properties.Settings instance, string settingName, string defaultValue)
        {
            // The file is loaded again on every call and outside the try in GetSettingsValue, so a
            // missing or malformed .config file throws to the caller.
            XDocument configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return GetSettingsValue<string>(configFile, settingName, defaultValue);
        }

        internal static int ReadNumber(this Properties.Settings instance, string settingName, int defaultValue)
        {
            XDocument configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return GetSettingsValue<int>(configFile, settingName, defaultValue);
        }

        internal static bool ReadBool(this Properties.Settings instance, string settingName, bool defaultValue)
        {
            XDocument configFile = XDocument.Load(Assembly.GetExecutingAssembly().EscapedCodeBase + ".config");
            return GetSettingsValue<bool>(configFile, settingName, defaultValue);
        }

        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue, bool createIfMissing)
        {
            bool rval = false;
            try
            {
                IEnumerable<XElement> vlist = from setting in configFile.Descendants("applicationSettings").Descendants(Extension.Namespace + ".Properties.Settings").Descendants("setting")
                                              where setting.Attribute("name").Value == elementName
                                              select setting.Descendants("value").First();

                if (vlist.Count() > 0)
                {
                    // SetValue stores the text form of newValue; only the document in memory
                    // changes, and the caller must save it.
                    vlist.First().SetValue(newValue);
                    rval = true;
                }
                else
                {
                    if (createIfMissing)
                    {
                        // The new setting gets an empty value element and is added to the first
                        // matching section; if there is none, the null result throws and the
                        // method returns false.
                        XElement setting = new XElement("setting", new XAttribute("name", elementName), new XAttribute("serializeAs", "String"));
                        setting.Add(new XElement("value"));
                        configFile.Descendants("applicationSettings").Descendants(Extension.Namespace + ".Properties.Settings").FirstOrDefault().Add(setting);
                        // Passing createIfMissing as false ends the recursion after one retry,
                        // whether or not the new element is found.
                        rval = SetSettingsValue<T>(configFile, elementName, newValue, false);
                    }
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return rval;
        }

        internal static bool SetSettingsValue<T>(this XDocument configFile, string elementName, T newValue)
        {
            return SetSettingsValue<T>(configFile, elementName, newValue, true);
        }
    }
}
