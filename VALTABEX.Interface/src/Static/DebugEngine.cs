/*
 * Diagnostic logging with switchable sinks: debug output, the Windows event log, an external
 * delegate and a text file. Flags can be set directly or reloaded from user-level environment
 * variables by UpdateFromEnvironment. ShowMonitor and HideMonitor write two of those variables and
 * then reload them, so the choice persists for the user. CreateLogEntry fixes the timestamp and
 * sequence number on the caller's thread and queues the entry to the thread pool. There the worker
 * writes to each enabled sink only if State is true at that moment, catching each sink's failure
 * so the other sinks still run.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Diagnostics;

namespace VALTABEX.Interface.Static
{
	public static class DebugEngine
	{
		/// <summary>
		/// Signature of DebugMessageHandler; it is invoked on a thread-pool thread, not on the
		/// thread that logged.
		/// </summary>
		public delegate void ExternalMessageHandler(string Message, EventLogEntryType EntryTpe);

		#region Debug instance declaration
		// controls debugger activity
		public static bool State = false;
		/// <summary>
		/// Each of these sink switches only takes effect while State is true.
		/// </summary>
		public static bool MSMQJournal = false;
		public static bool DebugWindow = false;
		public static bool SystemEventLog = false;
		public static bool ExternalHandler = false;
		/// <summary>
		/// An empty string disables file logging; any other value is used as a file path and
		/// appended to.
		/// </summary>
		public static string LogFile = string.Empty;

		/// <summary>
		/// Created lazily by ShowMonitor and reused; HideMonitor only hides it.
		/// </summary>
		internal static DebugMonitor MonitorWindow = null;
		/// <summary>
		/// Serializes file appends, because queued workers can run concurrently on different pool
		/// threads.
		/// </summary>
		internal static object LogFileLock = new object();

		public static ExternalMessageHandler DebugMessageHandler = null;
		#endregion

		/// <summary>
		/// A single event log instance whose Source the worker sets on first use.
		/// </summary>
		private static EventLog BCONlog = new EventLog();

		#region ShowMonitor()
		/// <summary>
		/// Sets the variables at user scope, then reloads every flag, so any other user-level
		/// switches already stored also take effect here.
		/// </summary>
		public static void ShowMonitor(string Title)
		{
			Environment.SetEnvironmentVariable("VALTABEX.DebugEngine.State", "on", EnvironmentVariableTarget.User);
			Environment.SetEnvironmentVariable("VALTABEX.DebugEngine.ExternalHandler", "on", EnvironmentVariableTarget.User);

			UpdateFromEnvironment();
			if (MonitorWindow == null)
				MonitorWindow = new DebugMonitor();
			MonitorWindow.Show(Title);
		}
		/// <summary>
		/// Turns both variables off and hides the window without discarding it, so the next
		/// ShowMonitor reuses the same instance.
		/// </summary>
		public static void HideMonitor()
		{
			Environment.SetEnvironmentVariable("VALTABEX.DebugEngine.State", "off", EnvironmentVariableTarget.User);
			Environment.SetEnvironmentVariable("VALTABEX.DebugEngine.ExternalHandler", "off", EnvironmentVariableTarget.User);

			UpdateFromEnvironment();
			if (MonitorWindow != null && MonitorWindow.Visible)
			{
				MonitorWindow.Hide();
			}
		}
		#endregion

		/// <summary>
		/// A variable that is absent leaves its flag unchanged. A present value turns the flag on
		/// only if it is "on" in any letter case, and anything else turns it off. LogFile is copied
		/// verbatim.
		/// </summary>
		public static void UpdateFromEnvironment()
		{
			var value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.State", EnvironmentVariableTarget.User);
			if (value != null)
				State = (value.ToString().ToLower() == "on");

            value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.MSMQJournal", EnvironmentVariableTarget.User);
            if (value != null)
                MSMQJournal = (value.ToString().ToLower() == "on");

			value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.DebugWindow", EnvironmentVariableTarget.User);
			if (value != null)
				DebugWindow = (value.ToString().ToLower() == "on");

			value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.SystemEventLog", EnvironmentVariableTarget.User);
			if (value != null)
				SystemEventLog = (value.ToString().ToLower() == "on");

			value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.ExternalHandler", EnvironmentVariableTarget.User);
			if (value != null)
				ExternalHandler = (value.ToString().ToLower() == "on");

			value = Environment.GetEnvironmentVariable("VALTABEX.DebugEngine.LogFile", EnvironmentVariableTarget.User);
			if (value != null)
				LogFile = (value.ToString());
		}

		/// <summary>
		/// One log record. ID is a new GUID. Count comes from the static counter, which starts at
		/// 1, and stays 0 when RaiseCounter is false.
		/// </summary>
		public class LogEntry
		{
			public readonly string ID;
			private static int _Count = 1;
			public readonly int Count;
			public readonly string TimeStamp;
			public readonly EventLogEntryType EntryTpe;
			public readonly string Message;

			public LogEntry(string message, EventLogEntryType entryTpe, DateTimeKind kind, bool RaiseCounter)
			{
				ID = Guid.NewGuid().ToString();

				if (RaiseCounter)
					Count = _Count++;

				// UTC stamps end in "Z"; local stamps carry no zone marker.
				TimeStamp = kind == DateTimeKind.Utc ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") : DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
				EntryTpe = entryTpe;
				Message = message;
			}
			public LogEntry(string message, EventLogEntryType entryTpe, DateTimeKind kind)
				: this(message, entryTpe, kind, true)
			{ }
			/// <summary>
			/// Order is ID, Count, TimeStamp, entry type, Message.
			/// </summary>
			public string[] AsStrings()
			{
				return new string[] { ID, Count.ToString(), TimeStamp, EntryTpe.ToString(), Message };
			}
		}

		#region createLogEntryWorker(object state)
		/// <summary>
		/// Any state that isn't a LogEntry is ignored. State is read when the worker runs, not when
		/// the entry was queued.
		/// </summary>
		static private void createLogEntryWorker(object state)
		{
			var entry = state as LogEntry;
			if (entry == null)
			{
				return;
			}

			if (State == true)
			{
				if (DebugWindow)
				{
					Debug.WriteLine(entry.TimeStamp + ": " + entry.Message);
				}

				if (SystemEventLog)
				{
					try
					{
						// Registers the source under the Application log if it is missing, then
						// binds the shared instance to it once.
						if (!EventLog.SourceExists("B-CON.net"))
							EventLog.CreateEventSource("B-CON.net", "Application");

						if (BCONlog.Source != "B-CON.net")
							BCONlog.Source = "B-CON.net";

						BCONlog.WriteEntry(entry.Message, entry.EntryTpe);
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}

				if (ExternalHandler && DebugMessageHandler != null)
				{
					try
					{
						DebugMessageHandler(entry.Message, entry.EntryTpe);
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}

				// The file is opened in append mode and closed for each entry, writing
				// "timestamp<TAB>message" under the lock.
				if (!string.IsNullOrEmpty(LogFile))
				{
					try
					{
						lock (LogFileLock)
						{
							using (var writer = new StreamWriter(LogFile, append: true))
							{
								writer.WriteLine(entry.TimeStamp + "\t" + entry.Message);
							}
						}
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}
			}
		}
		#endregion
		#region CreateLogEntry(string Message, EventLogEntryType EntryTpe)
		/// <summary>
		/// Returns before any output is written. Entries queued close together may be written in a
		/// different order, because pool items can run concurrently. The counter advances even
		/// while State is off.
		/// </summary>
		public static void CreateLogEntry(string Message, EventLogEntryType EntryTpe)
		{
			var entry = new LogEntry(Message, EntryTpe, DateTimeKind.Utc);
			ThreadPool.QueueUserWorkItem(createLogEntryWorker, entry);
		}
		#endregion
		#region CreateLogEntry(string Message)
		public static void CreateLogEntry(string Message)
		{
			CreateLogEntry(Message, EventLogEntryType.Information);
		}
		#endregion
		#region CreateLogEntry(object obj, EventLogEntryType EntryTpe)
		/// <summary>
		/// A null object produces no entry at all.
		/// </summary>
		public static void CreateLogEntry(object obj, EventLogEntryType EntryTpe)
		{
			if (obj != null)
			{
				CreateLogEntry(obj.ToString(), EntryTpe);
			}
		}
		#endregion
		#region CreateLogEntry(object obj)
		public static void CreateLogEntry(object obj)
		{
			CreateLogEntry(obj, EventLogEntryType.Information);
		}
		#endregion

		#region GetMethodName()
		/// <summary>
		/// Returns an empty string while State is off. Otherwise it formats a stack frame, for
		/// example "Ns.Type.Foo(Int32 a, String b)" or "Ns.Type.Foo()". The final Replace strips
		/// the trailing ", ".
		/// </summary>
		public static string GetMethodName()
		{
			string method = string.Empty;

			if (State == true)
			{
				//skip=1 means I'm interested in my caller method not in me
				var stackTrace = new StackTrace(1, false);

				// The trace already skips this method, so frame 1 is the method that called this
				// method's caller.
				var stackFrame = stackTrace.GetFrame(1);
				var methodBase = stackFrame.GetMethod();

				var sb = new StringBuilder();
				sb.Append(methodBase.ReflectedType.FullName).Append(".").Append(methodBase.Name).Append("(");

				foreach (var item in methodBase.GetParameters())
				{
					sb.Append(item.ParameterType.Name).Append(" ").Append(item.Name).Append(", ");
				}

				sb.Append(")").Replace(", )", ")");

				method = sb.ToString();
			}
			return method;
		}
		#endregion
	}
}
