/*
 * Immutable log record holding a random ID, a sequence number, a formatted timestamp, the entry
 * type and a one-line message.
 */
using System;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
	public class LogEntry
	{
		public readonly string         ID;
		public readonly int        Count;
		public readonly string TimeStamp;
		public readonly System.Diagnostics.EventLogEntryType EntryTpe;
		public readonly string Message;

		public LogEntry(string message, System.Diagnostics.EventLogEntryType entryTpe, DateTimeKind kind)
		{
			ID = Guid.NewGuid().ToString();
			// Sequence numbers start at 1 and are shared by all entries.
			Count = _Count++;
			TimeStamp = (kind == DateTimeKind.Utc) ? System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") : System.DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");

			EntryTpe = entryTpe;
			// Newlines become spaces so each entry fits one log line; message must not be null.
			Message = message.Replace(Environment.NewLine, " ");
		}

		public string[] AsStrings()
		{
			return new string[] { ID, Count.ToString(), TimeStamp, EntryTpe.ToString(), Message };
		}

		private static int _Count = 1;
	}
}
