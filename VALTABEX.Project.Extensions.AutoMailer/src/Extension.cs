/*
 * Plugs the mail controller into the host as an extension. LoadInstance takes the host project,
 * builds a Controller from the settings in the assembly's .config file and starts it, and
 * ReleaseInstance stops it again. Instance exposes the running controller, and Description
 * assembles its display text from assembly attributes.
 */
using System.IO;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class Extension : ExtensionBase, IBCONExtension
    {
        private Controller _Controller;

        public Extension() 
        {
            _Controller = null;
            _ID = "ea30b008-f6a8-4a3a-8ddf-dce1d323f765";
            _Name = "VALTABEX.Project.Extensions.AutoMailer";
        }

        /// <summary>
        /// Namespace feeds the settings section name that the ExtensionMethods helpers look up.
        /// ExecutingAssembly is the file path that ExtensionSettings extends with .config.
        /// </summary>
        internal static readonly string Namespace = typeof(ExtensionMethods).Namespace;
        internal static readonly string ExecutingAssembly = Assembly.GetExecutingAssembly().Location;
        internal static readonly string AssemblyFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public string Description 
        {
            get
            {
                string rval = "Fabrikam extension for automated mail delivery.";
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyDescriptionAttribute adAttrib = (AssemblyDescriptionAttribute)attributes[0];
                    if (adAttrib.Description != string.Empty)
                    {
                        rval = adAttrib.Description;
                    }
                }
                attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyCopyrightAttribute acAttrib = (AssemblyCopyrightAttribute)attributes[0];
                    if (acAttrib.Copyright != string.Empty)
                    {
                        rval += " " + acAttrib.Copyright;
                    }
                }
                return rval;
            }
        }

        public object Instance 
        {
            get { return _Controller; }
        }

        public bool LoadInstance(object state)
        {
            IBCONProject project = state as IBCONProject;
            if (project == null)
            {
                throw new System.ArgumentException("'state' parameter must point to a valid IBCONProject instance.", "state");
            }

            // Settings are read from the config file on every load, so edits to that file take
            // effect at the next LoadInstance.
            _Controller = new Controller(project, ExtensionSettings.BuildFromConfig());
            return _Controller.Start();
        }

        public bool ReleaseInstance()
        {
            bool rval = _Controller.Stop();
            // If Stop reports failure the controller is kept, so Instance still returns it and a
            // later release can try again.
            if (rval)
            {
                _Controller = null;
            }
            return rval;
        }
    }   
}
