/*
 * Keeps per-user module configurations in one JSON file that holds a single object keyed by user
 * id. Each value is an AbstractModuleConfiguration subclass. Readers deserialize the whole
 * dictionary and pick entries out of it. SaveConfig reads the existing dictionary, replaces one
 * user's entry and rewrites the file, while SaveUserConfigs rewrites it from the given entries
 * alone. Every method builds the same serializer settings (automatic type names, simple assembly
 * names, ISO dates), so the type names one method writes are the ones the others read back.
 * GetConfiguration and GetConfigurations first create a missing file through SaveConfig with a
 * null configuration.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using ExtDirectStack;

#endregion

namespace VALTABEX.Project.Extensions.Portal._00_Core.Configuration
{
    /// <summary>
    /// Pairs a user id with that user's module configuration; it is the unit that SaveConfig and
    /// SaveUserConfigs write and that GetConfigurations returns.
    /// </summary>
    [Serializable()]
    public class UserConfiguration
    {
        #region Fields

        private String _UserId;
        private AbstractModuleConfiguration _ModuleConfiguration;

        #endregion

        #region "CTor"

        /// <summary>
        /// Leaves UserId null; SaveConfig and SaveUserConfigs use UserId as the dictionary key
        /// whenever the object itself is not null.
        /// </summary>
        public UserConfiguration()
        {
            this.ModuleConfiguration = null;
        }

        public UserConfiguration(string userId, AbstractModuleConfiguration moduleConfiguration)
        {
            this._UserId = userId;
            this._ModuleConfiguration = moduleConfiguration;
        }

        #endregion "CTor"

        #region Properties

        public string UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }

        public AbstractModuleConfiguration ModuleConfiguration
        {
            get { return this._ModuleConfiguration; }
            set { this._ModuleConfiguration = value; }
        }

        #endregion Properties
    }



    public class UserConfigurations
    {

        #region methods

        /// <summary>
        /// The file path comes from the assembly of scope's runtime type: its escaped code base is
        /// turned into an unescaped local path and ".json" is appended, so ".../Portal.dll" becomes
        /// ".../Portal.dll.json". The result holds one entry per module only when the user has a
        /// stored entry; otherwise the list is empty, never null.
        /// </summary>
        public static IEnumerable<T> GetUserConfigurations<T>(string userId, ModuleInfo[] moduleInfos, object scope)
            where T : AbstractModuleConfiguration, new()
        {
            Assembly assembly = scope.GetType().Assembly;
            string configFile = Uri.UnescapeDataString(new Uri(assembly.EscapedCodeBase).AbsolutePath);
            configFile += ".json";
            List<T> retValue = new List<T>(moduleInfos.Length);
            T instConfig;
            foreach (ModuleInfo mod in moduleInfos)
            {
                // The file is read again for every module, so each module gets its own
                // deserialized object and setting entryPoint or moduleName on one does not change
                // the others.
                instConfig = GetConfiguration<T>(userId, configFile);
                if (instConfig != null)
                {
                    instConfig.entryPoint = mod.EntryPoint;
                    instConfig.moduleName = mod.Name;
                    retValue.Add(instConfig);
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns null when the user id is absent, when the stored entry's runtime type is not T
        /// or derived from T, or when reading or parsing fails; failures are only logged through
        /// DebugHandler.Cle.
        /// </summary>
        public static T GetConfiguration<T>(string userId, string filePath)
            where T : AbstractModuleConfiguration, new()
        {            
            Dictionary<string, T> userConfigurations;
            T currentConfiguration = null;
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Converters = { new IsoDateTimeConverter() }
            };
            // A missing file is first written as an empty JSON object "{}". This call sits outside
            // the try, so a failure to create the file reaches the caller instead of being logged.
            if (!File.Exists(filePath))
                SaveConfig<T>(null, filePath);
            try
            {
                //read file content
                using (StreamReader srConfig = new StreamReader(File.OpenRead(filePath)))
                {
                    string allConfig = srConfig.ReadToEnd();
                    userConfigurations = JsonConvert.DeserializeObject<Dictionary<string, T>>(allConfig, settings);
                }
                //find current one
                if (userConfigurations.ContainsKey(userId))
                {
                    // With automatic type-name handling the entry's runtime type can be a subclass
                    // of T; only a type that T accepts is returned.
                    if (typeof(T).IsAssignableFrom(userConfigurations[userId].GetType()))
                    {
                        currentConfiguration = userConfigurations[userId];
                    }
                }
            }
            catch (Exception ex)
            {
                ExtDirectStack.DebugHandler.Cle(ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return currentConfiguration;
        }

        /// <summary>
        /// reads the specific configuration of a module from the given file
        /// </summary>
        /// <param name="filePath">the file to read the configuration from</param>
        /// <returns>a list of tuples. Each contains a userId and a moduleconfiguration</returns>
        public static List<UserConfiguration> GetConfigurations<T>(string filePath)
            where T : AbstractModuleConfiguration, new()
        {
            // Read and parse errors are swallowed below, so a broken file gives an empty list
            // rather than an exception.
            List<UserConfiguration> configs = new List<UserConfiguration>();
            Dictionary<string, T> userConfigurations;
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Converters = { new IsoDateTimeConverter() }
            };
            if (!File.Exists(filePath))
                SaveConfig<T>(null, filePath);
            try
            {
                //read file content
                using (StreamReader srConfig = new StreamReader(File.OpenRead(filePath)))
                {
                    string allConfig = srConfig.ReadToEnd();
                    userConfigurations = JsonConvert.DeserializeObject<Dictionary<string, T>>(allConfig, settings);
                    foreach (KeyValuePair<string, T> keyValue in userConfigurations)
                    {
                        configs.Add(new UserConfiguration(keyValue.Key, keyValue.Value));
                    }
                }
            }
            catch {}
            return configs;
        }

        /// <summary>
        /// Saves the given configuration to the given file
        /// </summary>
        /// <param name="config">configuration to save</param>
        /// <param name="filePath">the file where the configuration should be saved</param>
        public static void SaveConfig<T>(UserConfiguration config, string filePath)
            where T : AbstractModuleConfiguration, new()
        {
            string moduleName = string.Empty;
            if (config != null && config.ModuleConfiguration != null)
                moduleName = config.ModuleConfiguration.moduleName;
            else
            {
                T instance = new T();
                moduleName = instance.moduleName;
            }
            // Starting from an empty dictionary means a missing file ends up holding only the
            // given entry.
            Dictionary<string, AbstractModuleConfiguration> userConfigurations = new Dictionary<string, AbstractModuleConfiguration>();
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
                MissingMemberHandling = MissingMemberHandling.Ignore,
                Converters = { new IsoDateTimeConverter() }
            };
            Formatting formatting = Formatting.None;
            // An unparsable file is treated as empty, so the rewrite then holds only the given
            // entry. A read error reaches the caller and the file is left as it is.
            try
            {
                //read file content
                if (File.Exists(filePath))
                {
                    using (StreamReader srConfig = new StreamReader(File.OpenRead(filePath)))
                    {
                        String allConfig = srConfig.ReadToEnd();
                        // The stored type names are what let entries of different concrete types
                        // come back under the base-typed dictionary, so other users' entries are
                        // written back with their own types.
                        userConfigurations = JsonConvert.DeserializeObject<Dictionary<string, AbstractModuleConfiguration>>(allConfig, settings);
                    }
                }
            }
            catch (IOException) { throw; }
            catch (UnauthorizedAccessException) { throw; }
            catch { }
            //replace current configuration with new one
            if (config != null)
                userConfigurations[config.UserId] = config.ModuleConfiguration;
            //save all configs                
			using (StreamWriter srConfig = new StreamWriter(filePath))
			{
				// StreamWriter truncates the file and the whole dictionary is written back
				// compactly. With config null this rewrites what was read, or "{}" for a new file.
				string json = JsonConvert.SerializeObject(userConfigurations, formatting, settings);
				srConfig.Write(json);
			}            
        }

        /// <summary>
        /// Saves the given configurations to the given file
        /// </summary>
        /// <param name="configs">configurations to save</param>
        /// <param name="filePath">the file where the configuration should be saved</param>
        public static bool SaveUserConfigs<T>(UserConfiguration[] configs, string filePath)
            where T : AbstractModuleConfiguration, new()
        {
            // Unlike SaveConfig, this never reads the existing file: afterwards the file holds
            // only the given entries. A later entry with the same UserId replaces an earlier one,
            // and null elements are skipped.
            bool retValue = false;
            try
            {

                string moduleName = string.Empty;
                Dictionary<string, AbstractModuleConfiguration> userConfigurations = new Dictionary<string, AbstractModuleConfiguration>();
                JsonSerializerSettings settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    TypeNameAssemblyFormat = FormatterAssemblyStyle.Simple,
                    MissingMemberHandling = MissingMemberHandling.Ignore,
                    Converters = { new IsoDateTimeConverter() }
                };
                Formatting formatting = Formatting.None;

                // A null configs array throws here; the catch below turns that, like any other
                // failure, into a false return.
                foreach (UserConfiguration config in configs)
                {
                    if (config != null && config.ModuleConfiguration != null)
                        moduleName = config.ModuleConfiguration.moduleName;
                    else
                    {
                        T instance = new T();
                        moduleName = instance.moduleName;
                    }

                    //replace current configuration with new one
                    if (config != null)
                        userConfigurations[config.UserId] = config.ModuleConfiguration;
                }

                //save all configs                
                using (StreamWriter srConfig = new StreamWriter(filePath))
                {
                    string json = JsonConvert.SerializeObject(userConfigurations, formatting, settings);
                    srConfig.Write(json);
                }
                // Set only after the write completes, so true means the file was rewritten.
                retValue = true;
            }
            catch { }
            return retValue;
        }
        #endregion methods
    }
}
