/*
 * Module controller the portal host talks to: it serves local resources from a cache, lists this
 * module, and loads and saves per-user module configurations. The constructor resolves the local
 * resource folder from the "LocalResourcePath" setting relative to the assembly folder. It points
 * the resource cache at that folder and at this assembly, and creates the AppCenterLogic that
 * carries the exported remote method. Configurations live in a JSON file beside the assembly,
 * named after the assembly file with ".json" appended.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using ExtDirectStack.Attributes;

using VALTABEX.Interface;
using VALTABEX.Interface.Project;

using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._999_AppCenter.Logic;
using VALTABEX.Project.Extensions.Portal._999_AppCenter.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._00_Core;
using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter
{
    public class Controller : IDockableController, IPortalModule
    {
        private AppCenterLogic _AppCenterLogic;

        private string _LocalResourcePath;
        public string LocalResourcePath
        {
            get
            {
                return _LocalResourcePath;
            }
            set
            {
                // The setter forwards the path to the resource cache as well, so both always hold
                // the same folder.
                _ResourceCache.LocalResourcePath = value;
                _LocalResourcePath = value;
            }
        }
        /// <summary>
        /// The cache is sized 32 * 1024 * 1024 = 33,554,432 bytes. This field initializer runs
        /// before the constructor body, so the cache already exists when the constructor assigns
        /// LocalResourcePath.
        /// </summary>
        private VALTABEX.Repository.ResourceCache _ResourceCache = new VALTABEX.Repository.ResourceCache(32 * 1024 * 1024);
        private IBCONProject _HostingProject;

        public Controller(VALTABEX.Interface.Project.IBCONProject project)
        {
            _HostingProject = project;
            Uri thisAssemblyLocation = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            String startPath = Uri.UnescapeDataString(System.IO.Path.GetDirectoryName(thisAssemblyLocation.AbsolutePath));

            String relLocalResPath = global::VALTABEX.Project.Extensions.Portal._999_AppCenter.Properties.Settings.Default.ReadString("LocalResourcePath");
            // Only paths starting with ".\" or "..\" are combined with the assembly folder, so
            // "..\Web" with the assembly in C:\Ext becomes C:\Ext\..\Web. Any other value is used
            // unchanged.
            if (relLocalResPath.StartsWith(".\\") || relLocalResPath.StartsWith("..\\"))
            {
                relLocalResPath = Path.Combine(startPath, relLocalResPath);
            }

            LocalResourcePath = relLocalResPath;

            _ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();

            // The controller keeps the instance returned by ScanForMethods, not the one passed in.
            this._AppCenterLogic = ExportMethodAttribute.ScanForMethods(new AppCenterLogic(this._HostingProject));
        }

        #region LocalResourceReader GetLocalResourceReader
        public LocalResourceReader GetLocalResourceReader()
	    {
            return new LocalResourceReader(this.HandleLocalResources);
	    }
        private Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            Stream resourceStream = null;
            // The stream can be null when the cache has no such resource. The MIME type is still
            // derived from the file name either way.
            resourceStream = this._ResourceCache.TryGetResource(filePath, this);
            mimeType = VALTABEX.Repository.SimpleWebServer.GetMimeTypeFromResourceName(filePath);

            return resourceStream;
        }
        #endregion

        public ModuleInfo[] GetAvailableModules()
        {
            return new ModuleInfo[]{new ModuleInfo("VALTABEX.Project.Extensions.Portal.AppCenter", "de.norretor.appCenter.Module")};
        }

        public VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfiguration[] GetUserConfigurations()
        {
            string configPath = Uri.UnescapeDataString(
                new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            configPath += ".json";

            // The single module listed by GetAvailableModules supplies the entry point and name
            // written onto every non-null loaded configuration.
            ModuleInfo moduleInfo = GetAvailableModules().FirstOrDefault();

            List<UserConfiguration> configurations = UserConfigurations.GetConfigurations<ModuleConfiguration>(configPath);
            foreach (var conf in configurations)
            {
                if (null != conf)
                {
                    conf.ModuleConfiguration.entryPoint = moduleInfo.EntryPoint;
                    conf.ModuleConfiguration.moduleName = moduleInfo.Name;
                }
            }
            return configurations.ToArray();
        }

        public bool SetUserConfigurations(UserConfiguration[] configs)
        {
            string configPath = Uri.UnescapeDataString(
                new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
            configPath += ".json";

            return UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, configPath);
        }

        public IEnumerable<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration>
            GetUserConfiguration(string userId)
        {
            return UserConfigurations.GetUserConfigurations<ModuleConfiguration>(
                userId, this.GetAvailableModules(), this).Cast<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration>();
        }
    }
}
