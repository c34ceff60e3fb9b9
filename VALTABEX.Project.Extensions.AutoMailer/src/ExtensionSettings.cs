/*
 * Holds the mail server connection data and default sender address, and moves them between this
 * object and the applicationSettings entries of the assembly's .config file. BuildFromConfig
 * creates an instance directly from that file, with empty, zero or false defaults for absent
 * entries. LoadFromFile and SaveToFile refresh or write the same entries on an existing instance,
 * by default in the file beside the assembly.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using VALTABEX.Project.Extensions.AutoMailer.Properties;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class ExtensionSettings
    {
        public ExtensionSettings(string mailServerHost, int mailServerPort, bool mailServerEnableSsl, string mailServerUserName, string mailServerPassword, string defaultSenderMailAddress)
        {
            MailServerHost = mailServerHost;
            MailServerPort = mailServerPort;
            MailServerEnableSsl = mailServerEnableSsl;
            MailServerUserName = mailServerUserName;
            MailServerPassword = mailServerPassword;
            DefaultSenderMailAddress = defaultSenderMailAddress;
        }

        private string _MailServerHost;
        public string MailServerHost 
        {
            get { return _MailServerHost; }
            set { _MailServerHost = value; }
        }

        /// <summary>
        /// Zero is the fallback when no port is configured.
        /// </summary>
        private int _MailServerPort;
        public int MailServerPort 
        {
            get { return _MailServerPort; }
            set { _MailServerPort = value; }
        }

        private bool _MailServerEnableSsl;
        public bool MailServerEnableSsl 
        {
            get { return _MailServerEnableSsl; }
            set { _MailServerEnableSsl = value; }
        }

        private string _MailServerUserName;
        public string MailServerUserName 
        {
            get { return _MailServerUserName; }
            set { _MailServerUserName = value; }
        }

        private string _MailServerPassword;
        public string MailServerPassword 
        {
            get { return _MailServerPassword; }
            set { _MailServerPassword = value; }
        }

        private string _DefaultSenderMailAddress;
        public string DefaultSenderMailAddress 
        {
            get { return _DefaultSenderMailAddress; }
            set { _DefaultSenderMailAddress = value; }
        }

        /// <summary>
        /// Each Read call loads the .config file separately, six loads in all. A missing file
        /// throws out of here because those loads are unguarded, while a missing or unconvertible
        /// entry just yields its default.
        /// </summary>
        public static ExtensionSettings BuildFromConfig()
        {
            ExtensionSettings settings = new ExtensionSettings(Settings.Default.ReadString("MailServerHost", string.Empty), // Host
                                                               Settings.Default.ReadNumber("MailServerPort", 0),          // Port
                                                               Settings.Default.ReadBool("MailServerEnableSsl", false),  // EnableSsl
                                                               Settings.Default.ReadString("MailServerUserName", string.Empty), // UserName
                                                               Settings.Default.ReadString("MailServerPassword", string.Empty), // Password
                                                               Settings.Default.ReadString("DefaultSenderMailAddress", string.Empty) // Default Sender
                                                               );
            return settings;
        }

        /// <summary>
        /// Returns false only when the file itself cannot be loaded. GetSettingsValue swallows
        /// per-entry failures and returns defaults, so a file lacking these entries still gives
        /// true with empty, zero and false values. DefaultSenderMailAddress is not read and keeps
        /// its current value.
        /// </summary>
        public bool LoadFromFile(string fileName)
        {
            bool rval = true;
            try
            {
                XDocument configFile = XDocument.Load(fileName);
                MailServerHost = configFile.GetSettingsValue("MailServerHost", string.Empty);
                MailServerPort = configFile.GetSettingsValue("MailServerPort", 0);
                MailServerEnableSsl = configFile.GetSettingsValue("MailServerEnableSsl", false);
                MailServerUserName = configFile.GetSettingsValue("MailServerUserName", string.Empty);
                MailServerPassword = configFile.GetSettingsValue("MailServerPassword", string.Empty);
            }
            catch
            {
                rval = false;
            }
            return rval;
        }

        public bool LoadFromFile()
        {
            // ExecutingAssembly is the assembly file path, so for a library at C:\App\Mail.dll
            // this loads C:\App\Mail.dll.config.
            return LoadFromFile(Extension.ExecutingAssembly + ".config");
        }

        public bool SaveToFile(string fileName)
        {
            bool rval = true;
            try
            {
                XDocument configFile = XDocument.Load(fileName);
                // SetSettingsValue creates entries that do not exist yet and logs its own
                // failures, so one failed entry neither stops the others nor changes the result.
                // DefaultSenderMailAddress is not written.
                configFile.SetSettingsValue("MailServerHost", MailServerHost);
                configFile.SetSettingsValue("MailServerPort", MailServerPort);
                configFile.SetSettingsValue("MailServerEnableSsl", MailServerEnableSsl);
                configFile.SetSettingsValue("MailServerUserName", MailServerUserName);
                configFile.SetSettingsValue("MailServerPassword", MailServerPassword);
                // Saving over the same file replaces it; an exception from loading or saving is
                // logged and makes the method return false.
                configFile.Save(fileName);
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                rval = false;
            }
            return rval;
        }

        public bool SaveToFile()
        {
            return SaveToFile(Extension.ExecutingAssembly + ".config");
        }
    }
}
