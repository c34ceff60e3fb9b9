using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization
{
    public class Extension : VALTABEX.Project.Extensions.ExtensionBase, Interfaces.IDockableExtension
    {
        private string _AssemblyBasePath;
        private Controller _Controller;

        public string AssemblyBasePath
        {
            get { return _AssemblyBasePath; }
        }

        /// <summary>
        /// Standard-Konstruktor
        /// </summary>
        public Extension()
        {
            Uri executingPath = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);

            // our DLL is located in embedded assembly folder
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(executingPath.AbsolutePath));

            // use lambda expression to bind to resolve event
            Assembly returningAssembly = null;
            // Every constructed Extension adds one more handler to the AppDomain, and each handler
            // stays registered after ReleaseInstance.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // The captured returningAssembly variable is shared by all calls of this handler,
                // so the lock keeps concurrent resolves from overwriting each other's result.
                lock (this)
                {
                    returningAssembly = null;

                    // we have to assume, that attempted file have to be "*.dll"
                    string assemblyName = string.Format("{0}.dll",
                        new System.Reflection.AssemblyName(args.Name).Name);

                    byte[] ba = null;

                    string resourceName = string.Format("VALTABEX.Project.Extensions.Portal._60_Visualization.ExternalAssemblies.{0}", assemblyName);

                    using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream != null)
                        {
                            ba = new byte[stream.Length];
                            stream.Read(ba, 0, ba.Length);
                        }
                    }

                    // read bytes and load into appdomain
                    if (ba != null && ba.Length > 0)
                        returningAssembly = Assembly.Load(ba);

                    return returningAssembly;
                }
            };

            base._ID = "bbc69207-7b92-4cd2-a6be-5b32f97a6338";
            _Name = "VALTABEX.Project.Extensions.Portal._60_Visualization";
        }

        public string Description
        {
            get
            {
                string returningDescription = "VALTABEX.Project.Extensions.Portal._60_Visualization Extension-Template";
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);

                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute descriptionAttibute =
                            (AssemblyDescriptionAttribute)attributes[0];
                    if (descriptionAttibute.Description != "")
                    {
                        returningDescription = descriptionAttibute.Description;
                    }
                }

                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute descriptionAttibute = (AssemblyCopyrightAttribute)attributes[0];

                    if (descriptionAttibute.Copyright != "")
                    {
                        returningDescription += (" " + descriptionAttibute.Copyright);
                    }
                }

                return returningDescription;
            }
        }

        public object Instance
        {
            get { return _Controller; }
        }

        /// <summary>
        /// Laden der Instanz
        /// </summary>
        public bool LoadInstance(object state)
        {
            bool returningValue = false;

            if (this.CanStart())
            {
                // The as-cast gives the Controller a null project when state is not an
                // IBCONProject. Each successful call replaces any earlier controller.
                _Controller = new Controller(state as IBCONProject);
                returningValue = true;
            }

            return returningValue;
        }

        /// <summary>
        /// Freigeben der Instanz
        /// </summary>
        public bool ReleaseInstance()
        {
            // After this, Instance returns null until LoadInstance runs again.
            _Controller = null;

            return true;
        }

        /// <summary>
        /// Vorbedingung für Laden, bzw. freigeben
        /// </summary>
        public bool CanStart()
        {
            // No precondition is checked, so LoadInstance always creates a controller.
            return true;
        }
    }
}
