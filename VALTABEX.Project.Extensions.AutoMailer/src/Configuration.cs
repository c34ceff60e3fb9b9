/*
 * Holds the extension's mail profiles and saves them as indented JSON in a file beside the
 * assembly, named after it with a .dll.json suffix. CreateFromFile builds an instance from that
 * file or falls back to an empty default. SaveToFile writes the current state back, and
 * ActivateChanges hands each profile to its own schedule. The path is computed once per process
 * and shared by load and save, and both I/O methods log exceptions through DebugEngine and report
 * failure in their result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class Configuration : Identity
    {
        static readonly string _ConfigurationFile;

        /// <summary>
        /// The code base URI is split and its directory unescaped, so a folder written as %20 in
        /// the URI becomes a space in the file path.
        /// </summary>
        static Configuration()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Uri uri = new Uri(asm.EscapedCodeBase);
            string executingFolder = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));
            _ConfigurationFile = Path.Combine(executingFolder, string.Format("{0}.dll.json", asm.GetName().Name));
        }

        public Configuration()
        {
            Name = "AutoMailer Configuration";
            Profiles = new List<Profile>();
        }

        private MailServer _MailServer;
        /// <summary>
        /// Not serialized, so the mail server is never written to the file and stays null on an
        /// instance made by CreateFromFile.
        /// </summary>
        [JsonIgnore]
        public MailServer MailServer 
        {
            get { return _MailServer; }
            set { _MailServer = value; }
        }

        private List<Profile> _Profiles;
        public List<Profile> Profiles 
        {
            get { return _Profiles; }
            set { _Profiles = value; }
        }

        /// <summary>
        /// Copies the list on every read, so changes to the returned array do not affect Profiles.
        /// </summary>
        [JsonIgnore]
        public Profile[] ProfilesArray
        {
            get { return Profiles.ToArray(); }
        }

        public bool SaveToFile()
        {
            bool rval = false;
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                // Auto writes a $type marker only where a value's runtime type differs from its
                // declared type, and the simple format leaves assembly versions out of it. Loading
                // uses the same settings, so such objects come back with their concrete types.
                settings.TypeNameHandling = TypeNameHandling.Auto;
                settings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                settings.MissingMemberHandling = MissingMemberHandling.Ignore;
                Formatting formatting = Formatting.Indented;

                using (StreamWriter sw = new StreamWriter(_ConfigurationFile))
                {
                    string json = JsonConvert.SerializeObject(this, formatting, settings);
                    sw.Write(json);
                }
                // Reached only if the whole JSON text was written without an exception.
                rval = true;
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return rval;
        }

        public static Configuration CreateFromFile()
        {
            Configuration rval = new Configuration();
            try
            {
                JsonSerializerSettings settings = new JsonSerializerSettings();
                settings.TypeNameHandling = TypeNameHandling.Auto;
                settings.TypeNameAssemblyFormat = System.Runtime.Serialization.Formatters.FormatterAssemblyStyle.Simple;
                settings.MissingMemberHandling = MissingMemberHandling.Ignore;

                using (StreamReader file = new StreamReader(File.OpenRead(_ConfigurationFile)))
                {
                    string json = file.ReadToEnd();
                    if (!string.IsNullOrEmpty(json))
                    {
                        // A missing file throws and is logged, an empty file is skipped, and JSON
                        // that deserializes to null keeps the default instance, so the caller
                        // always gets a non-null Configuration.
                        rval = JsonConvert.DeserializeObject<Configuration>(json, settings) ?? rval;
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

        public void ActivateChanges()
        {
            // Profiles is settable and may be null; profiles without a schedule are skipped.
            if (Profiles != null)
            {
                foreach (Profile profile in Profiles)
                {
                    if (profile.Schedule != null)
                    {
                        profile.Schedule.Activate(profile);
                    }
                }
            }
        }
    }
}
