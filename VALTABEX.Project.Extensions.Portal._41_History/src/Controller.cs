/*
 * Drives the History portal module: it creates the HistoryLogic for the hosting project, serves
 * local web resources through a ResourceCache, and stores per-user module settings in a JSON file
 * beside the assembly. The constructor must set the hosting project before LocalResourcePath,
 * because the path setter resolves relative paths against the project's configuration folder.
 * GetLocalResourceReader hands out HandleLocalResources as the delegate that is called for each
 * requested file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal._41_History.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._41_History.Logic;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Repository;
using ExtDirectStack.Attributes;
using Reg = VALTABEX.Project.Extensions.Portal._41_History.Properties.Settings;

namespace VALTABEX.Project.Extensions.Portal._41_History {
    public class Controller : IDockableController, IPortalModule {

        #region IDockableController Member
        private ResourceCache _ResourceCache = new ResourceCache(1024 * 1024 * 32);
        private IBCONProject _HostingProject;
        private string _LocalResourcePath; // absoluter Wert!
        /// <summary>
        /// Lokaler Ressourcen-Pfad
        /// </summary>
        public string LocalResourcePath {
            get {
                return this._LocalResourcePath;
            }
            // Relative values are anchored at the hosting project's configuration folder, so "web"
            // becomes <configuration folder>\web. The cache and the field always receive the same
            // absolute value.
            set {
                string absValue = value;
                if (!Path.IsPathRooted(value)) {
                    absValue = Path.Combine(_HostingProject.Extensions.ConfigurationFolder.FolderLocation, value);
                }
                this._ResourceCache.LocalResourcePath = absValue;
                _LocalResourcePath = absValue;
            }
        }
        #endregion

        private HistoryLogic _HistoryLogic;

        public Controller(IBCONProject project) {
            this._HostingProject = project;
            Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase);
            string path = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));

            string initialPath = Reg.Default.ReadString("LocalResourcePath");            
            // Paths starting with .\ or ..\ are taken relative to the assembly's directory
            // instead. Other relative values, including the empty string from a missing setting,
            // fall through to the setter and end up under the configuration folder; an empty value
            // resolves to the folder itself.
            if (initialPath.StartsWith(@".\") || initialPath.StartsWith(@"..\")) {
                initialPath = Path.Combine(path, initialPath);
            }
            this.LocalResourcePath = initialPath;

            this._ResourceCache.ResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();

            // HistoryLogic instanziieren
            this._HistoryLogic = new HistoryLogic(_HostingProject);
            ExtDirectStack.Attributes.ExportMethodAttribute.ScanForMethods(this._HistoryLogic);
        }

        public LocalResourceReader GetLocalResourceReader() {
            return HandleLocalResources;
        }

        public IEnumerable<Configuration.AbstractModuleConfiguration> GetUserConfiguration(string userId) {
            // The default configuration lives at the assembly's file path plus .json, as in
            // <assembly>.dll.json, and SetUserConfigurations writes to the same path.
            string defaultConfigFile = Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            defaultConfigFile += ".json";
            
            // liste der beinhalteten module aufrufen...
            ModuleInfo[] HistoryModules = GetAvailableModules();
            List<AbstractModuleConfiguration> ret = new List<AbstractModuleConfiguration>(HistoryModules.Length);
            foreach (ModuleInfo mod in HistoryModules) {
                // The lookup depends only on userId and the file, so every module gets the same
                // stored settings with its own entry point and name written in. A null result
                // skips the module.
                var configentry = Portal._00_Core.Configuration.UserConfigurations.GetConfiguration<ModuleConfiguration>(userId, defaultConfigFile);
                if (configentry != null) {
                    configentry.entryPoint = mod.EntryPoint;
                    configentry.moduleName = mod.Name;
                    ret.Add(configentry);
                }
            }
            return ret;
        }


        public bool SetUserConfigurations(Portal._00_Core.Configuration.UserConfiguration[] configs) {
            string defaultConfigFile = Uri.UnescapeDataString(new Uri(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            defaultConfigFile += ".json";
            return Portal._00_Core.Configuration.UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, defaultConfigFile);
        }

        public ModuleInfo[] GetAvailableModules() {
            return new ModuleInfo[] {
                new ModuleInfo("VALTABEX.Project.Extensions.Portal.History", "de.norretor.history.Module")
            };
        }

        private Stream HandleLocalResources(string filePath, ref string mimeType) {
            Stream returnStream = null;
            returnStream = this._ResourceCache.TryGetResource(filePath, this);
            // The MIME type is set from the file name even when the cache returns null, so callers
            // must check the stream.
            mimeType = VALTABEX.Repository.SimpleWebServer.GetMimeTypeFromResourceName(filePath);
            return returnStream;
        }

    }
}
