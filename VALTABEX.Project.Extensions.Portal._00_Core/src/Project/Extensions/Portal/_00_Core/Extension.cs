#region Using directives

using System;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using VALTABEX.Project.Extensions.Portal._00_Core.Logic;
using VALTABEX.Project.Extensions.Portal._00_Core.Properties;

using ExtDirectStack;
using System.IO;

#endregion

namespace VALTABEX.Project.Extensions.Portal._00_Core
{
    /// <summary>
    /// 
    /// <remarks>
    /// The VALTABEX projects main class
    /// </remarks>
    /// 
    /// </summary>
    public class Extension : ExtensionBase, IDockableExtension
    {

        #region Constructors

        /// <summary>
        /// Standard-Constructor.
        /// <remarks>
        /// Sets the ID.
        /// Sets the name from the assemblies name
        /// Registers an AssemblyResolve-Event from a EmbeddedResource
        /// </remarks>
        /// </summary>
        public Extension()
        {
            // The code base is an escaped URI; its path is unescaped and reduced to the folder so
            // it can be used as a file path.
            Uri codeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(codeBase.AbsolutePath));

            // Since this is a portal extension, there are external assemblies
            // Try to load an External Assembly when one is requested
            Assembly returningAssembly = null;
            // The handler is attached to the whole AppDomain, so it is asked about every assembly
            // that fails to resolve, not only the ones this extension needs.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler((object sender, ResolveEventArgs args) =>
            {

                // Try and load embedded assembly

                lock (this)
                {
                    // returningAssembly is captured by the closure and shared between calls, so it
                    // is reset and set only while the lock is held.
                    returningAssembly = null;
                    // Only the simple name is used, so any requested version maps to the one
                    // embedded file. For example, "Foo, Version=..., Culture=neutral" looks up
                    // "VALTABEX.Project.Extensions.Portal._00_Core.ExternalAssemblies.Foo.dll".
                    string AssemblyFileName = string.Format("{0}.dll", new AssemblyName(args.Name).Name);
                    byte[] assemblyBytes = null;
                    // Only the simple name is used, so any requested version or culture maps to
                    // the single embedded file.
                    string resourceName = string.Format("VALTABEX.Project.Extensions.Portal._00_Core.ExternalAssemblies.{0}", AssemblyFileName);

                    using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        // A null stream means no such resource is embedded; the handler then
                        // returns null and the runtime's normal resolution failure follows.
                        if (resourceStream != null)
                        {
                            assemblyBytes = new byte[resourceStream.Length];
                            resourceStream.Read(assemblyBytes, 0, assemblyBytes.Length);
                        }
                    }
                    if (assemblyBytes != null && assemblyBytes.Length > 0)
                    {
                        // The assembly is loaded from bytes, so it has no file location on disk.
                        returningAssembly = Assembly.Load(assemblyBytes);
                    }

                    return returningAssembly;
                }
            });

            // The id is a fixed GUID string, so it stays the same on every load.
            _ID = "9dde2201-1387-4a6b-b853-611ae0875297";
            _Name = "VALTABEX.Project.Extensions.Portal._00_Core";
        }

        #endregion Constructors

        #region Properties

        public String Description
        {
            get
            {
                String myDescr = "VALTABEX.Project.Extensions.Portal._00_Core Extension-Template";
                // Attributes
                Object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute asm = (AssemblyDescriptionAttribute)attributes[0];
                    if (asm.Description != "")
                    {
                        myDescr = asm.Description;
                    }
                }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute asm = (AssemblyCopyrightAttribute)attributes[0];
                    if (asm.Copyright != "")
                    {
                        myDescr += " " + asm.Copyright;
                    }
                }
                return myDescr;
            }
        }

        public object Instance
        {
            get { return _Controller; }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// CanStart always returns true here. The "as" cast passes null to the Controller when
        /// state is not an IBCONProject.
        /// </summary>
        public bool LoadInstance(object state)
        {
            bool retVal = false;
            if (CanStart())
            {
                _Controller = new Controller(state as IBCONProject);
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Only drops the reference; Instance returns null afterwards until LoadInstance runs
        /// again.
        /// </summary>
        public bool ReleaseInstance()
        {
            _Controller = null;
            return true;
        }

        public Boolean CanStart()
        {
            return true;
        }

        #endregion Methods

        # region test

        /// <summary>
        /// Set once in the constructor and exposed read-only through AssemblyBasePath.
        /// </summary>
        private string _AssemblyBasePath;
        private Controller _Controller;

        public string AssemblyBasePath
        {
            get { return _AssemblyBasePath; }
        }

        #endregion
    }
}
