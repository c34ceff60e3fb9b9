/*
 * Edits the stored server list inside a host window, which it fills while starting hidden.
 * LearnSettings loads a working copy from Settings.ServerConfiguration, and the list and text
 * boxes edit only that copy. Selecting a row fills the boxes, Add validates the location and adds
 * or replaces an entry, and Remove deletes the selected one. Save writes the copy back as XML into
 * the Settings that LearnSettings received, so LearnSettings must run first. Save and Cancel then
 * ask the host to go back through the ManageViewHandler, and Save also flags the configuration as
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Properties;

namespace GaldaVio {
	public sealed class UserSettings : UserControl {
		/// <summary>
		/// Null when built with the parameterless constructor; Save and Cancel then notify nobody.
		/// </summary>
		readonly ManageViewHandler _ManageView;
		/// <summary>
		/// Row order matches the list box, so a selected index addresses the same entry here.
		/// </summary>
		readonly List<ServerConfig> _ServerConfigs = new List<ServerConfig>();
		Settings _Settings;

		private ListBox ListServers;
		private Label LabelServers;
		private Label LabelServerLocation;
		private TextBox TextServerLocation;
		private Label LabelUserName;
		private TextBox TextUserName;
		private Label LabelUserPassword;
		private TextBox TextUserPassword;
		private Button ButtonAdd;
		private Button ButtonRemove;
		private Button ButtonSave;
		private Button ButtonCancel;

		public UserSettings() {
			InitializeComponent();
			Dock = DockStyle.Fill;
			Visible = false;
		}

		public UserSettings(ManageViewHandler ResetView)
			: this() {
			_ManageView = ResetView;
		}

		internal void LearnSettings(Settings Source) {
			// Works on a copy of the stored server list until the user saves it
			_Settings = Source;
			_ServerConfigs.Clear();
			_ServerConfigs.AddRange(Source.ServerConfiguration.ServerConfigsFromXML());
			refreshServerList();
		}

		private void refreshServerList() {
			ListServers.Items.Clear();
			foreach (ServerConfig current in _ServerConfigs) {
				ListServers.Items.Add(String.IsNullOrEmpty(current.UserName) ? current.ServerLocation : String.Format("{0} ({1})", current.ServerLocation, current.UserName));
			}
			// Rebuilding drops the selection, so the boxes are cleared to match.
			TextServerLocation.Text = TextUserName.Text = TextUserPassword.Text = String.Empty;
		}

		private void ListServers_SelectedIndexChanged(object sender, EventArgs e) {
			if (ListServers.SelectedIndex < 0) return;
			ServerConfig xSelected = _ServerConfigs[ListServers.SelectedIndex];
			TextServerLocation.Text = xSelected.ServerLocation;
			TextUserName.Text = xSelected.UserName;
			TextUserPassword.Text = xSelected.UserPassword;
		}

		private void ButtonAdd_Click(object sender, EventArgs e) {
			// A record with the same server and user is replaced, any other one is added. The location
			// must form the page address that FormMain opens.
			string xLocation = TextServerLocation.Text.Trim();
			Uri xUri;
			if (xLocation == String.Empty || !Uri.TryCreate(String.Format("http://{0}/", xLocation), UriKind.Absolute, out xUri)) return;
			// The password is kept untrimmed, unlike the location and user name.
			ServerConfig xConfig = new ServerConfig { ServerLocation = xLocation, UserName = TextUserName.Text.Trim(), UserPassword = TextUserPassword.Text };
			// Match is exact and case-sensitive, so "srv01" with user "a" replaces an earlier
			// "srv01"/"a" entry but is added beside "srv01"/"b".
			int xIndex = _ServerConfigs.FindIndex(current => current.ServerLocation == xConfig.ServerLocation && current.UserName == xConfig.UserName);
			if (xIndex == -1) _ServerConfigs.Add(xConfig);
			else _ServerConfigs[xIndex] = xConfig;
			refreshServerList();
		}

		private void ButtonRemove_Click(object sender, EventArgs e) {
			if (ListServers.SelectedIndex < 0) return;
			_ServerConfigs.RemoveAt(ListServers.SelectedIndex);
			refreshServerList();
		}

		private void ButtonSave_Click(object sender, EventArgs e) {
			// Replaces the stored XML with the whole working copy, removals included.
			_Settings.ServerConfiguration = Extensions.ServerConfigsAsXML(_ServerConfigs);
			if (_ManageView != null) _ManageView(ManageViewFlags.mvfConfigChanged | ManageViewFlags.mvfHistoryBack, null);
		}

		private void ButtonCancel_Click(object sender, EventArgs e) {
			if (_ManageView != null) _ManageView(ManageViewFlags.mvfHistoryBack, null);
		}

		private Label createLabel(string Name, string Text, int Top) {
			return new Label { Name = Name, Text = Text, Location = new Point(15, Top), Size = new Size(288, 16) };
		}

		private Button createButton(string Name, string Text, int Left, int Top, EventHandler Click) {
			Button xButton = new Button { Name = Name, Text = Text, Location = new Point(Left, Top), Size = new Size(103, 28), UseVisualStyleBackColor = true };
			xButton.Click += Click;
			return xButton;
		}

		private void InitializeComponent() {
			this.SuspendLayout();
			this.LabelServers = createLabel("LabelServers", "Server:", 17);
			this.ListServers = new ListBox { Name = "ListServers", Location = new Point(15, 35), Size = new Size(288, 160) };
			this.ListServers.SelectedIndexChanged += new EventHandler(this.ListServers_SelectedIndexChanged);
			this.LabelServerLocation = createLabel("LabelServerLocation", "Serveradresse (Name oder IP[:Port]):", 205);
			this.TextServerLocation = new TextBox { Name = "TextServerLocation", Location = new Point(15, 223), Size = new Size(288, 21) };
			this.LabelUserName = createLabel("LabelUserName", "Benutzername:", 253);
			this.TextUserName = new TextBox { Name = "TextUserName", Location = new Point(15, 271), Size = new Size(288, 21) };
			this.LabelUserPassword = createLabel("LabelUserPassword", "Kennwort:", 301);
			this.TextUserPassword = new TextBox { Name = "TextUserPassword", Location = new Point(15, 319), Size = new Size(288, 21), PasswordChar = '*' };
			this.ButtonAdd = createButton("ButtonAdd", "&Übernehmen", 15, 352, this.ButtonAdd_Click);
			this.ButtonRemove = createButton("ButtonRemove", "&Entfernen", 200, 352, this.ButtonRemove_Click);
			this.ButtonSave = createButton("ButtonSave", "&Speichern", 15, 437, this.ButtonSave_Click);
			this.ButtonCancel = createButton("ButtonCancel", "&Abbrechen", 200, 437, this.ButtonCancel_Click);
			this.Controls.AddRange(new Control[] {
				this.LabelServers, this.ListServers, this.LabelServerLocation, this.TextServerLocation, this.LabelUserName, this.TextUserName,
				this.LabelUserPassword, this.TextUserPassword, this.ButtonAdd, this.ButtonRemove, this.ButtonSave, this.ButtonCancel });
			this.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.Name = "UserSettings";
			this.Size = new Size(320, 480);
			this.ResumeLayout(false);
		}
	}
}
