/*
 * Shows DebugEngine messages in a read-only text box. Constructing the form sets
 * DebugEngine.DebugMessageHandler to its appendMessage, and each message is added as one line of
 * entry type, tab and text.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace VALTABEX.Interface.Static
{
	/// <summary>
	/// Window that lists the messages DebugEngine hands to its external handler.
	/// </summary>
	internal class DebugMonitor : Form
	{
		private readonly TextBox _Messages = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

		public DebugMonitor()
		{
			Size = new Size(640, 480);
			Controls.Add(_Messages);
			DebugEngine.DebugMessageHandler = appendMessage;
		}

		public void Show(string Title)
		{
			Text = Title;
			Show();
		}

		private void appendMessage(string Message, EventLogEntryType EntryTpe)
		{
			if (InvokeRequired)
			{
				// Messages may arrive on any thread, but the text box may only be touched on the
				// UI thread, so the call is re-posted there without blocking the sender.
				BeginInvoke(new DebugEngine.ExternalMessageHandler(appendMessage), Message, EntryTpe);
				return;
			}
			_Messages.AppendText(String.Format("{0}\t{1}{2}", EntryTpe, Message, Environment.NewLine));
		}
	}
}
