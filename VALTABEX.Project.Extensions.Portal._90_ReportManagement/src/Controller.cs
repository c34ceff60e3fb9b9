/*
 * Hosts the report-management portal module. The constructor resolves the resource path from
 * settings, ensures the extension with a fixed ID has an instance, runs an embedded SQL script
 * over a pooled OleDb connection, and builds MailReportLogic through
 * ExportMethodAttribute.ScanForMethods. LoadAutoMailer runs after construction: it hands the
 * AutoMailer controller to that MailReportLogic, creates MailCreationLogic and subscribes it to
 * the static Profile.ContentCreation event. UnloadAutoMailer removes that subscription and
 * releases AutoMailer only when this controller loaded it. Local resources come from a resource
 * cache, and per-user module configurations are read from and saved to a JSON file beside the
 * assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
using System.IO;
using VALTABEX.Project.Extensions.AutoMailer;
using VALTABEX.Project.Extensions.Portal._90_ReportManagement.ClassExtensions;
using System.Data.OleDb;
using System.Data;
using ExtDirectStack.Attributes;
using ExtDirectStack.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._90_ReportManagement.Logic;

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement
{
    public class Controller : IDockableController, IPortalModule
    {
        private AutoMailer.Extension _AutoMailerExtension;
        private VALTABEX.Project.Extensions.AutoMailer.Controller _AutoMailerController;
        /// <summary>
        /// Set only when LoadAutoMailer created the AutoMailer instance itself; UnloadAutoMailer
        /// checks it to decide whether to release that instance.
        /// </summary>
        private bool _AutoMailerLoadedByMe;
        private MailReportLogic _MailReportLogic;
        private MailCreationLogic _MailCreationLogic;

        private string _LocalResourcePath;
        
        /// <summary>
        /// Backs HandleLocalResources; its LocalResourcePath follows the property setter, and the
        /// constructor sets its ResourceAssembly.
        /// </summary>
        private Repository.ResourceCache _ResourceCache = new Repository.ResourceCache(0x02000000);
        private VALTABEX.Interface.Project.IBCONProject _HostingProject;

        public string LocalResourcePath
        {
            get
            {
                return _LocalResourcePath;
            }
            set
            {
                // Setting the cache and the field together keeps them equal whenever the path is
                // assigned through this property.
                _ResourceCache.LocalResourcePath = value;
                _LocalResourcePath = value;
            }
        }

        public Controller(VALTABEX.Interface.Project.IBCONProject project)
        {
            this._HostingProject = project;

            Uri executingAssemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            // The assembly's directory as a local path, unescaped so that %20 becomes a space;
            // relative resource paths are anchored here.
            string assemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(executingAssemblyUri.AbsolutePath));

            #region local resource path handling

            string localResourcePath = VALTABEX.Project.Extensions.Portal._90_ReportManagement.Properties.Settings.Default.ReadString("LocalResourcePath");
            // Only values starting with ".\" or "..\" are treated as relative, so "..\web" with
            // base C:\ext becomes C:\ext\..\web. Absolute paths, "web" without a prefix and an
            // empty setting are used unchanged.
            if (localResourcePath.StartsWith(@".\") || localResourcePath.StartsWith(@"..\"))
                localResourcePath = Path.Combine(assemblyBasePath, localResourcePath);

            LocalResourcePath = localResourcePath;

            #endregion

            _ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();

            // Looks up the extension with this ID and, if it has no instance yet, loads one with
            // the hosting project before the database step runs.
            VALTABEX.Interface.Project.Extensions.IBCONExtension coreExtension = _HostingProject.Extensions.GetExtension("9dde2201-1387-4a6b-b853-611ae0875297");
            if (coreExtension.Instance == null)
                coreExtension.LoadInstance(project);

            var dummy = coreExtension.Instance;

            //configure database
            using (OleDbConnection CONN = DbConnector.PooledOpenConnection)
            {
                // The script runs only when the pooled connection reports Open; otherwise this
                // step is skipped and construction continues.
                if (CONN.State == ConnectionState.Open)
                {
                    using (OleDbCommand cmd = CONN.CreateCommand())
                    {
                        // The resource name is built from this class's namespace plus
                        // ".SqlScripts.AutoReports.sql", so the namespace and the embedded file's
                        // location must stay in step.
                        Stream SqlScriptStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + @".SqlScripts.AutoReports.sql");
                        TextReader SqlScriptReader = new StreamReader(SqlScriptStream);
                        string sql = SqlScriptReader.ReadToEnd();
                        cmd.CommandText = sql;
                        // The whole script is sent as a single command text.
                        cmd.ExecuteNonQuery();
                    }
                }

                CONN.Close();
            }

            // AutoMailerController on this object stays unset until LoadAutoMailer assigns it.
            _MailReportLogic = ExportMethodAttribute.ScanForMethods<MailReportLogic>(new MailReportLogic(_HostingProject));
        }

        public bool LoadAutoMailer()
        {
            bool retVal = false;

            if (_AutoMailerExtension == null)
            {
                ExtDirectStack.DebugHandler.Cle("Loading VALTABEX.Project.Extensions.AutoMailer as Dependency of VALTABEX.Project.Extensions.Portal._90.ReportManagement", System.Diagnostics.EventLogEntryType.Information);

                // AutoMailer is found by its fixed ID; if it is not registered, nothing is loaded
                // and the method reports failure.
                VALTABEX.Interface.Project.Extensions.IBCONExtension _ExtensionAutoMailer = _HostingProject.Extensions.GetExtension("ea30b008-f6a8-4a3a-8ddf-dce1d323f765");
                if(_ExtensionAutoMailer != null)
                    _AutoMailerExtension = _ExtensionAutoMailer.AsType<VALTABEX.Project.Extensions.AutoMailer.Extension>();

                if (_ExtensionAutoMailer != null)
                {
                    //if the extension is not loaded yet we have to load it ourself
                    //and are required to release it ourself
                    if (_ExtensionAutoMailer.Instance == null)
                    {
                        _ExtensionAutoMailer.LoadInstance(_HostingProject);
                        // Records ownership so that UnloadAutoMailer releases only an instance
                        // that this controller created.
                        _AutoMailerLoadedByMe = true;
                    }

                    // Instance is checked again because LoadInstance may leave it null, and then
                    // the failure path below runs.
                    if (_ExtensionAutoMailer.Instance != null)
                    {
                        _AutoMailerController = _ExtensionAutoMailer.Instance.AsType<VALTABEX.Project.Extensions.AutoMailer.Controller>();
                        // Depends on _MailReportLogic having been built in the constructor.
                        _MailReportLogic.AutoMailerController = _AutoMailerController;
                        _MailCreationLogic = new MailCreationLogic(_HostingProject, _AutoMailerController);

                        // The event is static, so the handler stays subscribed after this
                        // controller is gone unless UnloadAutoMailer is called.
                        AutoMailer.Profile.ContentCreation += new ContentCreationEvent(_MailCreationLogic.Profile_ContentCreation);

                        retVal = true;
                    }
                }
            }

            if (retVal)
                ExtDirectStack.DebugHandler.Cle("VALTABEX.Project.Extensions.AutoMailer successfully loaded", System.Diagnostics.EventLogEntryType.Information);
            else
            {
                ExtDirectStack.DebugHandler.Cle("VALTABEX.Project.Extensions.AutoMailer NOT loaded!", System.Diagnostics.EventLogEntryType.Error);
                // Clearing both references on failure makes UnloadAutoMailer skip the
                // unsubscription.
                _AutoMailerController = null;
                _AutoMailerExtension = null;
            }

            return retVal;
        }

        public bool UnloadAutoMailer()
        {
            bool retVal = false;

            // A new delegate for the same target and method compares equal to the one added, so
            // this removes the earlier subscription.
            if (_AutoMailerController != null)
                AutoMailer.Profile.ContentCreation -= new ContentCreationEvent(_MailCreationLogic.Profile_ContentCreation);

            // Returns true only when this controller loaded AutoMailer and ReleaseInstance
            // succeeds; a successful unsubscription alone still returns false.
            if (_AutoMailerLoadedByMe)
                retVal = _AutoMailerExtension.ReleaseInstance();

            return retVal;
        }

        #region IDockableController Members

        public LocalResourceReader GetLocalResourceReader()
        {
            return new LocalResourceReader(HandleLocalResources);
        }

        #endregion
        
        private System.IO.Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            System.IO.Stream retVal = null;

            // The MIME type is derived from the file path alone, whatever the cache lookup
            // returned.
            retVal = _ResourceCache.TryGetResource(filePath, this);
            mimeType = Repository.SimpleWebServer.GetMimeTypeFromResourceName(filePath);

            return retVal;
        }
        
        #region IPortalModule Members

        public ModuleInfo[] GetAvailableModules()
        {
            List<ModuleInfo> retVal = new List<ModuleInfo>();

            // Exactly one module is offered, giving its name and entry point.
            retVal.Add(new ModuleInfo("VALTABEX.Project.Extensions.Portal.ReportManagement", "de.norretor.reportManagement.Module"));

            return retVal.ToArray();
        }

        public VALTABEX.Project.Extensions.Portal._00_Core.Configuration.UserConfiguration[] GetUserConfigurations()
        {
            Uri executingAssemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string configFile = Uri.UnescapeDataString(executingAssemblyUri.AbsolutePath);
            // The file is the assembly's full local path plus ".json", so C:\ext\X.dll uses
            // C:\ext\X.dll.json; all three configuration methods build the same path.
            configFile += @".json";

            var firstModule = GetAvailableModules().FirstOrDefault();
            var configs = UserConfigurations.GetConfigurations<ModuleConfiguration>(configFile);

            // Null entries are skipped but stay in the returned array; every other entry has its
            // entry point and name overwritten from the single module, whatever the file stored.
            foreach(var config in configs)
            {
                if(config != null)
                {
                    config.ModuleConfiguration.entryPoint = firstModule.EntryPoint;
                    config.ModuleConfiguration.moduleName = firstModule.Name;
                }
            }

            return configs.ToArray();
        }

        public bool SetUserConfigurations(UserConfiguration[] configs)
        {
            Uri executingAssemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string configFile = Uri.UnescapeDataString(executingAssemblyUri.AbsolutePath);
            configFile += @".json";

            // The result is whatever the save call returns.
            return UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, configFile);
        }

        public IEnumerable<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            Uri executingAssemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string configFile = Uri.UnescapeDataString(executingAssemblyUri.AbsolutePath);
            configFile += @".json";

            ModuleInfo[] modules = this.GetAvailableModules();
            List<Project.Extensions.Portal.Configuration.AbstractModuleConfiguration> retVal = new List<VALTABEX.Project.Extensions.Portal.Configuration.AbstractModuleConfiguration>(modules.Length);
            // There is one lookup per module, with the same user and file; a user with no
            // configuration contributes nothing, so the list can be empty.
            foreach (ModuleInfo mod in modules)
            {
                ModuleConfiguration config = UserConfigurations.GetConfiguration<ModuleConfiguration>(userId, configFile);
                if (config != null)
                {
                    config.entryPoint = mod.EntryPoint;
                    config.moduleName = mod.Name;

                    retVal.Add(config);
                }
            }

            return retVal;
        }

        #endregion
    }
}
