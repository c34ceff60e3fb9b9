using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Properties;

namespace GaldaVio {
	partial class FormMain {
		private IContainer components = null;

		protected override void Dispose(bool disposing) {
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.TrayIcon = new NotifyIcon(this.components);
			this.TrayContextMenu = new ContextMenuStrip(this.components);
			this.MenuItemViewState = new ToolStripMenuItem();
			this.MenuItemServers = new ToolStripMenuItem();
			this.MenuItemServersSep = new ToolStripSeparator();
			this.MenuItemServersConfig = new ToolStripMenuItem();
			this.MenuItemSep = new ToolStripSeparator();
			this.MenuItemAbout = new ToolStripMenuItem();
			this.MenuItemQuit = new ToolStripMenuItem();
			this.Browser = new WebBrowser();
			this.ServerContextMenu = new ContextMenuStrip(this.components);
			this.TrayContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// TrayIcon
			// 
			this.TrayIcon.ContextMenuStrip = this.TrayContextMenu;
			this.TrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TrayIcon.Icon")));
			this.TrayIcon.Text = "[TrayTool]";
			this.TrayIcon.Visible = true;
			this.TrayIcon.DoubleClick += new System.EventHandler(this.MenuItemViewState_Click);
			this.TrayIcon.MouseClick += new System.Windows.Forms.MouseEventHandler(this.TrayIcon_MouseClick);
			// 
			// TrayContextMenu
			// 
			this.TrayContextMenu.Items.AddRange(new ToolStripItem[] {
            this.MenuItemViewState,
            this.MenuItemServers,
            this.MenuItemSep,
            this.MenuItemAbout,
            this.MenuItemQuit});
			this.TrayContextMenu.Name = "TrayContextMenu";
			this.TrayContextMenu.Size = new System.Drawing.Size(153, 120);
			// 
			// MenuItemViewState
			// 
			this.MenuItemViewState.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.MenuItemViewState.Name = "MenuItemViewState";
			this.MenuItemViewState.Size = new System.Drawing.Size(152, 22);
			this.MenuItemViewState.Text = "&Ausblenden";
			this.MenuItemViewState.Click += new System.EventHandler(this.MenuItemViewState_Click);
			// 
			// MenuItemServers
			// 
			this.MenuItemServers.DropDownItems.AddRange(new ToolStripItem[] {
            this.MenuItemServersSep,
            this.MenuItemServersConfig});
			this.MenuItemServers.Name = "MenuItemServers";
			this.MenuItemServers.Size = new System.Drawing.Size(152, 22);
			this.MenuItemServers.Text = "&Server";
			// 
			// MenuItemServersSep
			// 
			this.MenuItemServersSep.Name = "MenuItemServersSep";
			this.MenuItemServersSep.Size = new System.Drawing.Size(158, 6);
			this.MenuItemServersSep.Visible = false;
			// 
			// MenuItemServersConfig
			// 
			this.MenuItemServersConfig.Name = "MenuItemServersConfig";
			this.MenuItemServersConfig.Size = new System.Drawing.Size(161, 22);
			this.MenuItemServersConfig.Text = "&Konfigurieren...";
			this.MenuItemServersConfig.Click += new System.EventHandler(this.MenuItemServersConfig_Click);
			// 
			// MenuItemSep
			// 
			this.MenuItemSep.Name = "MenuItemSep";
			this.MenuItemSep.Size = new System.Drawing.Size(149, 6);
			// 
			// MenuItemAbout
			// 
			this.MenuItemAbout.Name = "MenuItemAbout";
			this.MenuItemAbout.Size = new System.Drawing.Size(152, 22);
			this.MenuItemAbout.Text = "&Info...";
			this.MenuItemAbout.Click += new System.EventHandler(this.MenuItemAbout_Click);
			// 
			// MenuItemQuit
			// 
			this.MenuItemQuit.Name = "MenuItemQuit";
			this.MenuItemQuit.Size = new System.Drawing.Size(152, 22);
			this.MenuItemQuit.Text = "&Beenden";
			this.MenuItemQuit.Click += new System.EventHandler(this.MenuItemQuit_Click);
			// 
			// Browser
			// 
			this.Browser.ContextMenuStrip = this.TrayContextMenu;
			this.Browser.Dock = DockStyle.Fill;
			this.Browser.IsWebBrowserContextMenuEnabled = false;
			this.Browser.Location = new System.Drawing.Point(0, 0);
			this.Browser.MinimumSize = new System.Drawing.Size(20, 20);
			this.Browser.Name = "Browser";
			this.Browser.ScriptErrorsSuppressed = true;
			this.Browser.ScrollBarsEnabled = false;
			this.Browser.Size = new System.Drawing.Size(320, 480);
			this.Browser.TabIndex = 1;
			this.Browser.Visible = false;
			this.Browser.WebBrowserShortcutsEnabled = false;
			this.Browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.Browser_DocumentCompleted);
			// 
			// ServerContextMenu
			// 
			this.ServerContextMenu.Name = "ServerContextMenu";
			this.ServerContextMenu.Size = new System.Drawing.Size(61, 4);
			// 
			// FormMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(223)))), ((int)(((byte)(228)))), ((int)(((byte)(233)))));
			this.ClientSize = new System.Drawing.Size(320, 480);
			this.ContextMenuStrip = this.TrayContextMenu;
			this.Controls.Add(this.Browser);
			this.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormMain";
			this.Opacity = 0;
			this.ShowInTaskbar = false;
			this.Text = "[TrayTool]";
			this.FormClosing += new FormClosingEventHandler(this.FormMain_FormClosing);
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.VisibleChanged += new System.EventHandler(this.FormMain_VisibleChanged);
			this.Move += new System.EventHandler(this.FormMain_Move);
			this.TrayContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		#endregion

		private NotifyIcon TrayIcon;
		private ContextMenuStrip TrayContextMenu;
		private ToolStripMenuItem MenuItemViewState;
		private ToolStripSeparator MenuItemSep;
		private ToolStripMenuItem MenuItemQuit;
		private WebBrowser Browser;
		private ToolStripMenuItem MenuItemServers;
		private ToolStripMenuItem MenuItemServersConfig;
		private ToolStripSeparator MenuItemServersSep;
		private ContextMenuStrip ServerContextMenu;
		private ToolStripMenuItem MenuItemAbout;
	}
}
