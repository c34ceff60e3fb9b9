/*
 * Entry point the host loads for this module. The constructor records the assembly folder,
 * registers an AssemblyResolve handler for the whole AppDomain, and sets the extension ID and
 * name. LoadInstance creates the Controller from the project passed as state, and ReleaseInstance
 * drops it. The resolve handler tries three sources in turn: an already loaded assembly, then a
 * file next to this assembly when the requested name starts with this namespace, and last an
 * assembly embedded under "ExternalAssemblies".
 */
using System;
using System.Linq;
using System.Reflection;
using System.IO;

using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions;
using VALTABEX.Project.Extensions.Portal.Interfaces;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter
{
    public class Extension : ExtensionBase, IDockableExtension
    {
        private string _AssemblyBasePath;
        public string AssemblyBasePath
        {
            get
            {
                return _AssemblyBasePath;
            }
        }

        private Controller _Controller;

        public Extension()
        {
            Uri thisAssemblyLocation = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            this._AssemblyBasePath = Uri.UnescapeDataString(System.IO.Path.GetDirectoryName(thisAssemblyLocation.AbsolutePath));
            // The handler stays registered for the life of the AppDomain, so every assembly the
            // runtime cannot resolve in this domain is passed to it.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(this.OnAssemblyResolve);

            base._ID = "5e8bfcb5-b99b-4e15-b726-6b49f140c9a9";
            this._Name = "VALTABEX.Project.Extensions.Portal._999_AppCenter";
        }

        public string Description
        {
            get
            {
                string simpleDescr = "VALTABEX.Project.Extensions.Portal._999_AppCenter Extension-Template";
                object[] attribs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attribs.Length > 0)
                {
                    AssemblyDescriptionAttribute descr = (AssemblyDescriptionAttribute)attribs[0];
                    if (descr.Description != "")
                        simpleDescr = descr.Description;
                }
                attribs = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attribs.Length > 0)
                {
                    AssemblyCopyrightAttribute cpRight = (AssemblyCopyrightAttribute)attribs[0];
                    if (cpRight.Copyright != "")
                        simpleDescr += " " + cpRight.Copyright;
                }
                return simpleDescr;
            }
        }

        /// <summary>
        /// The lock makes concurrent resolve requests run one at a time through the three lookup
        /// steps.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;

            lock (this)
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                string depAssemblyFileName = string.Format("{0}.dll", assemblyName.Name);

                byte[] assemblyData = null;

                // Matching is by prefix of the full name, so any loaded assembly whose full name
                // begins with the requested full name is reused.
                var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where((loadedAssembly) => loadedAssembly.GetName().FullName.StartsWith(assemblyName.FullName));
                if (loadedAssemblies.Count() > 0)
                {
                    assembly = loadedAssemblies.First();
                }
                else if (depAssemblyFileName.StartsWith(this.GetType().Namespace))
                {
                    // For a name within this namespace, the file "<name>.dll" beside this assembly
                    // is loaded with LoadFrom.
                    string baseAssemblyPath = Path.GetDirectoryName(Uri.UnescapeDataString(
                        new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath));
                    assembly = Assembly.LoadFrom(Path.Combine(baseAssemblyPath, depAssemblyFileName));
                }
                else
                {
                    // Any other name is read from the embedded resource
                    // "<namespace>.ExternalAssemblies.<name>.dll". When that resource is absent,
                    // assemblyData stays null and the handler returns null, so the load fails.
                    string fullAssemblyName = string.Format("{0}.ExternalAssemblies.{1}", this.GetType().Namespace, depAssemblyFileName);
                    using (Stream dependencyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fullAssemblyName))
                    {
                        if (null != dependencyStream)
                        {
                            assemblyData = new byte[dependencyStream.Length];
                            dependencyStream.Read(assemblyData, 0, assemblyData.Length);
                        }
                    }
                }

                if (null != assemblyData && assemblyData.Length > 0)
                {
                    assembly = Assembly.Load(assemblyData);
                }
            }

            return assembly;
        }

        public object Instance
        {
            get 
            {
                return this._Controller;
            }
        }
        /// <summary>
        /// CanStart returns true, so this always builds a new Controller and returns true. A state
        /// that is not an IBCONProject gives the Controller a null project.
        /// </summary>
        public bool LoadInstance(object state)
        {
            bool res = false;
            if (this.CanStart())
            {
                this._Controller = new Controller((state as VALTABEX.Interface.Project.IBCONProject));
                res = true;
            }
            return res;
        }

        public bool ReleaseInstance()
        {
            this._Controller = null;
            return true;
        }

        public bool CanStart()
        {
            return true;
        }
    }
}
