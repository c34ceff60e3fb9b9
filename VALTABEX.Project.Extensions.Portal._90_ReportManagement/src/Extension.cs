/*
 * Registers the report-management extension with the host. The constructor records the assembly
 * directory, hooks AppDomain.AssemblyResolve, and sets the extension ID and name. LoadInstance
 * creates the Controller only when CanStart passes and then loads AutoMailer through it; on
 * failure it releases again, so Instance is null unless that loading succeeded. The resolver
 * returns an already loaded assembly when one matches, loads assemblies named after this namespace
 * from the extension directory, and loads others from embedded ExternalAssemblies resources as
 * byte arrays.
 */
using System;
using System.Linq;
using System.Reflection;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Interface.Project;
using VALTABEX.Project.Extensions.Portal.Interfaces;
using System.IO;

namespace VALTABEX.Project.Extensions.Portal._90_ReportManagement
{
    public class Extension : VALTABEX.Project.Extensions.ExtensionBase, IDockableExtension
    {
        private string _AssemblyBasePath;
        private Controller _Controller;

        public string AssemblyBasePath
        {
            get
            {
                return _AssemblyBasePath;
            }
        }

        public Extension()
        {
            //Setup AssemblyResolving
            Uri executingAssemblyUri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            _AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(executingAssemblyUri.AbsolutePath));
            // The handler is subscribed for the whole AppDomain, so it is asked about any assembly
            // that fails to resolve there, not only this extension's.
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);

            _ID = "2f9b11e6-695d-4674-8dec-c8b6234b568f";
            _Name = "VALTABEX.Project.Extensions.Portal._90_ReportManagement";
        }

        public string Description
        {
            get
            {
                string retVal = "VALTABEX.Project.Extensions.Portal._90_ReportManagement Extension-Template";

                object[] attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attrs.Length > 0)
                {
                    var descriptionAttr = (AssemblyDescriptionAttribute)attrs[0];
                    if (descriptionAttr.Description != "")
                        retVal = descriptionAttr.Description;
                }

                attrs = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attrs.Length > 0)
                {
                    var descriptionAttr = (AssemblyCopyrightAttribute)attrs[0];
                    if (descriptionAttr.Copyright != "")
                        retVal += " " + descriptionAttr.Copyright;
                }

                return retVal;
            }
        }
        
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly retVal = null;
            byte[] assemblyData = null;

            // The lock serializes concurrent resolve requests that reach this instance.
            lock (this)
            {
                AssemblyName assemblyName = new AssemblyName(args.Name);
                var assemblyFileName = String.Format("{0}.dll", assemblyName.Name);

                var alreadyLoaded = from assembly in AppDomain.CurrentDomain.GetAssemblies()
                                    where assembly.GetName().FullName.StartsWith(assemblyName.FullName)
                                    select assembly;
                if (alreadyLoaded.Count() > 0)
                {
                    ExtDirectStack.DebugHandler.Cle(String.Format("Assembly {0} was already loaded! Returning reference to existing instance.", assemblyFileName), System.Diagnostics.EventLogEntryType.Information);
                    retVal = alreadyLoaded.First();
                }
                else if (assemblyFileName.StartsWith(this.GetType().Namespace))
                {
                    //hint: source directory and extension base directory are the same, because
                    //      the entry assembly of this project is the extension itself 
                    string sourceDirectory = Path.GetDirectoryName(Uri.UnescapeDataString(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).AbsolutePath));
                    retVal = Assembly.LoadFrom(Path.Combine(sourceDirectory, assemblyFileName));
                }
                else
                {
                    // To avoid loading the raw Portal Assembly into existing Portal-AppDomain it is loaded as byte buffer.
                    string resource = String.Format("{0}.ExternalAssemblies.{1}", this.GetType().Namespace, assemblyFileName);
                    Stream manifestStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource);
                    using (manifestStream)
                    {
                        // When no such resource exists, assemblyData stays null and the handler
                        // returns null for this request.
                        if (manifestStream != null)
                        {
                            ExtDirectStack.DebugHandler.Cle(String.Format("Reading Assembly {0} from Manifest {1}", assemblyFileName, this.GetType().Assembly.GetName().Name), System.Diagnostics.EventLogEntryType.Information);
                            // The buffer is sized to the stream's length and filled by a single
                            // Read call.
                            assemblyData = new byte[manifestStream.Length];
                            manifestStream.Read(assemblyData, 0, assemblyData.Length);
                        }
                    }
                }

                // Only the embedded-resource branch sets assemblyData, so only that branch loads
                // from bytes here.
                if (assemblyData != null && assemblyData.Length > 0)
                    retVal = Assembly.Load(assemblyData);
            }


            return retVal;
        }

        #region IDockableExtension Members

        public object Instance
        {
            get { return _Controller; }
        }

        public bool LoadInstance(object state)
        {
            bool retVal = false;

            // An existing controller reports success without loading AutoMailer again.
            if (_Controller == null)
            {
                if (this.CanStart())
                {
                    // The state is cast with "as", so a state of another type passes null to the
                    // Controller.
                    _Controller = new Controller(state as VALTABEX.Interface.Project.IBCONProject);
                    retVal = _Controller.LoadAutoMailer();
                }
                else
                    retVal = false;
            }
            else
                retVal = true;

            // After a failed AutoMailer load this unloads and clears the controller; when CanStart
            // fails, _Controller is still null.
            if(!retVal)
                this.ReleaseInstance(); 

            return retVal;
        }

        public bool ReleaseInstance()
        {
            // Always reports true, whatever UnloadAutoMailer returned.
            if (_Controller != null)
                _Controller.UnloadAutoMailer();
            _Controller = null;

            return true;
        }

        #endregion

        public bool CanStart()
        {
            int allowedUsers = -1;

            // The database test runs first and short-circuits. After that, either
            // IsLicensed(11002) must succeed, or GetAccessibleKeys must return no keys; it is only
            // called when IsLicensed fails.
            return DatabaseConnectionTester.TestConnection() && (DInterface.Dongle.Dongle.IsLicensed(11002) || DInterface.Dongle.Dongle.GetAccessibleKeys(out allowedUsers).Count() == 0);
        }
    }
}
