/*
 * Tests the project manager in its server and client roles. Each role runs in an application
 * domain of its own and is reached through a MarshalByRefObject proxy, so the static Config
 * settings such as the messaging port are separate per domain. The server saves or initialises a
 * project and then changes it. The tests read the saved file, reload it in a fresh domain, or
 * attach a client over loopback and wait for its events. Other tests run the host program as a
 * process and check the error types for bad IDs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Static;
using VALTABEX.Project;
using VALTABEX.Project.Configuration.Timer;
using Xunit;

namespace VALTABEX.Tests {

	/// <summary>
	/// A server-role project manager in an application domain of its own, as the host runs it:
	/// the message routing of a domain serves either the server or the client of a collection.
	/// </summary>
	public class ProjectServer : MarshalByRefObject {
		VALTABEXProjects _Projects;
		IBCONProject _Project;

		/// <summary>
		/// Initialises the project with the ID, or a new one saved to the folder first.
		/// </summary>
		public string Start(string Folder, int Port, string ID) {
			// Config is static, so this port only applies inside this server's application domain.
			Config.TcpMessagingPort = Port;
			_Projects = new VALTABEXProjects(Folder);
			// A null ID means a new project is first saved to the folder. InitializeProject then
			// finds it by that ID, since an unknown ID is refused.
			if (ID == null) {
				var project = new VALTABEXProject { Name = "Heizung" };
				_Projects.ConfigurationFolder.Save(project);
				ID = project.ID;
			}
			IMethodMetadata metadata = new MethodMetadata();
			_Project = _Projects.InitializeProject(ID, "127.0.0.1", Folder, VALTABEXProjectType.Server, 5, "127.0.0.1", _Projects.ID, ref metadata);
			return _Project.ID;
		}

		public string ID { get { return _Project.ID; } }
		public ProjectStateType State { get { return _Project.ProjectState; } }
		/// <summary>
		/// This only returns true when SetProjectState returns non-null. Asking again for the state
		/// the project already has returns false, as the first test checks.
		/// </summary>
		public bool SetRunning() { return _Projects.SetProjectState(_Project.ID, ProjectStateType.pstRunning) != null; }
		public void AddTimerProgram(string Name) { _Project.Configuration.TimerPrograms.AddProgram(new TimerProgram { Name = Name }); }
		public void AddAlarm(string Description) {
			var alarm = ObjectFactory.CreateInstance<IDataAlarm>();
			alarm.Description = Description;
			_Project.Events.DataAlarms.AddAlarm(alarm);
		}
		/// <summary>
		/// Only plain names go back across the domain boundary, not the program objects.
		/// </summary>
		public string[] TimerPrograms { get { return _Project.Configuration.TimerPrograms.ItemArray.Select(Program => Program.Name).ToArray(); } }
		public bool Terminate() { return _Projects.TerminateProject(_Project.ID, true) != null; }
	}

	/// <summary>
	/// A client-role project manager in an application domain of its own, as another program.
	/// </summary>
	public class ProjectClient : MarshalByRefObject {
		IBCONProject _Project;
		/// <summary>
		/// The OnAddProgram handler set up in Attach signals this, and _AddedName keeps the name of
		/// the last program added.
		/// </summary>
		readonly ManualResetEvent _Added = new ManualResetEvent(false);
		string _AddedName;

		/// <summary>
		/// Attaches to the server and answers the name of the project that it hands over.
		/// </summary>
		public string Attach(string ID, int Port) {
			Config.TcpMessagingPort = Port;
			Config.ProjectInitializationWaitTimeout = 5000;
			var projects = new VALTABEXProjects();
			var initialized = new ManualResetEvent(false);
			// The handler is added before InitializeProject because the client's project arrives
			// through this event, not through the return value.
			projects.OnInitializeProject += (sender, e) => { _Project = e.Project; initialized.Set(); };
			IMethodMetadata metadata = new MethodMetadata();
			projects.InitializeProject(ID, "127.0.0.1", "", VALTABEXProjectType.Client, 0, "127.0.0.1", projects.ID, ref metadata);
			// This returns null if no project arrives within 30 s, or if the collection's entry
			// for the ID is not the object the event delivered.
			if (!initialized.WaitOne(30000) || projects.Items[ID] != _Project) return null;
			// The handler is attached only after the attach, so only programs added later signal
			// _Added.
			_Project.Configuration.TimerPrograms.OnAddProgram += (sender, e) => { _AddedName = e.TimerProgram.Name; _Added.Set(); };
			// For example, a project named Heizung with two alarms gives "Heizung, 2 alarms".
			return _Project.Name + ", " + _Project.Events.DataAlarms.GetAlarms().Length + " alarms";
		}

		/// <summary>
		/// The name of the next timer program that the server adds, as the client's collection holds it.
		/// </summary>
		public string NextTimerProgram() {
			// This waits up to 10 s. It then answers the name only if the client's own collection
			// already holds a program with that name, and otherwise answers null.
			return _Added.WaitOne(10000) && _Project.Configuration.TimerPrograms.ItemArray.Any(Program => Program.Name == _AddedName) ? _AddedName : null;
		}
	}

	public class ProjectTests {

		static string NewFolder() {
			// A new GUID folder per test keeps the saved project files of different runs apart.
			string folder = Path.Combine(Path.GetTempPath(), "valtabex-" + Guid.NewGuid());
			Directory.CreateDirectory(folder);
			return folder;
		}

		static ProjectServer StartServer(AppDomain Domain, string Folder, string ID) {
			// The object is built inside the given domain, and its calls run there through the
			// returned proxy.
			var server = (ProjectServer)Domain.CreateInstanceAndUnwrap(typeof(ProjectServer).Assembly.FullName, typeof(ProjectServer).FullName);
			server.Start(Folder, Ports.Free(), ID);
			return server;
		}

		[Fact]
		public void ProjectIsInitialisedSetRunningSavedOnChangeAndReloaded() {
			string folder = NewFolder();
			// The second domain starts with fresh static state and loads the saved project as a
			// restart would.
			AppDomain first = AppDomain.CreateDomain("Server", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			AppDomain second = AppDomain.CreateDomain("Restarted", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			var server = StartServer(first, folder, null);
			string id = server.ID;
			// The name follows the pattern VALTABEX_<id>.project, which matches the DataFolder
			// settings used below.
			string file = Path.Combine(folder, "VALTABEX_" + id + ".project");
			Assert.Equal(ProjectStateType.Suspending, server.State);
			Assert.True(server.SetRunning());
			Assert.False(server.SetRunning());
			Assert.Equal(ProjectStateType.pstRunning, server.State);

			DateTime written = File.GetLastWriteTimeUtc(file);
			server.AddTimerProgram("Nacht");
			// This polls every 200 ms, up to 100 times or 20 s in all, until the file's write time
			// changes after the addition.
			for (int i = 0; i < 100 && File.GetLastWriteTimeUtc(file) == written; i++) Thread.Sleep(200);
			// The project is loaded straight from disk, apart from the running server, to show the
			// change was saved.
			var saved = (IBCONProject)new VALTABEX.Project.DataHandling.DataFolder<IProjectBase> { FolderLocation = folder, FileNameBase = "VALTABEX", FileExtension = "project" }.Load(id);
			Assert.Equal("Nacht", Assert.Single(saved.Configuration.TimerPrograms.ItemArray).Name);
			Assert.True(server.Terminate());

			Assert.Equal(new[] { "Nacht" }, StartServer(second, folder, id).TimerPrograms);
		}

		[Fact]
		public void ServerProgramRunsANewProjectNamedAfterItsFolderAndSavesItWhenItsInputEnds() {
			string folder = NewFolder();
			string program = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "bin", "VALTABEX.Services.Host.exe");
			// The folder is passed with a trailing slash, and both standard streams are redirected
			// so the test can drive the host.
			var start = new ProcessStartInfo("mono", "\"" + program + "\" \"" + folder + "/\"") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			using (Process server = Process.Start(start)) {
				string line, output = "";
				while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains(" running;")) output += line + "\n";
				// A null line means the output ended before any line reporting " running;".
				Assert.NotNull(line);
				// Closing standard input ends the host's input. The rest of its output is then
				// collected before waiting up to 60 s for it to exit.
				server.StandardInput.Close();
				output += server.StandardOutput.ReadToEnd();
				Assert.True(server.WaitForExit(60000));
				// The new project's name is expected to be the folder's own name.
				Assert.Contains("Project " + Path.GetFileName(folder) + " (", output);
				Assert.Contains("stopped and saved.", output);
			}
			Assert.Single(Directory.GetFiles(folder, "VALTABEX_*.project"));
		}

		[Fact]
		public void EmptyOrUnknownProjectIDIsRefusedWithItsError() {
			string folder = NewFolder();
			var projects = new VALTABEXProjects(folder);
			IMethodMetadata metadata = new MethodMetadata();
			// An empty ID gives null and exactly one InvalidParameterUsage error.
			Assert.Null(projects.InitializeProject("", "127.0.0.1", folder, VALTABEXProjectType.Server, 5, "127.0.0.1", projects.ID, ref metadata));
			Assert.Equal(MethodErrorType.InvalidParameterUsage, Assert.Single(metadata.MethodErrors).ErrorType);
			// A fresh metadata object lets the next check expect exactly one error of its own.
			metadata = new MethodMetadata();
			Assert.Null(projects.InitializeProject("missing", "127.0.0.1", folder, VALTABEXProjectType.Server, 5, "127.0.0.1", projects.ID, ref metadata));
			Assert.Equal(MethodErrorType.InvalidIDParam, Assert.Single(metadata.MethodErrors).ErrorType);
		}

		[Fact]
		public void ClientAttachesOverLoopbackAndSeesServerChanges() {
			AppDomain serverDomain = AppDomain.CreateDomain("Server", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			AppDomain clientDomain = AppDomain.CreateDomain("Client", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			// The server and the client use the same port, so they can find each other over
			// loopback.
			int port = Ports.Free();
			var server = (ProjectServer)serverDomain.CreateInstanceAndUnwrap(typeof(ProjectServer).Assembly.FullName, typeof(ProjectServer).FullName);
			string id = server.Start(NewFolder(), port, null);
			server.AddAlarm("Kessel 1 Störung");
			server.AddAlarm("Pumpe 2 Störung");
			var client = (ProjectClient)clientDomain.CreateInstanceAndUnwrap(typeof(ProjectClient).Assembly.FullName, typeof(ProjectClient).FullName);
			Assert.Equal("Heizung, 2 alarms", client.Attach(id, port));
			server.AddTimerProgram("Wochenende");
			// The program added on the server must reach the client's collection through
			// messaging.
			Assert.Equal("Wochenende", client.NextTimerProgram());
		}
	}
}
