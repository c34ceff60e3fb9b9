/*
 * Exercises the tray tool's main form through its context menu, its child screens and the script
 * object of its browser window. The stored server list in Settings.Default is state shared by all
 * tests, and each test sets it first. The assembly attribute therefore turns off parallel runs for
 * every test in this assembly. Field reads private fields of the form by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GaldaVio;
using GaldaVio.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VALTABEX.Tests {
	public class GaldaVioTests {

		/// <summary>
		/// GetField returns null for an unknown name, so a misspelt field fails here with a
		/// NullReferenceException rather than an assertion.
		/// </summary>
		static T Field<T>(object Owner, string Name) {
			return (T)Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
		}

		/// <summary>
		/// The item is found by its Name key, so renaming the menu item in the designer breaks
		/// these tests.
		/// </summary>
		static ToolStripMenuItem ServersMenu(FormMain Form) {
			return (ToolStripMenuItem)Form.ContextMenuStrip.Items["MenuItemServers"];
		}

		[Fact]
		public void ServerAddedOnConfigurationScreenIsSavedListedAndOpened() {
			// Starting from an empty list makes the added server the only one, which the form
			// opens at once after saving.
			Settings.Default.ServerConfiguration = "";
			using (FormMain form = new FormMain(false, false, 0)) {
				form.Show();
				// Opens the configuration screen through the menu as a user would. The screen is a
				// child control of the form, not a separate window.
				ServersMenu(form).DropDownItems["MenuItemServersConfig"].PerformClick();
				UserSettings settings = form.Controls.OfType<UserSettings>().Single();
				Assert.True(settings.Visible);
				// The text boxes are found by control name inside the settings screen.
				settings.Controls["TextServerLocation"].Text = "127.0.0.1:8080";
				settings.Controls["TextUserName"].Text = "admin";
				settings.Controls["TextUserPassword"].Text = "secret";
				((Button)settings.Controls["ButtonAdd"]).PerformClick();
				((Button)settings.Controls["ButtonSave"]).PerformClick();
				// The only server is opened at once; the info screen waits for the page
				Assert.Equal("Bitte warten, Serververbindung wird aufgebaut...", form.Controls.OfType<InfoScreen>().Single().Controls["LabelMessage"].Text);
			}
			// Reload rereads the stored settings, so the second form sees only what ButtonSave
			// persisted.
			Settings.Default.Reload();
			using (FormMain form = new FormMain(false, false, 0)) {
				form.Show();
				Assert.Equal("127.0.0.1:8080 (admin)", ServersMenu(form).DropDownItems[0].Text);
				// The password survives the round trip through the stored XML unchanged.
				ServerConfig server = Settings.Default.ServerConfiguration.ServerConfigsFromXML().Single();
				Assert.Equal("secret", server.UserPassword);
			}
		}

		[Fact]
		public void BrokenStoredServerListShowsTheInfoScreen() {
			// A stored value that is not a server list is treated as no servers at all.
			Settings.Default.ServerConfiguration = "no server list";
			using (FormMain form = new FormMain(false, false, 0)) {
				form.Show();
				InfoScreen info = form.Controls.OfType<InfoScreen>().Single();
				Assert.True(info.Visible);
				Assert.StartsWith("Es wurden noch keine Server konfiguriert", info.Controls["LabelMessage"].Text);
				// With no servers, the servers menu holds just its two fixed items.
				Assert.Equal(2, ServersMenu(form).DropDownItems.Count);
			}
		}

		[Fact]
		public void PageAlarmInfoAndHelpCallsReachTheTrayIconAndWindow() {
			// The second server's password holds & and +, which would break a query string if sent
			// unescaped.
			Settings.Default.ServerConfiguration = Extensions.ServerConfigsAsXML(new System.Collections.Generic.List<ServerConfig> { new ServerConfig { ServerLocation = "127.0.0.1:8080", UserName = "aem", UserPassword = "pw" }, new ServerConfig { ServerLocation = "127.0.0.1:8081", UserName = "aem", UserPassword = "p&w+1" } });
			using (FormMain form = new FormMain(false, true, 0)) {
				form.Show();
				ServersMenu(form).DropDownItems[0].PerformClick();
				// Clicking a server opens a separate BrowserForm, found among the application's
				// open forms. Its Tag holds the login address it navigated to.
				BrowserForm browser = Application.OpenForms.OfType<BrowserForm>().Single();
				Assert.Equal("http://127.0.0.1:8080/b-con/aem/?action=login&user=aem&pass=pw&lang=de", browser.Tag);
				BrowserExtensionsTrayTool page = (BrowserExtensionsTrayTool)((WebBrowser)browser.Controls["Browser"]).ObjectForScripting;
				// The tray icon is a private field, read by reflection to compare icon instances.
				NotifyIcon tray = Field<NotifyIcon>(form, "TrayIcon");
				System.Drawing.Icon normal = tray.Icon;
				// The page reports alarm counts through its scripting object. A rise in the count
				// swaps the tray icon for a different instance.
				page.DisplayAlarmsInfo(5, 2);
				Assert.NotSame(normal, tray.Icon);
				// A count that does not rise raises no new notification
				tray.Icon = normal;
				page.DisplayAlarmsInfo(5, 2);
				Assert.Same(normal, tray.Icon);
				// Showing the help widens the browser window by 315 pixels, and hiding it restores
				// the width.
				int width = browser.Width;
				page.SetHelpVisibility(true);
				Assert.Equal(width + 315, browser.Width);
				page.SetHelpVisibility(false);
				Assert.Equal(width, browser.Width);
				// The login travels escaped, so the site reads the password as it was stored
				ServersMenu(form).DropDownItems[1].PerformClick();
				// The & and + of the stored password arrive as %26 and %2B.
				Assert.Equal("http://127.0.0.1:8081/b-con/aem/?action=login&user=aem&pass=p%26w%2B1&lang=de", browser.Tag);
				// The browser form is an open form of its own, so it is disposed here explicitly
				// rather than by the main form's using block.
				browser.Dispose();
			}
		}
	}
}
