/*
 * Runs a tray application whose window either hosts an embedded browser or, in AEM mode, opens
 * separate BrowserForm windows on a URL built from a configured server. On load, and whenever
 * ManageView reports a configuration change, maintainServersMenu rebuilds the server menus from
 * the stored settings and may open one server through openWebsite. Only one child control (info
 * screen, settings mask or browser) is visible at a time, switched by showSingleControl, which
 * remembers the previous one for ManageView's back request. A user close only hides the window
 * unless Quit was chosen or debug mode is on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using GaldaVio.Properties;

namespace GaldaVio {
	public partial class FormMain : Form {

		/// <summary>
		/// Win32 system-command message and its maximize code, used by WndProc to block maximizing.
		/// </summary>
		static int WM_SYSCOMMAND = 0x112;
		static int SC_MAXIMIZE = 0xF030;

		readonly string _ApplicationTitle;
		readonly bool _Debug;
		/// <summary>
		/// Chooses between separate BrowserForm windows (true) and the embedded Browser control
		/// (false).
		/// </summary>
		readonly bool _IsAEM;
		/// <summary>
		/// Zero-based index of the server that maintainServersMenu opens automatically; it is
		/// clamped there, so any value is accepted.
		/// </summary>
		readonly int _Connect;

		/// <summary>
		/// Stays false until FormMain_Load finishes, so position changes before that are not
		/// written to the settings.
		/// </summary>
		bool _RecordMove;
		bool _GrantClosing;
		/// <summary>
		/// True while the view-state menu item reads "Ausblenden", so the next click hides.
		/// </summary>
		private bool _VisibilityFlag = true;
		readonly List<BrowserForm> _ExternalBrowsers = new List<BrowserForm>();
		readonly FormAbout AboutBox = new FormAbout();
		readonly InfoScreen _InfoScreen;
		readonly UserSettings _UserSettings;
		/// <summary>
		/// Only these items are removed on a rebuild, which keeps the separator and the Configure
		/// item in the Servers submenu.
		/// </summary>
		readonly List<ToolStripMenuItem> _ServerMenuItems = new List<ToolStripMenuItem>();
		Control _LastControl;
		/// <summary>
		/// One-shot timer that delays the server menu after a left click; a double click disposes
		/// it first.
		/// </summary>
		System.Threading.Timer _ClickHandler;

		#region Intercept Windows Messages

		protected override void WndProc(ref Message m) {
			// The low four bits of wParam are reserved by Windows, so they are masked off before
			// comparing; a maximize request never reaches the base handler.
			if (m.Msg != WM_SYSCOMMAND || (m.WParam.ToInt32() & 0xFFF0) != SC_MAXIMIZE) {
				base.WndProc(ref m);
			}
		}

		#endregion

		#region Overriden Base Members

		public sealed override string Text {
			get { return base.Text; }
			set { base.Text = value; }
		}

		#endregion

		#region Manually Created Components

		public FormMain() {
			// InfoScreen and UserSettings are added beside the designer's Browser;
			// showSingleControl later keeps just one of them visible.
			InitializeComponent();
			var _InfoScreen = new InfoScreen {
				ContextMenuStrip = TrayContextMenu
			};
			this._InfoScreen = _InfoScreen;
			Controls.Add(_InfoScreen);
			var _UserSettings = new UserSettings(ManageView) {
				ContextMenuStrip = TrayContextMenu,
				Tag = "Konfiguration"
			};
			this._UserSettings = _UserSettings;
			Controls.Add(_UserSettings);
		}

		public FormMain(bool DebugMode, bool IsAEM, int Connect)
			: this() {
			_Debug = DebugMode;
			_IsAEM = IsAEM;
			_Connect = Connect;
			Browser.WebBrowserShortcutsEnabled = _Debug;
			_ApplicationTitle = _IsAEM ? "AEM Client" : "B-CON TrayTool";
			Text = _ApplicationTitle;
			TrayIcon.Text = _ApplicationTitle;
		}

		#endregion

		#region Event Handling

		private void FormMain_Load(object sender, EventArgs e) {
			Opacity = 1.0;
			// Builds the menus and opens a server when one is configured.
			maintainServersMenu(true, false);
			List<ServerConfig> configs = Settings.Default.ServerConfiguration.ServerConfigsFromXML();
			if (configs.Count == 0) {
				_InfoScreen.SetMessage("Es wurden noch keine Server konfiguriert. Bitte legen Sie in der Konfiguration wenigstens einen Server an, der für den Zugriff per Remote Client eingerichtet ist!");
				showSingleControl(_InfoScreen);
			}
			_RecordMove = true;
		}

		private void FormMain_Move(object sender, EventArgs e) {
			if (_RecordMove) {
				Settings.Default.WindowPositionLeft = Left;
				Settings.Default.WindowPositionTop = Top;
			}
		}

		private void FormMain_VisibleChanged(object sender, EventArgs e) {
			if (Visible) {
				// xMax is the position that puts the window in the bottom-right corner of the
				// first screen's working area. A stored -1 means no saved position and falls back
				// to that corner; other values are clamped, e.g. with xMax.X 1590 a saved left of
				// 1700 becomes 1590.
				Point xMax = new Point(Screen.AllScreens[0].WorkingArea.Width - Width, Screen.AllScreens[0].WorkingArea.Height - Height);
				Point xCache = new Point(Settings.Default.WindowPositionLeft, Settings.Default.WindowPositionTop);
				if (xCache.X == -1) xCache.X = xMax.X;
				if (xCache.Y == -1) xCache.Y = xMax.Y;
				Left = Math.Min(xCache.X, xMax.X);
				Top = Math.Min(xCache.Y, xMax.Y);
			}
		}

		private void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
			if (_Debug || _GrantClosing) {
				e.Cancel = false;
			}
			else {
				// Only a user close is turned into hiding; other reasons such as shutdown let the
				// form close.
				if (e.CloseReason == CloseReason.UserClosing) {
					Hide();
					MenuItemViewState.Text = "&Anzeigen";
					_VisibilityFlag = false;
					e.Cancel = true;
				}
			}
			// Settings, including the window position from FormMain_Move, are saved only when the
			// close goes ahead.
			if (!e.Cancel) Settings.Default.Save();
		}

		private void showSingleControl(Control ControlToShow) {
			// This function is a handler for the external visibility mechanism. It shows the control
			// which is to be attached and hides otherwise all others. Since we use this for the remote
			// configuration only, it will save the last used one that would be shown by the webbrowser
			// via history back.
			if (ControlToShow == null) return;
			foreach (Control current in Controls) {
				// The control visible before the switch is kept for a back request; showing the
				// already visible control makes _LastControl that same control.
				if (current.Visible) _LastControl = current;
				// Controls are matched by Name, not by reference.
				current.Visible = current.Name == ControlToShow.Name;
			}
			// A non-empty string Tag is appended to the title, as "Konfiguration" for the settings
			// mask.
			Text = String.IsNullOrEmpty((string)ControlToShow.Tag) ? _ApplicationTitle : String.Format("{0} - {1}", _ApplicationTitle, ControlToShow.Tag);
			Opacity = 1.0;
		}

		private bool maintainServersMenu(bool AutoOpenFirst, bool RestrictedAutoOpen) {
			// Cleanup
			foreach (ToolStripMenuItem item in _ServerMenuItems) MenuItemServers.DropDownItems.Remove(item);
			_ServerMenuItems.Clear();
			ServerContextMenu.Items.Clear();
			MenuItemServersSep.Visible = false;
			// Traverse the server cache and add new items from the server records
			int xIndex = 0;
			List<ServerConfig> configs = Settings.Default.ServerConfiguration.ServerConfigsFromXML();
			foreach (ServerConfig current in configs) {
				MenuItemServersSep.Visible = true;
				// Each server gets twin items, one in the Servers submenu and one in the
				// left-click ServerContextMenu; both carry the ServerConfig in Tag for
				// ServerMenuItem_Click.
				ToolStripMenuItem xRoot = new ToolStripMenuItem(current.ServerLocation) { Tag = current };
				if (!String.IsNullOrEmpty(current.UserName)) 
					xRoot.Text += String.Format(" ({0})", current.UserName);
				xRoot.Click += ServerMenuItem_Click;
				// Inserting at a rising index keeps servers in settings order above the separator
				// and Configure item.
				MenuItemServers.DropDownItems.Insert(xIndex, xRoot);
				ToolStripMenuItem xChild = new ToolStripMenuItem(current.ServerLocation) { Tag = current };
				if (!String.IsNullOrEmpty(current.UserName))
					xChild.Text += String.Format(" ({0})", current.UserName);
				xChild.Click += ServerMenuItem_Click;
				ServerContextMenu.Items.Insert(xIndex++, xChild);
				_ServerMenuItems.Add(xRoot);
			}
			if (configs.Count > 0 && AutoOpenFirst) {
				// With RestrictedAutoOpen a site is opened only if exactly one server exists.
				if (configs.Count > 1 && RestrictedAutoOpen) return false;
				// Clamps _Connect to the list, e.g. 4 with two servers gives 1 and -1 gives 0;
				// true means a site was opened.
				int xAutoIndex = Math.Max(Math.Min(_Connect, configs.Count - 1), 0);
				openWebsite(configs[xAutoIndex].ServerLocation, configs[xAutoIndex].UserName, configs[xAutoIndex].UserPassword);
				return true;
			} else return false;
		}

		private void openWebsite(string ServerLocation, string UserName, string UserPassword) {
			string culture = "de";
			string url = string.Format("http://{0}/b-con/{1}", ServerLocation, _IsAEM ? "aem/?action=login" : ("ds/?context=tray"));
			if (UserName != String.Empty) {
				url += String.Format("&user={0}&pass={1}&lang={2}", Uri.EscapeDataString(UserName ?? String.Empty), Uri.EscapeDataString(UserPassword ?? String.Empty), culture);
			} else {
				url += String.Format("&lang={0}", culture);
			}
			if (_IsAEM) {
				Opacity = 0.0;		// Make a flicker-free transition
				BrowserForm target = null;
				foreach (var browser in _ExternalBrowsers) {
					// A window already showing this exact URL is reused.
					if (browser.Tag as string == url) {
						target = browser;
						break;
					}
				}
				if (target == null) {
					// Otherwise the first window is reused, unless Control is held, which opens a
					// new one.
					if ((_ExternalBrowsers.Count > 0) && ((ModifierKeys & Keys.Control) != Keys.Control)) target = _ExternalBrowsers[0];
					else {
						target = new BrowserForm(ManageView);
						_ExternalBrowsers.Add(target);
					}
				}
				target.Tag = url;
				target.Show(url);
				target.Activate();
			}
			else {
				// The embedded browser stays hidden behind this message until
				// Browser_DocumentCompleted shows it.
				_InfoScreen.SetMessage("Bitte warten, Serververbindung wird aufgebaut...");
				showSingleControl(_InfoScreen);
				var xUri = new Uri(url);
				Browser.Url = xUri;
			}
		}

		private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e) {
			// Show the WebBrowser control inside the tray tool
			showSingleControl(Browser);
		}

		private void MenuItemViewState_Click(object sender, EventArgs e) {
			// A double click also raises MouseClick first, so disposing here stops that click's
			// delayed server menu.
			if (_ClickHandler != null) _ClickHandler.Dispose();		// tear off possible menu show request
			if (_VisibilityFlag) {
				foreach (BrowserForm browser in _ExternalBrowsers) browser.Hide();
				Hide();
				MenuItemViewState.Text = "&Anzeigen";
				_VisibilityFlag = false;
			} 
			else {
				// In AEM mode only the external windows are shown again, not the main form.
				if (_IsAEM) foreach (BrowserForm browser in _ExternalBrowsers) {
					browser.Show();
					browser.Activate();
				}
				else {
					Show();
					Activate();
				}
				MenuItemViewState.Text = "&Ausblenden";
				_VisibilityFlag = true;
			}
		}

		private void MenuItemServersConfig_Click(object sender, EventArgs e) {
			// Show configuration mask
			_UserSettings.LearnSettings(Settings.Default);
			showSingleControl(_UserSettings);
			Show();
			Activate();
			MenuItemViewState.Text = "&Ausblenden";
		}

		private void MenuItemAbout_Click(object sender, EventArgs e) {
			// Show about screen
			AboutBox.ShowDialog(this);
		}

		private void MenuItemQuit_Click(object sender, EventArgs e) {
			// Lets FormMain_FormClosing accept the close instead of hiding.
			_GrantClosing = true;
			Close();
		}

		/// <summary>
		/// Callback handed to UserSettings and BrowserForm; flags may be combined and run in this
		/// order, so a configuration change that opens a site suppresses the back step below.
		/// </summary>
		private void ManageView(ManageViewFlags Flags, object State) {
			// This kind of handler is implemented to allow the configuration mask inside the webbrowser
			// to change this ui according to user interaction inside that browser perimeter
			bool success = false;
			if ((Flags & ManageViewFlags.mvfConfigChanged) == ManageViewFlags.mvfConfigChanged) {
				Settings.Default.Save();
				// Auto-opens only when exactly one server exists.
				success = maintainServersMenu(true, true);
			}
			if ((Flags & ManageViewFlags.mvfShowContextMenu) == ManageViewFlags.mvfShowContextMenu) {
				// NotifyIcon's non-public ShowContextMenu displays its current ContextMenuStrip,
				// so the server menu is swapped in for the call and then restored.
				TrayIcon.ContextMenuStrip = ServerContextMenu;
				TrayIcon.GetType().InvokeMember("ShowContextMenu",
					BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod,
					null, TrayIcon, null);
				TrayIcon.ContextMenuStrip = TrayContextMenu;
			}
			if ((Flags & ManageViewFlags.mvfHistoryBack) == ManageViewFlags.mvfHistoryBack) {
				if (_IsAEM) {
					// No connections [anymore]
					this.Hide();
				} else {
					if (!success) {
						// A null _LastControl is ignored by showSingleControl.
						showSingleControl(_LastControl);
					}
				}
			}
			if ((Flags & ManageViewFlags.mvfLearnExternalVisibility) == ManageViewFlags.mvfLearnExternalVisibility) {
				// Ensure right visibility flag
				int count = 0;
				// Visible windows count +1 and hidden ones -1, so the sum equals Count only when
				// all are visible, including an empty list; e.g. two of three visible gives 1, not
				// 3.
				foreach (BrowserForm browser in _ExternalBrowsers) count += browser.Visible ? 1 : -1;
				if (count == _ExternalBrowsers.Count) {
					MenuItemViewState.Text = "&Ausblenden";
					_VisibilityFlag = true;
				} else {
					MenuItemViewState.Text = "&Anzeigen";
					_VisibilityFlag = false;
				}
			}
			if ((Flags & ManageViewFlags.mvfDisplayAlarmsInfo) == ManageViewFlags.mvfDisplayAlarmsInfo) {
				// State must be an object[] whose first two elements are the total and new alarm
				// counts as ints.
				object[] data = State as object[];
				if (!data.ArrayIsNullOrEmpty()) {
					int xAllCount = (int) data[0];
					int xNewCount = (int) data[1];
					TrayIcon.ShowBalloonTip(0, "Alarm & Event Manager", String.Format("Es liegen neue Alarme vor!\n\nAktuelle Gesamtzahl Alarme: {0} \nDavon neue Alarme: {1}", xAllCount, xNewCount), ToolTipIcon.Warning);
					// TrayIcon_MouseClick resets this icon on the next click.
					TrayIcon.Icon = Resources.IconNewAlarms;
				}
			}
		}

		#endregion

		#region Event handling for the server menu

		/// <summary>
		/// Shared by the items of both server menus.
		/// </summary>
		private void ServerMenuItem_Click(object sender, EventArgs e) {
			var item = sender as ToolStripMenuItem;
			if (item != null) {
				var server = item.Tag as ServerConfig;
				if (server != null) {
					openWebsite(server.ServerLocation, server.UserName, server.UserPassword);
				}
			}
		}

		#endregion

		private void TrayIcon_MouseClick(object sender, MouseEventArgs e) {
			TrayIcon.Icon = Resources.IconNormalOperation;
			if (e.Button == MouseButtons.Left) {
				// Due after 500 ms with period -1, so it fires once on a thread-pool thread;
				// Invoke runs ManageView on the UI thread.
				_ClickHandler = new System.Threading.Timer(param0 => {
					Invoke(new ManageViewHandler(ManageView), ManageViewFlags.mvfShowContextMenu, null);
					_ClickHandler.Dispose();
				}, null, 500, -1);
			}
		}
	}
}
