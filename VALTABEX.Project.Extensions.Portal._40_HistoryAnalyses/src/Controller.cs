using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Portal._00_Core;
using VALTABEX.Project.Extensions.Portal._00_Core.Configuration;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Logic;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Repository;
using ExtDirectStack.Attributes;
using System.Data.OleDb;
using System.Xml.Linq;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.Properties;
using VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.ClassExtensions;
using System.Threading;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses
{
	/// <summary>
	/// Portal module controller. It serves the module's web resources, installs the report SQL
	/// script and exports the analysis web methods.
	/// </summary>
	public class Controller : IDockableController, IPortalModule
	{
		#region Local Resources
		/// <summary>
		/// Sets the local resource path. Always setting a rooted path! Otherwise the path will
		/// be used relative to the location of the extension base configuration.
		/// </summary>
		/// <value>
		/// The local resource path.
		/// </value>
		public string LocalResourcePath
		{
			get { return _LocalResourcePath; }
			set
			{
				string path = value;
				// If required use the configuration folder of the extension instance as base path

				if (!Path.IsPathRooted(path))
				{
					// A relative path is resolved against the extension configuration folder, so
					// the stored path is always rooted.
					path = Path.Combine(_HostingProject.Extensions.ConfigurationFolder.FolderLocation, path);
				}

				// The cache and the field get the same resolved path, so resources are read from
				// the folder this property reports.
				_ResourceCache.LocalResourcePath = path;
				_LocalResourcePath = path;
			}
		}

		public string VirtualFileSystemRoot { get; set; }

		private VALTABEX.Repository.ResourceCache _ResourceCache = new VALTABEX.Repository.ResourceCache(32 * 1024 * 1024);
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor
		/// </summary>
		public Controller(IBCONProject project)
		{
			_HostingProject = project;

			Uri codeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
			string executingLocation = Uri.UnescapeDataString(System.IO.Path.GetDirectoryName(codeBase.AbsolutePath));
			string sourceRoot = Settings.Default.ReadString("LocalResourcePath");
			// Only paths starting with ".\" or "..\" are resolved against the assembly folder.
			// Other relative paths are resolved by the LocalResourcePath setter against the
			// configuration folder.
			if (sourceRoot.StartsWith(".\\") || sourceRoot.StartsWith("..\\"))
			{
				sourceRoot = System.IO.Path.Combine(executingLocation, sourceRoot);
			}
			LocalResourcePath = sourceRoot;			// Folder of the source code files
			_ResourceCache.ResourceAssembly = System.Reflection.Assembly.GetExecutingAssembly();

			//Query extension, which provides the base core WEB API for portal controllers
			var coreExtension = _HostingProject.Extensions.GetExtension("9dde2201-1387-4a6b-b853-611ae0875297");
			//Load the instance of the query extension if void
			if (coreExtension.Instance == null)
			{
				// The core extension is loaded on demand because its VirtualFileSystemRoot is
				// copied below.
				coreExtension.LoadInstance(project);
			}
			//Get instance of the query extension
			var coreController = coreExtension.Instance as _00_Core.Controller;

			using (var connection = DbConnector.PooledOpenConnection)
			{
				// The report script runs only when the pooled connection is open. Otherwise
				// construction continues without installing it.
				if (connection.State == ConnectionState.Open)
				{
					using (var command = connection.CreateCommand())
					{
						var reader = new System.IO.StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(this.GetType().Namespace + ".SqlScripts.Reports.sql"));
						string script = reader.ReadToEnd();
						// The whole embedded script is sent as a single command text.
						command.CommandText = script;
						command.ExecuteNonQuery();
					}
				}
				connection.Close();
			}

			VirtualFileSystemRoot = coreController.VirtualFileSystemRoot;

			//Create a HistoryAnalysesLogic service class
			_HistoryAnalysesLogic = new HistoryAnalysesLogic(_HostingProject, this);

			//Scan for all methods, which needs to be exported as a web method
			ExportMethodAttribute.ScanForMethods(_HistoryAnalysesLogic);
		}
		#endregion
		#region Protected members
		private HistoryAnalysesLogic _HistoryAnalysesLogic;
		private string _LocalResourcePath;
		private IBCONProject _HostingProject;
		/// <summary>
		/// -2 means not yet queried. The getter queries again while the value is below -1.
		/// </summary>
		private int _MSSQLDataStoreState = -2;
		#endregion
		#region IPortalModule Member

		/// <summary>
		/// Gets the local resource reader delegate. 
		/// </summary>
		/// <remarks>Note that when redirecting the reading call to another instance which
		/// will then operate on its file system the current configuration folder will not be
		/// taken into account since this reader will not use the instance which is currently
		/// executed.</remarks>
		/// <returns>Delegate, which is able to read local resources of the module. May return
		/// null if reader is not available.</returns>
		public LocalResourceReader GetLocalResourceReader()
		{
			return HandleLocalResources;
		}
		private Stream HandleLocalResources(string filePath, ref string mimeType)
		{
			Stream resource = null;
			//Load resources from cache of protected instance
			resource = _ResourceCache.TryGetResource(filePath, this);
			// The MIME type is derived from the file name even when no resource was found.
			mimeType = SimpleWebServer.GetMimeTypeFromResourceName(filePath);
			return resource;
		}
		public ModuleInfo[] GetAvailableModules()
		{
			return new ModuleInfo[]
			{
				new ModuleInfo("VALTABEX.Project.Extensions.Portal.HistoryAnalyses", "de.norretor.historyAnalyses.Module")
			};
		}

		public int MSSQLDataStoreState
		{
			get
			{
				//Refresh the state if not initialized
				if (_MSSQLDataStoreState < -1)
				{
					// A result of -1 or above is cached. A timeout leaves -2, so the next access
					// queries again.
					_MSSQLDataStoreState = GetMSSQLDataStoreState();
				}
				return _MSSQLDataStoreState;
			}
		}

		private int GetMSSQLDataStoreState()
		{
			AutoResetEvent waitHandle = new AutoResetEvent(false);
			int state = -2;

			LiveDataPointsHistoryEvent anonEvent = (sender, e) =>
			{
				//Get the MSSQLDataStoreState
				state = e.MSSQLDataStoreState;

				//Release the lock for waiting thread
				waitHandle.Set();
			};

			//Register on event and request updated store state
			_HostingProject.Data.DataPoints.History.OnGetMSSQLDataStoreState += anonEvent;
			// The handler is registered before the request so that a reply raised synchronously is
			// not missed.
			_HostingProject.Data.DataPoints.History.GetMSSQLDataStoreState();

			//Wait max 5sec for response
			waitHandle.WaitOne(5000);

			// Still -2 when no reply arrived within 5000 ms.
			return state;
		}
		#endregion

		public IEnumerable<AbstractModuleConfiguration> GetUserConfiguration(string userId)
		{
			// User settings live beside the assembly, named after the assembly file plus ".json",
			// e.g. "X.dll" becomes "X.dll.json".
			var userConf = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
			userConf += ".json";
			var availableModules = this.GetAvailableModules();
			List<AbstractModuleConfiguration> configs = new List<AbstractModuleConfiguration>(availableModules.Length);
			foreach (ModuleInfo info in availableModules)
			{
				// Every module reads the same file. A module without a stored configuration is
				// left out of the result.
				var config = UserConfigurations.GetConfiguration<ModuleConfiguration>(userId, userConf);
				if(config != null)
				{
					config.entryPoint = info.EntryPoint;
					config.moduleName = info.Name;
					configs.Add(config);
				}
			}
			return configs;
		}
		public UserConfiguration[] GetUserConfigurations()
		{
			var userConf = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
			userConf += ".json";
			var currentModule = this.GetAvailableModules().FirstOrDefault();
			List<UserConfiguration> configs = UserConfigurations.GetConfigurations<ModuleConfiguration>(userConf);
			foreach (UserConfiguration config in configs)
			{
				if (config != null)
				{
					// Each stored configuration is stamped with the first module's entry point and
					// name.
					config.ModuleConfiguration.entryPoint = currentModule.EntryPoint;
					config.ModuleConfiguration.moduleName = currentModule.Name;
				}
			}
			return configs.ToArray();
		}
		public bool SetUserConfigurations(UserConfiguration[] configs)
		{
			var userConf = Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath);
			userConf += ".json";
			return UserConfigurations.SaveUserConfigs<ModuleConfiguration>(configs, userConf);
		}
	}
}
