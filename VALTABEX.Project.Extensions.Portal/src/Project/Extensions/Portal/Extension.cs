/*
 * Hosts a portal extension that builds a Controller for the hosting project, docks sibling
 * extensions into it and starts it. The constructor hooks an assembly resolver that serves
 * dependencies from assemblies already loaded, from this extension's directory or from embedded
 * resources. LoadInstance must run before Instance yields anything, and ReleaseInstance undoes all
 * of it.
 */
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Repository;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using ExtDirectStack;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace VALTABEX.Project.Extensions.Portal
    {
    public class Extension : ExtensionBase, IDockableExtension
        {
        #region Constructor

        public Extension()
            {
            // The code base is an escaped file URI, so the directory is taken from its path and
            // unescaped, turning %20 back into a space.
            Uri thisUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(thisUri.AbsolutePath));
            // The resolver is hooked before any other work so dependencies needed later are routed
            // through OnAssemblyResolve; only ReleaseInstance detaches it.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            _ID = "70764f5d-146f-40a8-a6da-0da045db041c";
            _Name = "VALTABEX.Project.Extensions.Portal";
            }


        public string AssemblyBasePath { get { return _AssemblyBasePath; } }
        private string _AssemblyBasePath;

        #endregion Constructor

        #region IDockableExtension

        /// <summary>
        /// Tries three sources in order, with the lock serializing concurrent requests on this
        /// instance; returns null when none matches, so the runtime's normal load failure follows.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
            {
            Assembly assembly = null;
            lock (this)
                {

                var assemblyName = new AssemblyName(args.Name);

                string assemblyFileName = string.Format("{0}.dll", assemblyName.Name);

                byte[] rawAssembly = null;

                // An assembly already in the AppDomain wins when its full name starts with the
                // requested full name, so no second copy is loaded.
                var existingAssemblies = AppDomain.CurrentDomain.GetAssemblies().Where(assembly1 => assembly1.GetName().FullName.StartsWith(assemblyName.FullName));
                if(existingAssemblies.Count() > 0)
                    {
                    assembly = existingAssemblies.First();
                    }
                else if(assemblyFileName.StartsWith(GetType().Namespace))
                    {
                    // Assemblies named under this extension's namespace are loaded from files next
                    // to this assembly.
                    string thisDir = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath));
                    assembly = Assembly.LoadFrom(Path.Combine(thisDir, assemblyFileName));
                    }
                else
                    {
                    // A request for Foo becomes the resource
                    // VALTABEX.Project.Extensions.Portal.ExternalAssemblies.Foo.dll; a missing
                    // resource leaves rawAssembly null.
                    var resourceName = string.Format("{0}.ExternalAssemblies.{1}", GetType().Namespace, assemblyFileName);
                    using(Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                        {
                        if(stream != null)
                            {
                            rawAssembly = new byte[stream.Length];
                            stream.Read(rawAssembly, 0, rawAssembly.Length);
                            }
                        }
                    }

                if(rawAssembly != null && rawAssembly.Length > 0)
                    {
                    assembly = Assembly.Load(rawAssembly);
                    }
                }
            return assembly;
            }

        public string Description
            {
            get
                {
                string description = "VALTABEX.Project.Extensions.Portal Extension-Template";

                var attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if(attributes.Length > 0)
                    {
                    AssemblyDescriptionAttribute assemblyDescriptionAttribute = (AssemblyDescriptionAttribute)attributes[0];
                    if(assemblyDescriptionAttribute.Description != "")
                        {
                        description = assemblyDescriptionAttribute.Description;
                        }
                    }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if(attributes.Length > 0)
                    {
                    AssemblyCopyrightAttribute assemblyCopyrightAttribute = (AssemblyCopyrightAttribute)attributes[0];
                    if(assemblyCopyrightAttribute.Copyright != "")
                        {
                        description += " " + assemblyCopyrightAttribute.Copyright;
                        }
                    }

                return description;
                }
            }

        /// <summary>
        /// Null before LoadInstance has been given a project, and again after ReleaseInstance.
        /// </summary>
        public object Instance { get { return _Controller; } }

        public bool LoadInstance(object state)
            {
            IBCONProject hostingProject = state as IBCONProject;
            // The connector is initialized only when the fresh connection test passes and a
            // project was supplied.
            DatabaseConnectionTester.Reset();
            if(DatabaseConnectionTester.TestConnection() && hostingProject != null)
                DbConnector.Init(hostingProject);

            bool success = true;
            // Without a project the method reports success but creates no controller.
            if(hostingProject != null)
                {
                _Controller = new Controller(hostingProject);
                _Controller.Register(this);

                // Drops the last three characters of the file name:
                // VALTABEX.Project.Extensions.Portal.dll yields
                // VALTABEX.Project.Extensions.Portal. with its trailing dot, so only extensions
                // named below this one match.
                string lastPrefix = Assembly.GetExecutingAssembly().EscapedCodeBase.Split('/').Last();
                lastPrefix = lastPrefix.Remove(lastPrefix.Length - 3);

                foreach(IBCONExtension extension in hostingProject.Extensions.GetExtensions())
                    {
                    var testExtension = extension as IDockableExtension;
                    // Non-dockable siblings, siblings that refuse to start and siblings that
                    // already have an instance are skipped. A failed sibling load is not
                    // registered and leaves the returned result unchanged.
                    if(extension.Name.StartsWith(lastPrefix) && !extension.Name.Equals(Name) && testExtension != null && testExtension.CanStart() && extension.Instance == null)
                        {
                        bool subSuccess = extension.LoadInstance(state);
                        if(subSuccess)
                            {
                            _Controller.Register(extension as IDockableExtension);
                            DebugHandler.Cle(string.Format("Portal Extension {0} loaded.", extension.Name), EventLogEntryType.SuccessAudit);

                            }
                        }
                    }

                if(success && CanStart())
                    {
                    // If the controller fails to start, everything loaded so far is released
                    // again.
                    success = _Controller.Start();
                    if(!success)
                        ReleaseInstance();
                    }
                }
            return success;
            }

        public bool ReleaseInstance()
            {
            AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;
            var success = _Controller.Stop();
            foreach(IDockableExtension dockableExtension in _Controller.DockedExtensions)
                {
                if(dockableExtension != this)
                    {
                    // Each sibling is released on its own, and its exceptions are swallowed so one
                    // failure does not stop the rest.
                    try
                        {
                        dockableExtension.ReleaseInstance();
                        }
                    catch { }
                    }
                }
            _Controller = null;
            return success;
            }

        private Controller _Controller;

        public bool CanStart()
            {
            return true;
            }

        #endregion IDockableExtension
        }
    }
