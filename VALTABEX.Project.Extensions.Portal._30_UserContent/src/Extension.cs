using System;
using System.ComponentModel;
using System.Reflection;
using System.IO;

using VALTABEX.Interface.Project;
using VALTABEX.Repository;
using VALTABEX.Project.Extensions.Portal.Interfaces;

namespace VALTABEX.Project.Extensions.Portal._30_UserContent
{
    public class Extension : ExtensionBase, IDockableExtension
    {
        string _AssemblyBasePath = null;
        public string AssemblyBasePath
        {
            get { return _AssemblyBasePath; }
        }

        /// <summary>
        /// Die Erweiterung speichern
        /// </summary>
        private Controller _Controller;

        #region Constructors
        public Extension() : base()
        {
            Uri baseUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            // EscapedCodeBase is a file URI whose AbsolutePath keeps escapes such as %20, so the
            // directory path is unescaped afterwards.
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(baseUri.AbsolutePath));

            // Each constructed Extension adds its own handler to the current AppDomain, and the
            // lock serializes calls on this instance.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                lock (this)
                {
                    Assembly returningAssembly = null;

                    string assemblyFileName = string.Format("{0}.dll", new AssemblyName(args.Name).Name);
                    byte[] assemblyContent = null;

                    string resourcePath = string.Format("VALTABEX.Project.Extensions.Portal._30_UserContent.ExternalAssemblies.{0}", assemblyFileName);
                    // A missing resource gives a null stream, so the handler returns null and the
                    // runtime's normal resolution failure follows.
                    using (Stream assemblyStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                    {
                        if (assemblyStream != null)
                        {
                            assemblyContent = new byte[assemblyStream.Length];
                            assemblyStream.Read(assemblyContent, 0, assemblyContent.Length);
                        }
                    }

                    // An empty embedded resource is treated like a missing one and also returns
                    // null.
                    if (assemblyContent != null && assemblyContent.Length > 0)
                    {
                        returningAssembly = Assembly.Load(assemblyContent);
                    }

                    return returningAssembly;
                }
            };

            _ID = "2264220d-936e-477a-b07d-dcb78589fdd3";
            _Name = "VALTABEX.Project.Extensions.Portal._30_UserContent";
        }
        #endregion  

        #region Attributes
        public string Description
        {
            get
            {
                string description = "VALTABEX.Project.Extensions.Portal._30_UserContent Extension-Template";
                object[] descriptionContent = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (descriptionContent.Length > 0)
                {
                    AssemblyDescriptionAttribute descriptionAttribute = (AssemblyDescriptionAttribute)descriptionContent[0];
                    if (descriptionAttribute.Description != String.Empty)
                        description = descriptionAttribute.Description;
                }

                descriptionContent = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (descriptionContent.Length > 0)
                {
                    AssemblyCopyrightAttribute descriptionAttribute = (AssemblyCopyrightAttribute)descriptionContent[0];
                    if (descriptionAttribute.Copyright != String.Empty)
                        description += " " + descriptionAttribute.Copyright;
                }

                return description;
            }
        }

        public object Instance
        {
            get { return _Controller; }
        }
        #endregion
        public bool LoadInstance(object state)
        {
            if (CanStart())
            {
                // The "as" cast yields null when state is not an IBCONProject, and the Controller
                // then holds a null project.
                _Controller = new Controller(state as IBCONProject);
                return true;
            }

            return false;
        }


        public bool ReleaseInstance()
        {
            // Afterwards Instance returns null until LoadInstance runs again.
            _Controller = null;
            return true;
        }

        public bool CanStart()
        {
            return true;
        }
    }
}
