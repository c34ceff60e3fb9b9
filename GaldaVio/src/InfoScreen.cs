/*
 * Shows a message in a full-size panel, hidden at first, with a cancel button that sends a back
 * request through an optional ManageViewHandler.
 */
using System;
using System.Windows.Forms;

namespace GaldaVio {
	public sealed partial class InfoScreen : UserControl {
		ManageViewHandler _ManageView;
		
		public InfoScreen() {
			InitializeComponent();
			Dock = DockStyle.Fill;
			Visible = false;
		}

		public InfoScreen(string InitialMessage)
			: this() {
			LabelMessage.Text = InitialMessage;
		}

		public InfoScreen(ManageViewHandler ResetView)
			: this() {
			_ManageView = ResetView;
			ButtonCancel.Visible = _ManageView != null;
		}

		public void SetMessage(string Message, ManageViewHandler ResetView) {
			// The handler is replaced only when one is already set, so the one-argument overload
			// clears it and hides the button.
			if (_ManageView != null) _ManageView = ResetView;
			ButtonCancel.Visible = _ManageView != null;
			LabelMessage.Text = Message;
		}

		public void SetMessage(string Message) {
			SetMessage(Message, null);
		}

		private void ButtonCancel_Click(object sender, EventArgs e) {
			if (_ManageView != null) _ManageView(ManageViewFlags.mvfHistoryBack, null);
		}
	}
}
