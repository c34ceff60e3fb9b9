using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Repository;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._30_UserContent.ClassExtensions;

namespace VALTABEX.Project.Extensions.Portal._30_UserContent
{
    /// <summary>
    /// There is one controller per hosting project. It serves local or embedded files through the
    /// resource cache and keeps per-user settings in "&lt;dll path&gt;.json" beside the assembly.
    /// </summary>
    public class Controller : IDockableController, IPortalModule
    {
        /// <summary>
        /// Der Pfad zu den lokalen Ressourcen. Ein kompletter Pfad ist nicht notwendig, es genügt ein Pfad, der von der Projektdatei aus angegeben ist.
        /// Soll eine Datei bereitgestellt werden, so muss sie mit diesem Pfad in der URL anfangen gefolgt von dem Namen der Datei.
        /// Bsp.: http://host:port/old/lokalerPfad/bild.png
        /// </summary>
        public string LocalResourcePath
        {
            get { return _LocalResourcePath; }
            set
            {
                // The cache is what resolves requested files, so it has to receive every new path
                // along with the field.
                _ResourceCache.LocalResourcePath = value;
                _LocalResourcePath = value;
            }
        }
        ResourceCache _ResourceCache = new ResourceCache(32 * 1024 * 1024);
        string _LocalResourcePath = null;
        /// <summary>
        /// Das Projekt, in dem diese Instanz betrieben wird.
        /// </summary>
        IBCONProject _HostingProject;

        #region Constructor
        /// <summary>
        /// Erstellt eine neue Instanz des Portalmoduls UserContent.
        /// </summary>
        /// <param name="project">Projekt, das diese Instanz besitzt.</param>
        public Controller(IBCONProject project)
        {
            _HostingProject = project;
            // EscapedCodeBase is a file URI, and AbsolutePath keeps percent escapes. Unescaping
            // turns "%20" back into a space, which gives a usable directory path.
            Uri baseUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string dllDirectoryPath = Uri.UnescapeDataString(Path.GetDirectoryName(baseUri.AbsolutePath));
            string localPath = Properties.Settings.Default.ReadString("LocalResourcePath");
            // Only paths starting with ".\" or "..\" are anchored at the DLL directory.
            // Forward-slash forms, bare names and an empty setting are passed on unchanged.
            if (localPath.StartsWith(@".\") || localPath.StartsWith(@"..\"))
            {
                localPath = Path.Combine(dllDirectoryPath, localPath);
            }
            LocalResourcePath = localPath;
            // This lets the cache fall back to resources embedded in this assembly.
            _ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();
        }
        #endregion  
        /// <summary>
        /// Gibt eine weitere Funktion an, die Ressourcen für neue Dateien bereitstellt.
        /// </summary>
        /// <returns>Einen LocalResourceReader auf diese Controller-Instanz</returns>
        public LocalResourceReader GetLocalResourceReader()
        {
            // The method group becomes a LocalResourceReader delegate bound to this instance.
            return HandleLocalResources;
        }

        #region Handle Requests
        /// <summary>
        /// Eine Funktion, die nach einer übergebenen Datei sucht.
        /// </summary>
        /// <param name="filePath">Eine nicht null oder leere Zeckenfolge, welche die Verbindung von der angefragten URL zum lokalen Dateipfad enthält.</param>
        /// <param name="mimeType">Auswertungsparameter</param>
        /// <returns>Null oder einen Stream</returns>
        private Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            Stream retStream = null;
            retStream = _ResourceCache.TryGetResource(filePath, this);

            // The MIME type is set from the name even when nothing was found, so callers must
            // check the returned stream for null.
            mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);

            return retStream;
        }
        #endregion
        #region IPortalModule Members

        /// <summary>
        /// Gibt ein Array von dem Controller zur Verfügung stehenden Modulen zurück. Ein Modul stellt die Schnittstelle zum Kommunizieren mit der Webschnittstelle dar.
        /// </summary>
        /// <returns>Array aus ModulInfo Objekten.</returns>
        public ModuleInfo[] GetAvailableModules()
        {
            ModuleInfo mInf = new ModuleInfo("VALTABEX.Project.Extensions.Portal.UserContent", "de.norretor.userContent.Module");
            return new ModuleInfo[] { mInf };
        }

        /// <summary>
        /// Gibt die Konfigurationen aller Nutzer dieses Portalmoduls zurück.
        /// </summary>
        /// <returns>Erstellt eine Liste aller Nutzer, die Konfigurationsdaten zu diesem Modul besitzen.</returns>
        public UserConfiguration[] GetUserConfigurations()
        {
            // The path is "<dll path>.json", for example "C:/Ext/UserContent.dll.json". The three
            // configuration methods build it the same way; if they differed, reads and writes
            // would use different files.
            string configFilePath = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            configFilePath += ".json";

            // Only one module is returned, so this is that module. Its name and entry point
            // replace whatever the file held.
            ModuleInfo modInfo = GetAvailableModules().FirstOrDefault();

            List<UserConfiguration> configs = UserConfigurations.GetConfigurations<ModuleConfiguration>(configFilePath);
            foreach (var conf in configs)
            {
                // Null entries stay in the returned array; they are just not patched.
                if (conf != null)
                {
                    conf.ModuleConfiguration.entryPoint = modInfo.EntryPoint;
                    conf.ModuleConfiguration.moduleName = modInfo.Name;
                }
            }
            return configs.ToArray();
        }

        /// <summary>
        /// Speichert alle Konfigurationen unter der JSON-Struktur.
        /// </summary>
        /// <param name="configs">Ein Array von <see cref="UserConfiguration"/> Objekten.</param>
        /// <returns>True falls das schreiben erfolgreich ist, False falls nicht.</returns>
        public bool SetUserConfigurations(UserConfiguration[] configs)
        {
            string configFilePath = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            configFilePath += ".json";
            return UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, configFilePath);
        }

        /// <summary>
        /// Gibt die Konfiguration eines einzelnen Nutzers zurück.
        /// </summary>
        /// <param name="userId">Nimmt die Nutzer-ID entgegen.</param>
        /// <returns>Gibt eine Liste von Konfigurationen zurück welche dem Nutzer zur Verfügung stehen.</returns>
        public IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            string configFilePath = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            configFilePath += ".json";

            var avaliableModules = GetAvailableModules();
            List<AbstractModuleConfiguration> configList = new List<AbstractModuleConfiguration>(avaliableModules.Length);
            foreach (var mod in avaliableModules)
            {
                // The lookup ignores the module, so each iteration reads the same user. An unknown
                // user gives null and therefore an empty list.
                ModuleConfiguration moduleConfig = UserConfigurations.GetConfiguration<ModuleConfiguration>(userId, configFilePath);
                if (moduleConfig != null)
                {
                    moduleConfig.entryPoint = mod.EntryPoint;
                    moduleConfig.moduleName = mod.Name;
                    configList.Add(moduleConfig);
                }
            }
            return configList;
        }
        #endregion
    }
}
