/*
 * Connects the alarm module to its hosting project. The constructor keeps the project, points a
 * resource cache sized 32 * 1024 * 1024 at this assembly, and passes a new AemLogic to
 * ExportMethodAttribute.ScanForMethods, keeping what it returns. Afterwards the portal reads files
 * through the delegate from GetLocalResourceReader and per-user settings through
 * GetUserConfiguration.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
using VALTABEX.Project.Extensions.Portal._20_Aem.Logic;
using VALTABEX.Repository;
using ExtDirectStack.Attributes;

namespace VALTABEX.Project.Extensions.Portal._20_Aem
{
    /// <summary>
    /// One controller per hosting project: serves the module's files through the resource cache,
    /// reads the users' settings from "&lt;dll path&gt;.json" and exports the alarm methods.
    /// </summary>
    public class Controller : IDockableController, IPortalModule
    {
        private ResourceCache _ResourceCache = new ResourceCache(32 * 1024 * 1024);
        private IBCONProject _HostingProject;
        private AemLogic _AemLogic;

        public Controller(IBCONProject project)
        {
            _HostingProject = project;
            // Set in the constructor, so the cache already knows this module's assembly when
            // GetLocalResourceReader hands out the reader.
            _ResourceCache.ResourceAssembly = Assembly.GetExecutingAssembly();

            _AemLogic = ExportMethodAttribute.ScanForMethods(new AemLogic(_HostingProject));
        }

        public LocalResourceReader GetLocalResourceReader()
        {
            return HandleLocalResources;
        }

        /// <summary>
        /// Matches the LocalResourceReader delegate; mimeType is set from the path even when the
        /// cache returns no stream.
        /// </summary>
        private Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            Stream resource = _ResourceCache.TryGetResource(filePath, this);
            mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);
            return resource;
        }

        public ModuleInfo[] GetAvailableModules()
        {
            return new ModuleInfo[] { new ModuleInfo("VALTABEX.Project.Extensions.Portal.Aem", "de.norretor.aem.Module") };
        }

        public IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            // Passes the single entry from GetAvailableModules and this controller, then casts
            // each result to the base configuration type.
            return UserConfigurations.GetUserConfigurations<ModuleConfiguration>(userId, GetAvailableModules(), this).Cast<AbstractModuleConfiguration>();
        }
    }
}
