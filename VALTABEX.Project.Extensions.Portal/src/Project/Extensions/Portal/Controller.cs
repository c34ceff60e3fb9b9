/*
 * Hosts the portal: it reads paths and a port from the settings file, serves static content and an
 * API handled by ExtDirectStack.ApiHandler through two SimpleWebServer instances, and collects
 * docked extensions. The constructor resolves relative settings against the project's
 * configuration folder and registers the exported methods of its General logic. Start then
 * launches the servers on thread-pool threads, and Stop tears them down. Register feeds each
 * docked extension's module list and resource reader into shared lists, and
 * OnHandleEmbeddedContentDelivery answers static requests by asking those readers, latest first,
 * for the resource.
 */
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.ClassExtensions;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal.Logic;
using VALTABEX.Repository;
using ExtDirectStack.Attributes;
using ExtDirectStack.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace VALTABEX.Project.Extensions.Portal
{
    public class Controller : IDockableController, IMasterController
    {
        /// <summary>
        /// Once set through the VirtualPath setter this always starts and ends with '/'; it is
        /// empty until then.
        /// </summary>
        private string _VirtualPath = string.Empty;

        /// <summary>
        /// Readers are kept in registration order; OnHandleEmbeddedContentDelivery walks them
        /// backwards so later registrations take precedence.
        /// </summary>
        private List<LocalResourceReader> _ResourceReaderDelegates = new List<LocalResourceReader>();
        /// <summary>
        /// Keyed by the extension's Name; Register uses Add, so a second extension with the same
        /// name throws.
        /// </summary>
        private Dictionary<string, IDockableExtension> _DockableExtensions = new Dictionary<string, IDockableExtension>();
        private List<ModuleInfo> _AvailablePortalModules = new List<ModuleInfo>();

        private IBCONProject _HostingProject;

        private ExtDirectStack.ApiHandler _ApiHandler;

        private SimpleWebServer _WebServerStatic;
        private SimpleWebServer _WebServerApiFunction;

        private General _GeneralLogic;

        public string VirtualPath
        {
            get
            {
                return _VirtualPath;
            }
            set
            {
                // Rebuilds the path from its non-empty '/'-separated segments, so "portal//app"
                // becomes "/portal/app/" and an empty value becomes "/".
                string path = @"/";
                foreach (string inPath in value.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    path += inPath + @"/";
                }
                _VirtualPath = path;
            }
        }

        public string LocalResourcePath { get; set; }
        public string DefaultFile { get; set; }
        public Int32 Port { get; set; }
        /// <summary>
        /// Each docked instance is cast to IDockableController; Register rejects any other
        /// instance, so the cast succeeds for every entry.
        /// </summary>
        public IDockableController[] DockedExtensionControllers
        {
            get
            {
                return _DockableExtensions.Values.Select(dockableExtension => dockableExtension.Instance as IDockableController).ToArray();
            }
        }
        public IDockableExtension[] DockedExtensions
        {
            get
            {
                return _DockableExtensions.Values.ToArray();
            }
        }

        public ModuleInfo[] AvailableModules
        {
            get
            {
                return _AvailablePortalModules.ToArray();
            }
        }

        public Controller(IBCONProject project)
        {
            string configurationFolderPath = project.Extensions.ConfigurationFolder.FolderLocation;

            string localResPath = Properties.Settings.Default.ReadString("LocalResourcePath");
            // Settings starting with .\ or ..\ are taken relative to the configuration folder;
            // Path.Combine keeps the dots, e.g. "C:\cfg" with ".\web" gives "C:\cfg\.\web", which
            // IsInsideFolder later normalizes through Path.GetFullPath.
            if (localResPath.StartsWith(@".\") || localResPath.StartsWith(@"..\"))
            {
                localResPath = Path.Combine(configurationFolderPath, localResPath);
            }

            string virtualPath = Properties.Settings.Default.ReadString("VirtualPath");
            if (virtualPath.StartsWith(@".\") || virtualPath.StartsWith(@"..\"))
            {
                virtualPath = Path.Combine(configurationFolderPath, virtualPath);
            }

            string jsSrcPath = Properties.Settings.Default.ReadString("ExtJsSourcePath");

            _HostingProject = project;
            VirtualPath = virtualPath;
            LocalResourcePath = localResPath;
            DefaultFile = Properties.Settings.Default.ReadString("DefaultFile");
            // ReadNumber yields 0 when the Port setting is absent.
            Port = Properties.Settings.Default.ReadNumber("Port");

            _GeneralLogic = new General(_HostingProject);

            // Registers the exported methods of _GeneralLogic with ExportMethodAttribute;
            // GetExportedMethods later returns what it has discovered.
            ExportMethodAttribute.ScanForMethods<General>(_GeneralLogic);
        }

        public bool Start()
        {
            try
            {
                // The null checks let Start be called again without creating a second server; if
                // building the API server fails, the static server created earlier stays, and a
                // later Start only retries the API side.
                if (_WebServerStatic == null)
                {
                    // Both servers get the same Port with different paths: VirtualPath for
                    // content, VirtualPath + "api/" for the API endpoint. Each Start runs on a
                    // thread-pool thread, so this method returns at once.
                    _WebServerStatic = new SimpleWebServer(Port, VirtualPath, OnHandleEmbeddedContentDelivery);
                    ThreadPool.QueueUserWorkItem(_WebServerStatic.Start);
                }
                if (_WebServerApiFunction == null)
                {
                    _ApiHandler = new ExtDirectStack.ApiHandler(VirtualPath + "api/");
                    _WebServerApiFunction = new SimpleWebServer(Port, _ApiHandler.ApiEndpoint, _ApiHandler.HandleApiAccess);
                    ThreadPool.QueueUserWorkItem(_WebServerApiFunction.Start);
                }
            }
            catch
            {
                // Any exception while creating a server is reported as false instead of being
                // thrown.
                return false;
            }
            return true;
        }

        public bool Stop()
        {
            if (_WebServerStatic != null)
            {
                _WebServerStatic.Stop();
                // Nulling the fields lets a later Start create fresh servers.
                _WebServerStatic = null;
            }

            if(_WebServerApiFunction != null)
            {
                _WebServerApiFunction.Stop();
                _WebServerApiFunction = null;
            }

            foreach (IDockableExtension dockableExtension in _DockableExtensions.Values)
            {
                // The controller can appear among its own docked extensions; that entry is skipped
                // so the controller does not release itself.
                if (dockableExtension.Instance != this)
                {
                    try
                    {
                        // Exceptions from one extension's release are swallowed so the remaining
                        // extensions are still released.
                        dockableExtension.ReleaseInstance();
                    }
                    catch
                    {
                    }
                }
            }

            // Modules and resource readers collected by Register stay in their lists.
            _DockableExtensions.Clear();
            // Releases the pooled OLE DB connections as the last shutdown step.
            DbConnector.ReleaseConnectionPool();
            return true;
        }


        public void Register(IDockableExtension dockableExtension)
        {
            // Instances that do not implement IDockableController are rejected before anything is
            // recorded.
            var dockableController = dockableExtension.Instance as IDockableController;
            if (dockableController == null)
                throw new Exception("Type IDockableController expected");

            IPortalModule availableModuleLister = dockableExtension.Instance as IPortalModule;
            if (availableModuleLister != null)
            {
                _AvailablePortalModules.AddRange(availableModuleLister.GetAvailableModules());
            }

            // A null reader is allowed and simply not added, so that extension contributes no
            // static content.
            LocalResourceReader resourceReader = dockableController.GetLocalResourceReader();
            if (resourceReader != null)
            {
                _ResourceReaderDelegates.Add(resourceReader);
            }
            // Dictionary.Add throws on a duplicate Name.
            _DockableExtensions.Add(dockableExtension.Name, dockableExtension);
        }

        private bool OnHandleEmbeddedContentDelivery(HttpListenerContext context, Stream outputStream)
        {
            Stream fileStream = null;

            string rawUrl = context.Request.RawUrl;
            // A raw URL shorter than VirtualPath, such as "/portal" for "/portal/", is treated as
            // VirtualPath itself, so resourceName becomes empty and the request is redirected.
            string path = (rawUrl.Length < VirtualPath.Length) ? VirtualPath : rawUrl;
            string resourceName = HttpUtility.UrlDecode(path, Encoding.UTF8).Substring(VirtualPath.Length);
            // Empty and query-only names redirect to the default file: with VirtualPath "/portal/"
            // and DefaultFile "index.html", a request for "/portal/?x=1" gets a 301 to
            // "/portal/index.html".
            if (string.IsNullOrEmpty(resourceName) || resourceName.StartsWith("?"))
            {
                context.Response.StatusCode = 301;
                context.Response.Headers[HttpResponseHeader.Location] = _VirtualPath + DefaultFile;
                context.Response.Close();
                return true;
            }
            else if (resourceName.Contains("?"))
            {
                // Drops the query, so "js/app.js?v=2" is looked up as "js/app.js"; the URL was
                // already decoded before this split.
                resourceName = resourceName.Split('?')[0];
            }
            string contentType = string.Empty;


            // Stops at the newest reader that returns a stream; contentType goes by ref so a
            // reader can set it, and if it stays empty it is derived from the resource name.
            for (int i = _ResourceReaderDelegates.Count - 1; i >= 0; i--)
            {
                LocalResourceReader resourceReader = _ResourceReaderDelegates[i];
                fileStream = resourceReader.Invoke(resourceName, ref contentType);
                if (fileStream != null)
                {
                    if (string.IsNullOrEmpty(contentType))
                    {
                        contentType = SimpleWebServer.GetMimeTypeFromResourceName(resourceName);
                    }
                    break;
                }
            }


            if (fileStream != null)
            {
                context.Response.ContentType = contentType;
                // Limits framing of the delivered content to pages of the same origin.
                context.Response.Headers.Add("X-Frame-Options", "SAMEORIGIN");
                context.Response.StatusCode = 200;
                // Both the response output stream and the resource stream are disposed here; an
                // IOException during the copy is ignored and the response is still closed below.
                using (outputStream)
                using (fileStream)
                {
                    try
                    {
                        fileStream.CopyTo(outputStream);
                    }
                    catch (IOException)
                    {
                        // client disconnected or similar situation
                    }
                }
            }
            else
            {
                context.Response.StatusCode = 404;
            }
            // Applied to 404 responses as well as 200 ones, with expiry one hour after the current
            // UTC time.
            context.Response.SetExpiration(DateTime.UtcNow.AddMinutes(60));
            context.Response.Close();
            // True is returned on every path that completes, including a 404.
            return true;
        }

        public IExportedMethodInfo[] GetExportedMethods()
        {
            return ExportMethodAttribute.GetDiscoveredAttributes().ToArray();
        }

        /// <summary>
        /// Wraps GetLocalResource so the controller can serve as a resource source when it is
        /// registered as a docked extension.
        /// </summary>
        public LocalResourceReader GetLocalResourceReader()
        {
            return new LocalResourceReader(GetLocalResource);
        }

        private Stream GetLocalResource(string filePath, ref string mimeType)
        {
            Stream result = null;
            // Forward slashes become backslashes so a URL path like "js/app.js" maps to
            // LocalResourcePath\js\app.js.
            string path = Path.Combine(LocalResourcePath, filePath.Replace("/", "\\"));
            FileInfo fi = new FileInfo(path);
            // The file is used only if its resolved path stays under LocalResourcePath and exists;
            // a name like "../x" resolves outside and falls through to the embedded lookup.
            if (IsInsideFolder(LocalResourcePath, fi.FullName) && fi.Exists)
            {
                result = fi.OpenRead();
            }
            else
            {
                var asmEx = Assembly.GetExecutingAssembly();
                // Embedded names are the assembly name plus ".Resources." plus the path with dots,
                // e.g. "js/app.js" becomes "<assembly name>.Resources.js.app.js";
                // GetManifestResourceStream returns null when no such resource exists, which the
                // caller treats as not found.
                var resPath = asmEx.GetName().Name + ".Resources." + filePath.Replace(@"/", ".");
                result = asmEx.GetManifestResourceStream(resPath);
            }
            return result;
        }

        private static bool IsInsideFolder(string basePath, string fullPath)
        {
            // An empty base stands for the current directory.
            string baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            // The trailing separator keeps a sibling such as C:\web2\a from matching the base
            // C:\web.
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            // Both sides go through Path.GetFullPath, so "." and ".." segments are resolved before
            // the case-insensitive prefix comparison.
            return Path.GetFullPath(fullPath).StartsWith(baseFull, StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId)
        {
            return new List<AbstractModuleConfiguration>();
        }
    }
}
