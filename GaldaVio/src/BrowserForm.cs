/*
 * Shows a web page in a borderless window that is dragged by its top panel and stretched
 * vertically by a grip in the bottom panel, while page script calls arrive through the tray-tool
 * extension object and are handled here by name. A user close only hides the window, and a page
 * whose title lacks an expected marker is replaced with a connection-error notice. The drag
 * handlers share _MouseOffset, set on mouse down and cleared on mouse up, as the sign that a move
 * or resize is under way.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio
{
    public class BrowserForm : Form
    {
        private readonly BrowserExtensionsTrayTool _BrowserExtensions = new BrowserExtensionsTrayTool();
        private readonly ManageViewHandler _ManageView;
        private Point? _MouseOffset;
        private Point? _WindowTopAndHeight;
        private readonly int _WindowWidth;
        private readonly int _HelpSpace;
        private int _PreviousAlarmsNew;
        private WebBrowser Browser;
        private PictureBox ButtonMin;
        private PictureBox ButtonClose;
        private Panel PanelTop;
        private Panel PanelBottom;
        private PictureBox ButtonResize;
        private IContainer components = null;

        public BrowserForm()
        {
            InitializeComponent();

            // Taken after InitializeComponent, so these hold the designer size; the help toggle
            // widens relative to this width.
            _WindowTopAndHeight = new Point(Top, Height);
            _WindowWidth = Width;
            _HelpSpace = 315;

            _BrowserExtensions.OnExtensionInvoke += _BrowserExtensions_OnExtensionInvoke;
            // Page script calls the extension object's public methods through window.external,
            // which raise the event handled below.
            Browser.ObjectForScripting = _BrowserExtensions;
        }

        public BrowserForm(ManageViewHandler ResetView) : this()
        {
            _ManageView = ResetView;
        }

        void _BrowserExtensions_OnExtensionInvoke(object sender, BrowserExtensions.InvokeEventArgs e)
        {
            // Calls with no name or no arguments are ignored, so every handled method must pass at
            // least one argument.
            if (string.IsNullOrEmpty(e.MethodName)) return;
            if (Extensions.ArrayIsNullOrEmpty(e.Parameters)) return;

            try
            {
                switch (e.MethodName)
                {
                    case "SetHelpVisibility":
                        // With a 990-pixel base width, showing help gives 1305 and hiding it
                        // restores 990.
                        Width = ((bool)e.Parameters[0]) ? _WindowWidth + _HelpSpace : _WindowWidth;
                        break;
                    case "DisplayAlarmsInfo":
                        // Index 1 is the new-alarm count, per the argument order of
                        // DisplayAlarmsInfo; the view is notified only on a rise, so 2 then 5
                        // notifies, while 5 then 3 only stores 3.
                        int aAlarmsNew = (int)e.Parameters[1];
                        if (aAlarmsNew > _PreviousAlarmsNew) _ManageView.Invoke(ManageViewFlags.mvfDisplayAlarmsInfo, e.Parameters);
                        _PreviousAlarmsNew = aAlarmsNew;
                        break;
                    case "ReloadApplication":
                        break;
                }
            }
            catch (Exception aEx)
            {
                // Wrong argument types and handler errors end up here and are only written to
                // debug output.
                Debug.WriteLine(aEx);
            }
        }

        public void Show(string ProjectUrl)
        {
            Browser.Url = new Uri(ProjectUrl);
            Show();
        }

        private void BrowserForm_VisibleChanged(object sender, EventArgs e)
        {
            ShowInTaskbar = Visible;
        }

        private void BrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Cancelling a user close keeps the form alive for later Show calls; closes for
                // other reasons proceed normally.
                Hide();
                e.Cancel = true;
                _ManageView.Invoke(ManageViewFlags.mvfLearnExternalVisibility, null);
            }
        }

        private void WindowEstateHandling_Start(object sender, MouseEventArgs e)
        {
            // Offset of the cursor from the window's top-left in screen coordinates: cursor
            // (500,300) on a window at (400,200) gives (100,100).
            _MouseOffset = new Point(Cursor.Position.X - Left, Cursor.Position.Y - Top);
        }

        private void WindowEstateHandling_Finish(object sender, MouseEventArgs e)
        {
            if (_MouseOffset.HasValue)
            {
                // The height stored here becomes the base for the next resize drag.
                _WindowTopAndHeight = new Point(Top, Height);
                _MouseOffset = null;
            }
        }

        private void PanelTop_DoubleClick(object sender, EventArgs e)
        {
            Top = 0;
            Height = Screen.AllScreens[0].WorkingArea.Height;
        }

        private void PanelTop_MouseMove(object sender, MouseEventArgs e)
        {
            if (_MouseOffset.HasValue)
            {
                // Keeps that offset while dragging, so moving the cursor to (520,310) puts the
                // window at (420,210).
                Left = Cursor.Position.X - _MouseOffset.Value.X;
                Top = Cursor.Position.Y - _MouseOffset.Value.Y;
            }
        }

        private void ButtonMin_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
        }

        private void ButtonClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void ButtonResize_MouseMove(object sender, MouseEventArgs e)
        {
            if (_MouseOffset.HasValue)
            {
                // Grows by the cursor's travel since mouse down: stored height 700, Top 100 and a
                // press at Y 780 give offset 680; at Y 830 the height becomes 700 + 730 - 680 =
                // 750.
                Height = _WindowTopAndHeight.Value.Y + (Cursor.Position.Y - Top) - _MouseOffset.Value.Y;
            }
        }

        private void Browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            // A title without this marker is treated as a failed connection and the body is
            // swapped for a fixed German notice.
            if (Browser.DocumentTitle.IndexOf("NORRETOR") == -1)
            {
                string aContent = "<div style='padding: 10px;'><b>Verbindung zum AEM Server konnte nicht hergestellt werden</b><br>Bitte prüfen Sie, ob in der Client-Konfiguration gültige Serverdaten hinterlegt sind und stellen Sie sicher,<br>dass der AEM Server ausgeführt wird und im Netzwerk erreichbar ist!</div>";
                Browser.Document.Body.InnerHtml = aContent;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(BrowserForm));
            this.Browser = new System.Windows.Forms.WebBrowser();
            this.ButtonMin = new System.Windows.Forms.PictureBox();
            this.ButtonClose = new System.Windows.Forms.PictureBox();
            this.PanelTop = new System.Windows.Forms.Panel();
            this.PanelBottom = new System.Windows.Forms.Panel();
            this.ButtonResize = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.ButtonMin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.ButtonClose)).BeginInit();
            this.PanelTop.SuspendLayout();
            this.PanelBottom.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ButtonResize)).BeginInit();
            this.SuspendLayout();
            // 
            // Browser
            // 
            this.Browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Browser.IsWebBrowserContextMenuEnabled = false;
            this.Browser.Location = new System.Drawing.Point(0, 23);
            this.Browser.MinimumSize = new System.Drawing.Size(20, 20);
            this.Browser.Name = "Browser";
            this.Browser.ScriptErrorsSuppressed = true;
            this.Browser.ScrollBarsEnabled = false;
            this.Browser.Size = new System.Drawing.Size(990, 654);
            this.Browser.TabIndex = 2;
            this.Browser.WebBrowserShortcutsEnabled = false;
            this.Browser.DocumentCompleted += this.Browser_DocumentCompleted;
            // 
            // ButtonMin
            // 
            this.ButtonMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonMin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonMin.Image = ((System.Drawing.Image)(resources.GetObject("ButtonMin.Image")));
            this.ButtonMin.Location = new System.Drawing.Point(950, 3);
            this.ButtonMin.Name = "ButtonMin";
            this.ButtonMin.Size = new System.Drawing.Size(15, 15);
            this.ButtonMin.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ButtonMin.TabIndex = 4;
            this.ButtonMin.TabStop = false;
            this.ButtonMin.Visible = false;
            this.ButtonMin.Click += this.ButtonMin_Click;
            // 
            // ButtonClose
            // 
            this.ButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonClose.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ButtonClose.Image = ((System.Drawing.Image)(resources.GetObject("ButtonClose.Image")));
            this.ButtonClose.Location = new System.Drawing.Point(968, 3);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new System.Drawing.Size(15, 15);
            this.ButtonClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ButtonClose.TabIndex = 5;
            this.ButtonClose.TabStop = false;
            this.ButtonClose.Click += this.ButtonClose_Click;
            // 
            // PanelTop
            // 
            this.PanelTop.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("PanelTop.BackgroundImage")));
            this.PanelTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.PanelTop.Controls.Add(this.ButtonClose);
            this.PanelTop.Controls.Add(this.ButtonMin);
            this.PanelTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.PanelTop.Location = new System.Drawing.Point(0, 0);
            this.PanelTop.Name = "PanelTop";
            this.PanelTop.Size = new System.Drawing.Size(990, 23);
            this.PanelTop.TabIndex = 6;
            this.PanelTop.DoubleClick += this.PanelTop_DoubleClick;
            this.PanelTop.MouseMove += this.PanelTop_MouseMove;
            this.PanelTop.MouseDown += this.WindowEstateHandling_Start;
            this.PanelTop.MouseUp += this.WindowEstateHandling_Finish;
            // 
            // PanelBottom
            // 
            this.PanelBottom.BackColor = System.Drawing.Color.Transparent;
            this.PanelBottom.Controls.Add(this.ButtonResize);
            this.PanelBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.PanelBottom.Location = new System.Drawing.Point(0, 677);
            this.PanelBottom.Name = "PanelBottom";
            this.PanelBottom.Size = new System.Drawing.Size(990, 23);
            this.PanelBottom.TabIndex = 8;
            // 
            // ButtonResize
            // 
            this.ButtonResize.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonResize.Cursor = System.Windows.Forms.Cursors.SizeNS;
            this.ButtonResize.Image = ((System.Drawing.Image)(resources.GetObject("ButtonResize.Image")));
            this.ButtonResize.Location = new System.Drawing.Point(968, 4);
            this.ButtonResize.Name = "ButtonResize";
            this.ButtonResize.Size = new System.Drawing.Size(15, 15);
            this.ButtonResize.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.ButtonResize.TabIndex = 6;
            this.ButtonResize.TabStop = false;
            this.ButtonResize.MouseMove += this.ButtonResize_MouseMove;
            this.ButtonResize.MouseDown += this.WindowEstateHandling_Start;
            this.ButtonResize.MouseUp += this.WindowEstateHandling_Finish;
            // 
            // BrowserForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(85)))), ((int)(((byte)(85)))), ((int)(((byte)(85)))));
            this.ClientSize = new System.Drawing.Size(990, 700);
            this.Controls.Add(this.Browser);
            this.Controls.Add(this.PanelBottom);
            this.Controls.Add(this.PanelTop);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(0, 700);
            this.Name = "BrowserForm";
            this.ShowInTaskbar = false;
            this.Text = "AEM Client";
            this.VisibleChanged += this.BrowserForm_VisibleChanged;
            this.MouseDown += this.WindowEstateHandling_Start;
            this.FormClosing += this.BrowserForm_FormClosing;
            ((System.ComponentModel.ISupportInitialize)(this.ButtonMin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.ButtonClose)).EndInit();
            this.PanelTop.ResumeLayout(false);
            this.PanelTop.PerformLayout();
            this.PanelBottom.ResumeLayout(false);
            this.PanelBottom.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ButtonResize)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
