/*
 * Entry point the host uses to describe, license-check, start and stop the module. The constructor
 * records the assembly directory and hooks assembly resolution, so dependencies can be found next
 * to the assembly or as embedded resources. LoadInstance creates the Controller only when CanStart
 * passes. Instance hands that controller out, and ReleaseInstance drops it again.
 */
namespace VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging
{
    using System.Reflection;
    using System.IO;
    using System;
    using System.Linq;
    using VALTABEX.Interface.Project.Extensions;
    using VALTABEX.Project.Extensions.Portal.Interfaces;

    public class Extension : ExtensionBase, IDockableExtension
    {
        #region Membmers
        String _AssemblyBasePath;
        Controller _Controller;
        #endregion

        public string AssemblyBasePath
        {
            get
            {
                return _AssemblyBasePath;
            }
        }


        public Extension()
        {
            Uri assemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(assemblyUri.AbsolutePath));

            // The handler stays registered for the life of the app domain, since nothing here
            // removes it.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            this._ID = "aab8b70c-98f6-4dc7-965d-a0f2e89972ad";
            this._Name = "VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging";
        }


        public string Description
        {
            get
            {
                String descr = "VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging Extension-Template";

                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    var attr = (AssemblyDescriptionAttribute)attributes[0];
                    if (attr.Description != "")
                    {
                        descr = attr.Description;
                    }
                }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                if (attributes.Length > 0)
                {
                    var attr = (AssemblyCopyrightAttribute)attributes[0];
                    if (attr.Copyright != "")
                    {
                        descr = descr + " " + attr.Copyright;
                    }
                }

                return descr;
            }
        }


        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            // Locking on this instance serializes resolve requests, so a second request for the
            // same name finds the assembly the first one loaded.
            lock (this)
            {
                var assemblyName = new AssemblyName(args.Name);

                String resourceName = String.Format("{0}.dll", assemblyName.Name);
                byte[] assemblyData = null;

                var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(
                 (assemblyL) => { return assemblyL.GetName().FullName.StartsWith(assemblyName.FullName); });

                if (loadedAssemblies.Count() > 0)
                {
                    assembly = loadedAssemblies.First();
                }
                else if (resourceName.StartsWith(this.GetType().Namespace))
                {
                    // Assemblies whose file name starts with this namespace are loaded from the
                    // extension's own directory instead of from embedded resources.
                    Uri assemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);

                    String userConfigPath = Path.GetDirectoryName(Uri.UnescapeDataString(assemblyUri.AbsolutePath));
                    assembly = Assembly.LoadFrom(Path.Combine(userConfigPath, resourceName));
                }
                else
                {
                    // Other dependencies are looked up as manifest resources named
                    // namespace.ExternalAssemblies.Name.dll; if no such resource exists, no bytes
                    // are read and null is returned.
                    string fullResourceName = String.Format("{0}.ExternalAssemblies.{1}", this.GetType().Namespace, resourceName);

                    using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullResourceName))
                    {
                        if (stream != null)
                        {
                            assemblyData = new byte[stream.Length];
                            stream.Read(assemblyData, 0, assemblyData.Length);
                        }
                    }
                }

                // load assembly bytes if requesting manifest resource
                if (assemblyData != null && assemblyData.Length > 0)
                {
                    assembly = System.Reflection.Assembly.Load(assemblyData);
                }
            }

            return assembly;
        }

        public object Instance
        {
            get { return this._Controller; }
        }

        public bool LoadInstance(object state)
        {
            bool result = false;
            if (CanStart())
            {
                // The state is cast with as, so any object other than a project gives the
                // controller a null project.
                this._Controller = new Controller(state as VALTABEX.Interface.Project.IBCONProject);
                result = true;
            }
            return result;
        }

        public bool ReleaseInstance()
        {
            this._Controller = null;
            return true;
        }

        public bool CanStart()
        {
            int iHwKeys;
            // Starting requires a working database connection and, in addition, either a license
            // for the given key or no accessible hardware keys at all.
            return VALTABEX.Project.Extensions.Portal.DatabaseConnectionTester.TestConnection() &&
                   (DInterface.Dongle.Dongle.IsLicensed(11005, out iHwKeys) || DInterface.Dongle.Dongle.GetAccessibleKeys(out iHwKeys).Length == 0);
        }
    }
}
