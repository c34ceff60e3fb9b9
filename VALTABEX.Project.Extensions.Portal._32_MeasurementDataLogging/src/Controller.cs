/*
 * Hosts the measurement data logging module inside the portal: it serves local web resources
 * through a cache, reports the module and its per-user configurations, and holds the history
 * logic. The constructor reads the resource path setting, hands it to the resource cache and then
 * builds the history logic with a back-reference, so that logic can raise datapoint update
 * requests through this controller's event. User configurations are loaded from and saved to a
 * JSON file next to the assembly.
 */
namespace VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging
{
    using VALTABEX.Interface.Project;
    using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
    using VALTABEX.Project.Extensions.Portal.Interfaces;
    using VALTABEX.Repository;
    using ExtDirectStack.Attributes;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public delegate void UpdateDatapointWithTimestampRequest(string datapointId,DateTime timestamp, double value, out bool success);

    public class Controller : IDockableController, IPortalModule
    {
        public event UpdateDatapointWithTimestampRequest OnUpdateDatapointWithTimestampRequest;

        #region Members
        private Logic.HistoryLogic _HistoryLogic;
        private string _LocalResourcePath;
        private IBCONProject _HostingProject;
        #endregion

        public string LocalResourcePath
        {
            get
            {
                return this._LocalResourcePath;
            }
            set
            {
                // The cache is updated first, so it must already exist here; the field initializer
                // below runs before the constructor body, which is the first caller of this
                // setter.
                this._ResourceCache.LocalResourcePath = value;
                this._LocalResourcePath = value;
            }
        }

        private ResourceCache _ResourceCache = new ResourceCache(32 * 1024 * 1024);

        public Controller(IBCONProject project)
        {
            this._HostingProject = project;

            Uri assemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            String assemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(assemblyUri.AbsolutePath));

            String extensionResourcePath = ClassExtensions.ExtensionSettings.ReadString(Properties.Settings.Default, "LocalResourcePath");
            // Only paths starting with .\ or ..\ are made relative to the assembly directory, e.g.
            // ..\www under C:\ext becomes C:\ext\..\www; absolute paths and other forms pass
            // through unchanged.
            if (extensionResourcePath.StartsWith(@".\") || extensionResourcePath.StartsWith(@"..\"))
                extensionResourcePath = Path.Combine(assemblyBasePath, extensionResourcePath);
            this.LocalResourcePath = extensionResourcePath;

            this._ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();

            // The logic gets this controller as its host, and the value returned by ScanForMethods
            // for the new instance is what is kept.
            this._HistoryLogic = ExportMethodAttribute.ScanForMethods<Logic.HistoryLogic>(new Logic.HistoryLogic(project, this));
        }

        public Interfaces.LocalResourceReader GetLocalResourceReader()
        {
            return new LocalResourceReader(this.HandleLocalResources);
        }

        private System.IO.Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            System.IO.Stream result = null;

            result = this._ResourceCache.TryGetResource(filePath, this);
            // The MIME type is set from the file name even when the cache returns null for a
            // missing resource.
            mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);

            return result;
        }

        public ModuleInfo[] GetAvailableModules()
        {

            return new ModuleInfo[] { 
                new ModuleInfo("VALTABEX.Project.Extensions.Portal.MeasurementDataLogging" , "de.norretor.measurementDataLogging.Module")
            };
        }



        public _00_Core.Configuration.UserConfiguration[] GetUserConfigurations()
        {
            Uri assemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);

            // The file is the assembly file path plus .json, e.g. C:\ext\Module.dll gives
            // C:\ext\Module.dll.json; SetUserConfigurations writes to the same path.
            String userConfigPath = Uri.UnescapeDataString(assemblyUri.AbsolutePath);
            userConfigPath += ".json";

            ModuleInfo module = this.GetAvailableModules().FirstOrDefault();

            var configurations = UserConfigurations.GetConfigurations<ModuleConfiguration>(userConfigPath);
            foreach (var conf in configurations)
            {
                if (conf != null)
                {
                    // The stored entry point and module name are overwritten with those of the
                    // single module listed above, so the JSON values for them never take effect.
                    conf.ModuleConfiguration.entryPoint = module.EntryPoint;
                    conf.ModuleConfiguration.moduleName = module.Name;
                }
            }

            return configurations.ToArray();
        }

        #region SetUserConfigurations
        public bool SetUserConfigurations(UserConfiguration[] configs)
        {
            Uri assemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);

            string userConfigPath = Uri.UnescapeDataString(assemblyUri.AbsolutePath);
            userConfigPath += ".json";

            return UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, userConfigPath);
        }
        #endregion

        #region GetUserConfiguration
        public IEnumerable<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            return UserConfigurations.GetUserConfigurations<ModuleConfiguration>(userId, this.GetAvailableModules(), this).Cast<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration>();
        }
        #endregion

        internal bool RequestForDatapointUpdate(string datapointId, DateTime timestamp, double value)
        {
            // Returns false when no handler is attached; with several handlers, the out value of
            // the last one invoked wins.
            bool success = false;
            if (this.OnUpdateDatapointWithTimestampRequest != null)
                this.OnUpdateDatapointWithTimestampRequest(datapointId, timestamp, value, out success);

            return success;
        }
    }
}
