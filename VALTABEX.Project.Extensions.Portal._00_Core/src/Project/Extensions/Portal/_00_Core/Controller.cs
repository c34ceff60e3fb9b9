/*
 * Sets up the portal core controller for a hosting project. The constructor resolves the local
 * resource folders from the settings, makes a resource cache over this assembly's embedded
 * resources plus those folders, and resolves the virtual file system root. It then creates the
 * logic objects and calls ScanForMethods on each. Local resource requests go through the delegate
 * from GetLocalResourceReader, which looks the path up in the cache and derives the MIME type from
 * the name. As a portal module it offers no modules and no user configurations.
 */
#region Using

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;
using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
using VALTABEX.Project.Extensions.Portal._00_Core.Logic;
using VALTABEX.Project.Extensions.Portal._00_Core.Properties;
using VALTABEX.Repository;

using ExtDirectStack.Attributes;
#endregion

namespace VALTABEX.Project.Extensions.Portal._00_Core
{
    public class Controller : IDockableController, IPortalModule
    {
        #region Fields

        private ResourceCache _ResourceCache;
        private GlobalLogic _GlobalLogic;
        private AuthenticationLogic _AuthLogic;
        private FileSystemLogic _FileSystemLogic;
        private DataPointLogic _DataPointLogic;
        private LocaleLogic _LocaleLogic;
        private LocationLogic _LocationLogic;
        private string _VirtualFileSystemRoot;
        private IBCONProject _HostingProject;

        #endregion
        #region Properties

        public string[] LocalResourcePaths { get; set; }

        /// <summary>
        /// Relative values are resolved against the extensions' configuration folder and then made
        /// absolute, so ".." segments are collapsed; for example "vfs" becomes
        /// "&lt;ConfigurationFolder&gt;\vfs". The setter reads _HostingProject, which must already
        /// be set.
        /// </summary>
        public string VirtualFileSystemRoot
        {
            get { return _VirtualFileSystemRoot; }
            set
            {
                string path = value;
                // a relative path is resolved against the configuration folder of the extensions
                if (!Path.IsPathRooted(path))
                {
                    path = Path.Combine(_HostingProject.Extensions.ConfigurationFolder.FolderLocation, path);
                }
                _VirtualFileSystemRoot = Path.GetFullPath(path);
            }
        }

        #endregion Properties

        #region "CTor"

        /// <summary>
        /// Standard-Constructor. 
        /// <remarks>
        ///     Reads the local resource paths and the root of the virtual file system from the settings.
        ///     Creates the Business - Logic - objects for the Ext. Direct
        ///     Registers the instances of the controllers.
        /// </remarks>
        /// </summary>
        /// <param name="project">the hosting project</param>
        public Controller(IBCONProject project)
        {
            // Must come before the VirtualFileSystemRoot assignment below, because its setter
            // reads _HostingProject.
            _HostingProject = project;
            Uri codeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            // The directory of this assembly, unescaped so that characters such as spaces match
            // the file system.
            String basePath = Uri.UnescapeDataString(Path.GetDirectoryName(codeBase.AbsolutePath));
            string[] allPaths = ExtensionSettings.ReadStringArray(Settings.Default, "LocalResourcePaths");
            for (int i = 0; i < allPaths.Length; i++)
            {
                string strPath = allPaths[i];
                // Only entries beginning with ".\" or "..\" are joined to the assembly folder,
                // without normalizing, so "..\web" becomes "<basePath>\..\web"; other relative
                // entries such as "web" stay as they are.
                if (strPath.StartsWith(@".\") || strPath.StartsWith(@"..\"))
                {
                    strPath = Path.Combine(basePath, strPath);
                    allPaths[i] = strPath;
                }
            }
            // The cache is built with a limit of 32 * 1024 * 1024 and reads embedded resources
            // from this assembly; the folders added next are consulted as additional local paths.
            _ResourceCache = new ResourceCache(32 * 1024 * 1024)
            {
                ResourceAssembly = Assembly.GetExecutingAssembly()
            };
            _ResourceCache.AdditionalLocalResourcePaths.AddRange(allPaths);        
            LocalResourcePaths = allPaths;
            VirtualFileSystemRoot = ExtensionSettings.ReadString(Settings.Default, "VirtualFileSystemRoot");

            // Business Logic
            _GlobalLogic = new GlobalLogic(_HostingProject, this);
            _AuthLogic   = new AuthenticationLogic(_HostingProject);
            _FileSystemLogic = new FileSystemLogic(_HostingProject, this);
            _DataPointLogic = new DataPointLogic(_HostingProject, this);
            _LocaleLogic = new LocaleLogic(_HostingProject, this);
            // The result of ScanForMethods is what gets stored here, so LocationLogic is scanned
            // at creation rather than with the others below.
            _LocationLogic = new LocationLogic(_HostingProject).ScanForMethods();


      
            _GlobalLogic.ScanForMethods();
            _AuthLogic.ScanForMethods();
            _FileSystemLogic.ScanForMethods();
            _DataPointLogic.ScanForMethods();
            _LocaleLogic.ScanForMethods();
        }

        #endregion "CTor"

   
        public LocalResourceReader GetLocalResourceReader()
        {
            return HandleLocalResources;
        }
        /// <summary>
        /// The stream can be null when the cache has no resource for the path.
        /// </summary>
        private Stream HandleLocalResources(string filePath, ref string mimeType)
        {
            Stream retStream = null;         
            if (retStream == null)
            {
                retStream = _ResourceCache.TryGetResource(filePath,this );
            }
            // The MIME type is derived from the file name even when no stream was found.
            mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);
            return retStream;
        }

        #region IPortalModule Members

        public ModuleInfo[] GetAvailableModules()
        {
            // no default-modules
            return new ModuleInfo[] { };
        }

        /// <summary>
        /// Returns null rather than an empty sequence, so callers have to handle null.
        /// </summary>
        public IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            // No default modules
            return null;
        }

        #endregion
    }
}
