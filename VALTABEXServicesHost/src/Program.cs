/*
 * Runs one project in the server role from the command line. Main takes the folder from the first
 * argument and the port, server location and client limit from the application settings. It loads
 * the project given by ID, or else the first one in the folder, creating one if there is none, and
 * initialises it. It then tells the extensions about each stage, starts the project, activates the
 * web sites marked active, waits for Ctrl+C or end of input, and undoes these steps in reverse
 * order. Exit code 2 means bad arguments, 1 a failed initialisation, and 0 a normal stop.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Static;
using VALTABEX.Project;

namespace VALTABEX.Services.Host
{
    /// <summary>
    /// Starts the server: runs a project of a configuration folder in the server role until it is
    /// stopped with Ctrl+C or the end of the input.
    /// Usage: VALTABEX.Services.Host.exe &lt;configuration folder&gt; [project ID]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] Arguments)
        {
            // A missing or nonexistent folder gives exit code 2 before any setting is read.
            if (Arguments.Length < 1 || !Directory.Exists(Arguments[0]))
            {
                Console.Error.WriteLine("Usage: VALTABEX.Services.Host.exe <configuration folder> [project ID]");
                return 2;
            }
            DebugEngine.State = true;
            DebugEngine.ExternalHandler = true;
            DebugEngine.DebugMessageHandler = (Message, EntryType) => Console.WriteLine(EntryType + ": " + Message);

            string ConfigurationStore = Path.GetFullPath(Arguments[0]);
            string ServerLocation = ConfigurationManager.AppSettings["ServerLocation"];
            // int.Parse throws when a setting is absent or is not a number, which ends the process
            // before any project is loaded.
            Config.TcpMessagingPort = int.Parse(ConfigurationManager.AppSettings["TcpMessagingPort"]);
            int MaximumClientCount = int.Parse(ConfigurationManager.AppSettings["MaximumClientCount"]);

            VALTABEXProjects Projects = new VALTABEXProjects(ConfigurationStore);
            // An ID given as the second argument is not checked here; the result of
            // InitializeProject decides whether it is usable.
            string ProjectID = Arguments.Length > 1 ? Arguments[1] : findOrCreateProject(Projects, ConfigurationStore);

            IMethodMetadata Metadata = new MethodMetadata();
            IBCONProject Project = Projects.InitializeProject(ProjectID, ServerLocation, ConfigurationStore, VALTABEXProjectType.Server, MaximumClientCount, ServerLocation, Projects.ID, ref Metadata);
            // A null project means failure. The errors collected in Metadata and the collection's
            // last exception are printed, and nothing has been started yet.
            if (Project == null)
            {
                foreach (IMethodError Error in Metadata.MethodErrors) Console.Error.WriteLine(Error.Message);
                if (Projects.LastException != null) Console.Error.WriteLine(Projects.LastException.Message);
                return 1;
            }
            Console.WriteLine("Project " + Project.Name + " (" + Project.ID + ") initialised from " + ConfigurationStore + ", serving on " + ServerLocation + ":" + Config.TcpMessagingPort);
            // The extension notifications bracket the work: AfterValtabexStart comes before the
            // project runs and AfterProjectStart after it, and at shutdown BeforeProjectStop and
            // BeforeValtabexClose sit in the matching positions.
            Project.Extensions.HandleValtabexState(Project, ValtabexState.AfterValtabexStart);
            IBCONExtension[] Extensions = Project.Extensions.GetExtensions();
            Console.WriteLine(Extensions.Length + " extension(s) found");
            foreach (IBCONExtension Extension in Extensions)
                Console.WriteLine("Extension found: " + Extension.Name + " (" + Extension.ID + ")");

            Projects.SetProjectState(ProjectID, ProjectStateType.pstRunning, false);
            Project.Extensions.HandleValtabexState(Project, ValtabexState.AfterProjectStart);
            IWebSites Sites = Project.Configuration.WebServer;
            // The active sites are captured once, so shutdown takes offline exactly the sites
            // activated here.
            IWebSite[] ActiveSites = Sites.ItemArray.Where(Site => Site.Active).ToArray();
            foreach (IWebSite Site in ActiveSites)
            {
                Sites.InitializeSite(Site.ID, Project, "", 0, "", 0, Site.MaximumClientCount);
                Sites.SetSiteState(Site.ID, SiteStateType.Active);
                Console.WriteLine("Web site " + Site.Name + " " + Site.SiteState + " on port " + Site.Port + ", path " + Site.VirtualPath);
            }
            Console.WriteLine("Project " + Project.Name + " running; Ctrl+C or end of input stops it.");

            ManualResetEvent Stop = new ManualResetEvent(false);
            // Setting Cancel keeps Ctrl+C from ending the process at once, so the shutdown steps
            // after WaitOne still run.
            Console.CancelKeyPress += (Sender, Event) => { Event.Cancel = true; Stop.Set(); };
            // Runs on a background thread, so it cannot keep the process alive. ReadLine gives
            // null at end of input, and setting the event a second time has no further effect.
            new Thread(() => { while (Console.In.ReadLine() != null) { } Stop.Set(); }) { IsBackground = true }.Start();
            Stop.WaitOne();

            foreach (IWebSite Site in ActiveSites) Sites.SetSiteState(Site.ID, SiteStateType.Offline);
            Project.Extensions.HandleValtabexState(Project, ValtabexState.BeforeProjectStop);
            Projects.TerminateProject(ProjectID, true);
            Project.Extensions.HandleValtabexState(Project, ValtabexState.BeforeValtabexClose);
            Console.WriteLine("Project " + Project.Name + " stopped and saved.");
            return 0;
        }

        /// <summary>
        /// The first project file in the folder; without one, a new project named after the
        /// folder is saved there.
        /// </summary>
        private static string findOrCreateProject(VALTABEXProjects Projects, string ConfigurationStore)
        {
            // Takes the first project that Load returns, in the order Load gives them.
            IProjectBase Existing = Projects.ConfigurationFolder.Load().FirstOrDefault();
            if (Existing != null) return Existing.ID;
            // The project is named after the folder's last path segment, for example "Plant1" for
            // C:\data\Plant1.
            VALTABEXProject NewProject = new VALTABEXProject { Name = new DirectoryInfo(ConfigurationStore).Name };
            // Saved before its ID is returned, so the folder holds the project that Main then
            // initialises by that ID.
            Projects.ConfigurationFolder.Save(NewProject);
            Console.WriteLine("Project " + NewProject.Name + " (" + NewProject.ID + ") created in " + ConfigurationStore);
            return NewProject.ID;
        }
    }
}
