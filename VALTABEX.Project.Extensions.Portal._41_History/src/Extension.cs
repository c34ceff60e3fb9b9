using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Portal.Interfaces;

namespace VALTABEX.Project.Extensions.Portal._41_History {
    public class Extension : VALTABEX.Project.Extensions.ExtensionBase, VALTABEX.Project.Extensions.Portal.Interfaces.IDockableExtension {

        public string AssemblyBasePath {
            get;
            private set; 
        }

        public Extension() {
            Uri uri = new Uri(System.Reflection.Assembly.GetExecutingAssembly().EscapedCodeBase);
            AssemblyBasePath = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));
            Assembly returningAssembly = null;
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) => {
                // The lock serializes loads because returningAssembly is one captured variable
                // shared by every invocation. It is reset first so an earlier result never leaks
                // into a later request.
                lock (this) {
                    returningAssembly = null;
                    string clientName = String.Format("{0}.dll", new AssemblyName(args.Name).Name);
                    byte[] b = null;
                    string ressName = String.Format("VALTABEX.Project.Extensions.Portal._41_History.ExternalAssemblies.{0}", clientName);
                    using (System.IO.Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ressName)) {
                        if (stream != null) {
                            b = new byte[stream.Length];
                            stream.Read(b, 0, b.Length);
                        }
                    }
                    if (b != null && b.Length > 0) {
                        returningAssembly = System.Reflection.Assembly.Load(b);
                    }
                }
                return returningAssembly;
            };

            // statische Attribute setzen
            this._ID = "aae68130-b20c-4f1d-88dd-7d9420bb10e0";
            this._Name = "VALTABEX.Project.Extensions.Portal._41_History";
        }

		#region rgb.IBCONObject Member
		public string Description {
			get {
				string strReturn = String.Format("VALTABEX.Project.Extensions.Portal._41_History Extension-Template");

				object[] attributes;
				attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
				if (attributes.Length > 0) {
					AssemblyDescriptionAttribute asmDesc = (AssemblyDescriptionAttribute)attributes[0];
					if (asmDesc.Description != String.Empty) {
						strReturn = asmDesc.Description;
					}
				}

				attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
				if (attributes.Length > 0) {
					AssemblyCopyrightAttribute asmCopyright = (AssemblyCopyrightAttribute)attributes[0];
					if (asmCopyright.Copyright != String.Empty) {
						strReturn += " " + asmCopyright.Copyright;
					}
				}
				
				return strReturn;
			}
		}

        private Controller _Controller;
        /// <summary>
        /// Null until LoadInstance(state) succeeds, and null again after ReleaseInstance.
        /// </summary>
        public object Instance {
            get {
                return _Controller;
            }
        }

		#endregion

		#region rgb.IBCONExtension Member

		public bool LoadInstance() {
			throw new NotImplementedException();
		}

		public bool LoadInstance(object state) {
			bool bLoaded = false;
            // When the check fails, nothing is created and false is returned. A state that is not
            // an IBCONProject reaches the Controller as null.
            if (this.CanStart()) {
                _Controller = new Controller(state as IBCONProject);
                bLoaded = true;
            }
            return bLoaded;
		}

		public bool ReleaseInstance() {
            this._Controller = null;
			return true;
		}
		#endregion

        #region Extension-Test
        /// <summary>
        /// Methode die in der Erweiterung prüfen sollte ob bestimmte Voraussetzungen erfüllt sind um die Erweiterung zu starten
        /// </summary>
        /// <returns></returns>
        public bool CanStart() {
            return DatabaseConnectionTester.TestConnection();
        }
        #endregion

    }
}
