/*
 * Plugs the BACnet controller into the host. LoadInstance builds a Controller from given or
 * configured settings and starts it, Instance exposes it, and ReleaseInstance stops and drops it.
 * The constructor also publishes RestartHost through the static Restart delegate; RestartHost
 * releases the controller on a pool thread and then relaunches or ends the host process.
 */
namespace VALTABEX.Project.Extensions.BACnetConnect
{
	using VALTABEX.Interface.Project.Extensions;
	using VALTABEX.Project.Extensions.Connectivity;
	using VALTABEX.Project.Extensions.Connectivity.DAE;
	using VALTABEX.Project.Extensions.Connectivity.Interfaces;
	using System;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Threading;

	public class Extension : ExtensionBase, IBCONExtension
	{
		/// <summary>
		/// Set by each constructor, so it points at the most recently created Extension.
		/// </summary>
		internal static Extension.RestartHostMethod Restart;

		private Controller _Controller;

		internal static readonly string Namespace = typeof(Extension).Namespace;

		internal static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().Location;

		internal static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

		public Extension()
		{
			_ID = @"C6DAAB74-6263-4145-9DBA-9662E969A5E9";
			_Name = "VALTABEX.Project.Extensions.BACnetConnect";
			Extension.Restart = RestartHost;
			DebugEngine.UpdateFromEnvironment("BACnet");
		}

		private void restartHostWorker(object state)
		{
			try
			{
				// Releasing and exiting are delayed so the caller of RestartHost can return first.
				Thread.Sleep(500);  // Give the host a chance to return completely.
				ReleaseInstance();
				var fileName = Assembly.GetEntryAssembly().Location;
				// Hosts whose entry file name starts with "VALTABEX.Services." are not relaunched
				// here; others are started again with the argument "restart". In both cases the
				// process then exits with code 1.
				if (!Path.GetFileName(fileName).StartsWith("VALTABEX.Services."))
				{
					ProcessStartInfo psi = new ProcessStartInfo(fileName, "restart");
					Process.Start(psi);
				}
				Environment.Exit(1);
			}
			catch (Exception e)
			{
				// Failures are only logged, and the process keeps running.
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
			}
		}

		internal bool RestartHost()
		{
			// Returns whether the worker was queued, not whether the restart happened.
			return ThreadPool.QueueUserWorkItem(restartHostWorker);
		}

		internal delegate bool RestartHostMethod();

		public string Description
		{
			get
			{
				string result = "B-CON extension for BACnet device data access.";

				// Attempt to get more specific description from assembly details
				object[] attrs = Assembly.GetExecutingAssembly()
					.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

				if (attrs.Length > 0)
				{
					AssemblyDescriptionAttribute ada = (AssemblyDescriptionAttribute)attrs[0];
					if (ada.Description != string.Empty)
					{
						result = ada.Description;
					}
				}
				attrs = Assembly.GetExecutingAssembly()
					.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

				if (attrs.Length > 0)
				{
					AssemblyCopyrightAttribute aca = (AssemblyCopyrightAttribute)attrs[0];
					if (aca.Copyright != string.Empty)
					{
						result += " " + aca.Copyright;
					}
				}
				return result;
			}
		}

		public object Instance
		{
			get
			{
				return _Controller;
			}
		}

		public bool LoadInstance(object state)
		{
			// Any state that is not ExtensionSettings, including null, falls back to settings
			// built from configuration.
			ExtensionSettings settings = state as ExtensionSettings;
			if (settings == null)
			{
				settings = ExtensionSettings.BuildFromConfig();
			}
			try
			{
				// An exception from the constructor or Start is logged and reported as false; a
				// false result from Start is returned unchanged.
				_Controller = new Controller(settings);
				return _Controller.Start();
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				return false;
			}
		}

		public bool LoadInstance()
		{
			ExtensionSettings settings = ExtensionSettings.BuildFromConfig();
			return LoadInstance(settings);
		}

		public bool ReleaseInstance()
		{
			try
			{
				if (_Controller != null)
				{
					// Stop's return value is ignored. With no controller loaded, the method still
					// returns true.
					_Controller.Stop();
					_Controller = null;
				}
				return true;
			}
			catch (Exception e)
			{
				var prefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(prefix + e.Message, EventLogEntryType.Error);
				return false;
			}
		}
	}
}
