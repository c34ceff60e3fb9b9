/*
 * Serves the visualization module of the portal: it sets up a resource cache on a local folder
 * taken from the settings file and hands out a reader delegate that returns cached streams with a
 * MIME type. It also creates two logic objects whose exported methods answer client calls. It
 * reads and saves per-user module configurations in a JSON file beside the assembly, stamping each
 * one with the entry point and name of the single module it offers. An event lets the host supply
 * access rights on request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Project.Extensions.Portal._60_Visualization.Logic;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Repository;
using ExtDirectStack.Attributes;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization
{
    public class Controller : Interfaces.IDockableController
    {
        private ResourceCache _ResourceCache = new ResourceCache(1024 * 1024 * 32);
        private Logic.Visualization _VisualizationLogic;

        private string _LocalResourcePath;

        private IBCONProject _HostingProject;

        private VALTABEX.Project.Extensions.Portal._60_Visualization.Logic.BacNet2ValtabexLogic _BacNet2ValtabexLogic;


        public event ReadValtabexViAccessRights OnReadViAccessRights;


        public Controller(IBCONProject project)
        {
            _HostingProject = project;

            Uri executingPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string executingDir = Uri.UnescapeDataString(Path.GetDirectoryName(executingPath.AbsolutePath));
            // When the setting is missing this is an empty string, which neither prefix matches,
            // so the path stays empty.
            string resourcePath = VALTABEX.Project.Extensions.Portal._60_Visualization.ClassExtensions.ExtensionSettings.ReadString(Properties.Settings.Default, "LocalResourcePath");

            // Only backslash-relative paths are anchored to the assembly directory, for example
            // ".\\web" becomes "<assembly dir>\\.\\web" without normalising. Absolute paths and
            // "./web" are used unchanged.
            if (resourcePath.StartsWith(".\\") || resourcePath.StartsWith("..\\"))
            {
                // relatives pfad
                resourcePath = System.IO.Path.Combine(executingDir, resourcePath);
            }

            // Assigned through the property so the resource cache receives the same path.
            LocalResourcePath = resourcePath;

            _ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();

            // Each logic object goes through ScanForMethods, which returns it typed. Visualization
            // receives this controller, while BacNet2ValtabexLogic looks up the BACnet client
            // extension in its own constructor and reports "API not loaded" from its methods when
            // that lookup fails.
            _VisualizationLogic = ExportMethodAttribute.ScanForMethods<VALTABEX.Project.Extensions.Portal._60_Visualization.Logic.Visualization>(new VALTABEX.Project.Extensions.Portal._60_Visualization.Logic.Visualization(_HostingProject, this));
            _BacNet2ValtabexLogic = ExportMethodAttribute.ScanForMethods<VALTABEX.Project.Extensions.Portal._60_Visualization.Logic.BacNet2ValtabexLogic>(new VALTABEX.Project.Extensions.Portal._60_Visualization.Logic.BacNet2ValtabexLogic(_HostingProject));
        }

        public string LocalResourcePath
        {
            get { return _LocalResourcePath; }
            set
            {
                _ResourceCache.LocalResourcePath = value;
                _LocalResourcePath = value;
            }
        }

        public Interfaces.LocalResourceReader GetLocalResourceReader()
        {
            return new Interfaces.LocalResourceReader(HandleLocalResources);
        }




        /// <summary>
        /// Looks the file up in the cache and sets the MIME type from the file name, whatever the
        /// cache returns.
        /// </summary>
        Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            Stream localResource = null;

            localResource = _ResourceCache.TryGetResource(filePath, this);

            mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);

            return localResource;
        }


        /// <summary>
        /// Liefert eine Liste von Modul-Klassen.
        /// </summary>
        /// <returns></returns>
        public ModuleInfo[] GetAvailableModules()
        {
            // Exactly one module is listed, and the configuration methods below take its entry
            // point and name from here.
            return new ModuleInfo[] { 
                new ModuleInfo(@"VALTABEX.Project.Extensions.Portal.Visualization", "de.norretor.visualization.Module")
            };
        }


        public VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfiguration[] GetUserConfigurations()
        {
            // The file is the assembly path with ".json" appended, for example ".../X.dll" becomes
            // ".../X.dll.json". The other two configuration methods build the same path, so all
            // three share one file.
            String executingPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath;
            executingPath = Uri.UnescapeDataString(executingPath);
            executingPath += @".json";

            var tmpModuleInfo = GetAvailableModules().FirstOrDefault();

            var userConfigs = VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfigurations.GetConfigurations<ModuleConfiguration>(executingPath);

            foreach (var userConfig in userConfigs)
            {
                if (userConfig != null)
                {

                    // Entry point and module name are overwritten from the module list, so stored
                    // values for these two fields never reach the caller. Null entries are left in
                    // the returned array.
                    userConfig.ModuleConfiguration.entryPoint = tmpModuleInfo.EntryPoint;
                    userConfig.ModuleConfiguration.moduleName = tmpModuleInfo.Name;
                }
            }


            return userConfigs.ToArray();
        }

        public bool SetUserConfigurations(VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfiguration[] configs)
        {
            String executingPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath;
            executingPath = Uri.UnescapeDataString(executingPath);
            executingPath += @".json";

            // Returns whatever the save reports, with no changes to the configurations before
            // writing.
            return VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, executingPath);
        }

        public IEnumerable<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            String executingPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath;
            executingPath = Uri.UnescapeDataString(executingPath);
            executingPath += @".json";

            var piModuleInfos = GetAvailableModules();
            List<AbstractModuleConfiguration> Configurations = new List<AbstractModuleConfiguration>(piModuleInfos.Length);

            // Each module triggers a lookup for the same user id, so with the one module there is
            // at most one entry. The list is empty when the user has no configuration.
            foreach (var piModuleInfo in piModuleInfos)
            {
                ModuleConfiguration configObj = VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfigurations.GetConfiguration<ModuleConfiguration>(userId, executingPath);
                if (configObj != null)
                {
                    configObj.entryPoint = piModuleInfo.EntryPoint;
                    configObj.moduleName = piModuleInfo.Name;
                    Configurations.Add(configObj);
                }
            }

            return Configurations;
        }

        /// <summary>
        /// Without a subscriber this returns null. With several handlers a multicast delegate
        /// yields only the last handler's array.
        /// </summary>
        internal Logic.ViConfig[] RaiseOnReadViAccessRights(IOperator operatorObj)
        {
            if (OnReadViAccessRights != null)
            {
                return OnReadViAccessRights(operatorObj);
            }

            return null;
        }
    }
}
