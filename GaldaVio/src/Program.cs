/*
 * Picks AEM or plain mode, reads command-line switches and starts FormMain, letting only one AEM
 * instance run across sessions.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GaldaVio {

	static class Program {

		#region Program start and aem mode check/init

		internal static bool IsAEM() {
			try {
				string xXmlContent;
				using (TextReader tReader = new StreamReader(Application.ExecutablePath + ".config")) {
					xXmlContent = tReader.ReadToEnd();
					tReader.Close();
				}
				// If the .config file can't be read, the executable path decides instead.
				return xXmlContent.IndexOf("<value>aem</value>") != -1;
			}
			catch {
				return Application.ExecutablePath.ToLower().IndexOf("traytool") != -1;
			}
		}

		[STAThread]
		static void Main(string[] Arguments) {
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Enable debug functionality
			bool xDebug = false, xAem = Program.IsAEM();
			int xConnect = 0;
			foreach (string current in Arguments) {
				if (current.ToLower().IndexOf("debug") != -1) xDebug = true;
				if (current.ToLower().IndexOf("miniapplet") != -1) xAem = false;
				// The switch needs exactly one leading character, so "/connect:2" matches;
				// Substring(9) skips it and "connect:", and the number becomes zero-based, here 1.
				// A failed parse leaves 0.
				if (current.ToLower().IndexOf("connect:") == 1) {
					if (Int32.TryParse(current.Substring(9), out xConnect)) xConnect--;
				}
			}
			// Single instance handling
			string xMutexName = xAem ? "Global\\965A357C-D241-4b47-91B3-F1A3F13F8D0E-AEM" : String.Format("Global\\{0}-DS", Guid.NewGuid());
			bool xMutexFound;
			// createdNew is false when the named mutex already exists, so that start returns at
			// once; the mutex stays open until Run returns.
			using (new Mutex(true, xMutexName, out xMutexFound)) {
				if (!xMutexFound) return;
				// Run main window
				Application.Run(new FormMain(xDebug, xAem, xConnect));
			}
		}
		#endregion
	}
}
