// Source of the app that AppCompiler builds: a portal module in a window of its own. AppCompiler
// replaces the names in braces before compiling.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace VALTABEX.AppCenter.App
{
    /// <summary>
    /// Opens the module's page of the server and hands the page the operator's login through
    /// window.external (GetLogin, GetPassword).
    /// </summary>
    [ComVisible(true)]
    public class AppWindow : Form
    {
        // a key of 16 bytes followed by "login\0password", each byte XOR the key, as hex
        private const string Credentials = "{CREDENTIALS}";
        private const string ServerEndpoint = "{SERVER_ENDPOINT}";

        private string _Login;
        private string _Password;

        public AppWindow()
        {
            byte[] data = new byte[Credentials.Length / 2];
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = Convert.ToByte(Credentials.Substring(i * 2, 2), 16);
            }
            byte[] credentials = new byte[data.Length - 16];
            for (int i = 0; i < credentials.Length; i++)
            {
                credentials[i] = (byte)(data[16 + i] ^ data[i % 16]);
            }
            string[] loginAndPassword = Encoding.Default.GetString(credentials).Split('\0');
            _Login = loginAndPassword[0];
            _Password = loginAndPassword[1];

            Text = "{WINDOW_TITLE}";
            using (MemoryStream png = new MemoryStream(Convert.FromBase64String("{ICON_BASE64}")))
            {
                Icon = Icon.FromHandle(new Bitmap(png).GetHicon());
            }
            Size = new Size(1024, 768);

            WebBrowser browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.ObjectForScripting = this;
            Controls.Add(browser);
            browser.Navigate(ServerEndpoint + (ServerEndpoint.Contains("?") ? "&" : "?") + "module=" + Uri.EscapeDataString(Text) + "{ADDITIONAL_PARAMETERS}");
        }

        public string GetLogin()
        {
            return _Login;
        }

        public string GetPassword()
        {
            return _Password;
        }

        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new AppWindow());
        }
    }
}
