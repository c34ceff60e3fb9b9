/*
 * Registers the history analyses extension with the host and creates its Controller on demand. The
 * constructor records the assembly's directory, then hooks assembly resolution so that
 * dependencies embedded as resources can be loaded, and sets the extension ID and name.
 * LoadInstance builds the Controller only when CanStart passes. ReleaseInstance just drops the
 * reference, and Instance returns whatever is currently held.
 */
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using System;
using System.Reflection;
using VALTABEX.Project.Extensions.Portal._00_Core;
using DInterface.Dongle;

namespace VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses
{
	public class Extension : ExtensionBase, IDockableExtension
	{
		string _AssemblyBasePath;
		public string AssemblyBasePath
		{
			get { return _AssemblyBasePath; }
		}

		public Extension()
			: base()
		{
			Uri codeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
			_AssemblyBasePath = Uri.UnescapeDataString(System.IO.Path.GetDirectoryName(codeBase.AbsolutePath));


			// Each Extension constructed adds another handler to the whole AppDomain. For a
			// request such as "Foo, Version=…", it looks for the embedded resource
			// "…ExternalAssemblies.Foo.dll". If no such resource exists, or it is empty, the
			// handler returns null, leaving resolution to other handlers.
			AppDomain.CurrentDomain.AssemblyResolve += (object sender, ResolveEventArgs args) =>
			{
				// Locking serializes concurrent resolve requests made through this handler.
				lock (this)
				{
					Assembly returningAssembly = null;
					var currentdomain = AppDomain.CurrentDomain;
					var dllName = String.Format("{0}.dll", new AssemblyName(args.Name).Name);
					byte[] byteArr = null;
					var fileResourceName = String.Format("VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses.ExternalAssemblies.{0}", dllName);
					using (var resourceContent = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileResourceName))
					{
						if (resourceContent != null)
						{
							byteArr = new byte[resourceContent.Length];
							resourceContent.Read(byteArr, 0, byteArr.Length);
						}
					}
					if (byteArr != null && byteArr.Length > 0)
					{
						returningAssembly = System.Reflection.Assembly.Load(byteArr);
					}
					return returningAssembly;
				}
			};

			_ID = "190bd01b-c465-43a6-9e25-e33099dca0c3";
			_Name = "VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses";
		}

		#region IBCONExtension Member
		public string Description
		{
			get
			{
				string description = "VALTABEX.Project.Extensions.Portal._40_HistoryAnalyses Extension-Template";
				object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyDescriptionAttribute descAttr = (AssemblyDescriptionAttribute)attributes[0];
					if (descAttr.Description != "")
						description = descAttr.Description;
				}
				attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length > 0)
				{
					AssemblyCopyrightAttribute descAttr = (AssemblyCopyrightAttribute)attributes[0];
					if (descAttr.Copyright != "")
						description += " " + descAttr.Copyright;
				}
				return description;
			}
		}
		#endregion

		#region IBCONInstanceCreator Member
		public object Instance
		{
			get { return _Controller; }
		}

		/// <summary>
		/// If state is not an IBCONProject, the Controller receives null as its project.
		/// </summary>
		public bool LoadInstance(object state)
		{
			bool returningValue = false;

			if (this.CanStart())
			{
				_Controller = new Controller(state as IBCONProject);
				returningValue = true;
			}
			return returningValue;
		}


		public bool ReleaseInstance()
		{
			_Controller = null;
			return true;
		}
		#endregion







		/// <summary>
		/// Returns false when the database test fails. Otherwise it returns false only when
		/// IsLicensed(11001) is false and at least one key is accessible; with zero accessible
		/// keys, it still returns true.
		/// </summary>
		public bool CanStart()
		{
			if (!DatabaseConnectionTester.TestConnection())
				return false;
			int numKeys;
			if (!Dongle.IsLicensed(11001) && !(Dongle.GetAccessibleKeys(out numKeys).Length == 0))
				return false;
			return true;
		}
		#region IDockableExtension Member

		private Controller _Controller;

		#endregion
	}
}
