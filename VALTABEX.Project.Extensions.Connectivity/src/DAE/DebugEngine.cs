/*
 * Routes log messages to the console, the Windows event log, an external delegate and dated log
 * files, under switches read from machine-level environment variables. CreateLogEntry stamps an
 * entry and hands it to a thread-pool task. That worker stores the entry in a 1000-entry memory
 * buffer and then, only while State is on, writes it to each enabled target. Audit entries are
 * written only to a separate audit file. AppendToProjectLogFileAsync is a second path that writes
 * to a per-day file in ProjectLogFolder and ignores the switches. All static fields are shared by
 * every caller, and locks guard only the file writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Threading.Tasks;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{

	public static class DebugEngine
	{

		#region public delegates for detatched error handling
		public delegate void ExternalMessageHandler(string Message, EventLogEntryType EntryTpe);
		#endregion

		#region public fields

		/// <summary>
		/// Master switch: when false, the worker still buffers entries but writes them nowhere, and
		/// GetMethodName returns an empty string.
		/// </summary>
		public static bool State = false;
		public static bool Console = false;
		public static bool SystemEventLog = false;
		public static bool ExternalHandler = false;

		public static bool AuditEnabled = false;

		/// <summary>
		/// set any methods you want audited to 'true' by name, like so: DebugEngine.AuditMethods["DatabaseFramwork.setPolicyOptions"] = true;
		/// </summary>
		public static Dictionary<string, bool> AuditMethods = new Dictionary<string, bool>();
		/// <summary>
		/// set any tag you want audited to 'true' by name, like so: Dict["MYTAG"] = true;
		/// </summary>
		public static Dictionary<string, bool> AuditTags = new Dictionary<string, bool>();

		/// <summary>
		/// Day of year last used to build DailyLogFile and AuditLogFile. The value 0 never matches
		/// a real day (1 to 366), so the first write after start, or after a LogFile change,
		/// rebuilds both names.
		/// </summary>
		internal static int    DayCount        = 0;
		internal static string DailyLogFile    = string.Empty;
		internal static string AuditLogFile    = string.Empty;
		public static string ProjectLogFolder = string.Empty;
		private static readonly object _ProjectLogFileLock = new object();
        


		#endregion

		#region callback
		public static ExternalMessageHandler DebugMessageHandler;
		#endregion callback


		#region private fields

		/// <summary>
		/// Field initializers run before the static constructor, so the parameterless
		/// UpdateFromEnvironment reads variables under this prefix.
		/// </summary>
		private static string _DebugContext = "VALTABEX";
		private static string _LogFileBase  = "VALTABEX";
		private static string _LogFile = string.Empty;
		private static readonly object _LogFileLock = new object();
		private static Fifo<LogEntry> _LogBuffer = new Fifo<LogEntry>(1000);
		private static System.Diagnostics.EventLog BCONlog = new System.Diagnostics.EventLog();

		#endregion

        /// <summary>
        /// constructor
        /// initializes from current environment
        /// </summary>
        static DebugEngine()
        {
            UpdateFromEnvironment();
        }

        #region public methods


        /// <summary>
        /// load Debug settings from current application Enviroment
        /// </summary>
		public static void UpdateFromEnvironment(string debugContext)
        {
			if (string.IsNullOrEmpty(debugContext))
				return;

			_DebugContext = debugContext;
			// Any context other than the one fixed name gets a fixed suffix appended, and the
			// result becomes the base name of the project log files.
			_LogFileBase = (_DebugContext == "B-CON") ? _DebugContext : $"{_DebugContext}2B-CON";
			
            // defaults are defined in this class. define context specific values in the environment
            try
            {
				// Variables are read from machine scope and named
				// "<context>.DebugEngine.<switch>". A value of "on" in any letter case turns a
				// switch on, any other value turns it off, and a missing variable leaves the
				// current value unchanged.
				object prop = Environment.GetEnvironmentVariable($"{_DebugContext}.DebugEngine.State", EnvironmentVariableTarget.Machine);
				if (prop != null)
					DebugEngine.State = prop.ToString().ToLower() == "on";

				prop = Environment.GetEnvironmentVariable($"{_DebugContext}.DebugEngine.Console", EnvironmentVariableTarget.Machine);
				if (prop != null)
					DebugEngine.Console = prop.ToString().ToLower() == "on";

				prop = Environment.GetEnvironmentVariable($"{_DebugContext}.DebugEngine.SystemEventLog", EnvironmentVariableTarget.Machine);
				if (prop != null)
					DebugEngine.SystemEventLog = prop.ToString().ToLower() == "on";

				prop = Environment.GetEnvironmentVariable($"{_DebugContext}.DebugEngine.ExternalHandler", EnvironmentVariableTarget.Machine);
				if (prop != null)
					DebugEngine.ExternalHandler = prop.ToString().ToLower() == "on";

				prop = Environment.GetEnvironmentVariable($"{_DebugContext}.DebugEngine.LogFile", EnvironmentVariableTarget.Machine);
				if (prop != null)
				{
					// The path may contain "[DATE]", which the worker replaces once per day;
					// resetting DayCount forces that replacement on the next write.
					_LogFile = prop.ToString();
					DailyLogFile = _LogFile;
					AuditLogFile = _LogFile;
					DayCount = 0;
				}
            }
            catch
            {
            }
        }

        public static void UpdateFromEnvironment()
        {
            UpdateFromEnvironment(_DebugContext);
        }

        /// <summary>
        /// convenience method to query if we are auditing a method we might want to write to the log
        /// </summary>
        public static bool WantMethodAudit(string methodName)
        {
            return (AuditEnabled && AuditMethods.ContainsKey(methodName) && AuditMethods[methodName]);
        }
        /// <summary>
        /// convenience method to query if we are auditing a tag we might want to write to the log
        /// </summary>
        public static bool WantTagAudit(string tag)
        {
            return (AuditEnabled && AuditTags.ContainsKey(tag) && AuditTags[tag]);
        }
        #endregion

		#region private handlers

		private static void createLogEntryWorker(LogEntry logEntry)
		{
			// The entry is buffered before any filtering, so GetLogBufferAsStrings also sees
			// entries written nowhere because State is off or audits are disabled.
			_LogBuffer.Enqueue(logEntry);

			bool isAudit = logEntry.EntryTpe == EventLogEntryType.SuccessAudit
						   || logEntry.EntryTpe == EventLogEntryType.FailureAudit;
			if (isAudit && !AuditEnabled)
				return;

			if (State)
			{
				// Audit entries skip the console, event log and handler, and go only to the audit
				// file below.
				if (Console && !isAudit)
				{
					try
					{
						System.Console.WriteLine(string.Format("{0}\r\n{1}\r\n", logEntry.EntryTpe, logEntry.Message));
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}

				if (SystemEventLog && !isAudit)
				{
					try
					{
						// Creating an event source usually needs administrative rights; a failure
						// here is caught and only written to debug output, like failures at the
						// other targets.
						if (!EventLog.SourceExists("B-CON"))
							EventLog.CreateEventSource("B-CON", "Application");

						if (BCONlog.Source != "B-CON")
							BCONlog.Source = "B-CON";

						BCONlog.WriteEntry(logEntry.Message, logEntry.EntryTpe);
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}

				if (ExternalHandler && !isAudit && DebugMessageHandler != null)
				{
					try
					{
						DebugMessageHandler(logEntry.Message, logEntry.EntryTpe);
					}
					catch (Exception ex)
					{
						Debug.WriteLine(ex.Message);
					}
				}


				if (!string.IsNullOrEmpty(_LogFile))
				{
					try
					{
						lock (_LogFileLock)
						{
							// Example: a LogFile of "logs\app_[DATE].log" becomes
							// "logs\app_<yyyy-MM-dd>.log" using the UTC date, and audits go to
							// "logs\app_<yyyy-MM-dd>_audit.log". A path containing neither ".txt"
							// nor ".log" gets an audit name equal to the daily one.
							if (DateTime.UtcNow.DayOfYear != DayCount)
							{
								DayCount = DateTime.UtcNow.DayOfYear;
								DailyLogFile = _LogFile.Replace("[DATE]", DateTime.UtcNow.ToString("yyyy-MM-dd"));
								AuditLogFile = DailyLogFile.Replace(".txt", "_audit.txt").Replace(".log", "_audit.log");
							}

							// The file is opened and closed for each entry inside the lock, so
							// concurrent workers append whole lines without interleaving.
							using (TextWriter tW = new StreamWriter((isAudit ? AuditLogFile : DailyLogFile), append: true))
							{
								tW.WriteLine(string.Format("{0}\t{1}\t{2}", logEntry.TimeStamp, logEntry.Count, logEntry.Message));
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

		#region public methods



		public static void CreateLogEntry(string Message, EventLogEntryType EntryTpe)
		{
			// TimeStamp and Count are fixed here on the calling thread. The worker tasks may
			// finish in any order, so file lines can appear out of Count order.
			LogEntry logEntry = new LogEntry(Message, EntryTpe, System.DateTimeKind.Utc);
	
			Task.Run(() => createLogEntryWorker(logEntry));
		}
		public static void CreateLogEntry(string Message)
		{
			CreateLogEntry(Message, EventLogEntryType.Information);
		}


		public static void CreateLogEntry(object obj, EventLogEntryType EntryTpe)
		{
			// A null object is ignored and produces no entry.
			if (obj != null)
			{
				CreateLogEntry(obj.ToString(), EntryTpe);
			}
		}
		public static void CreateLogEntry(object obj)
		{
			CreateLogEntry(obj, EventLogEntryType.Information);
		}

		private static void appendToProjectLogFileWorker(LogEntry logEntry)
		{
			
			string fileName;
			try
			{
				// An empty or missing folder is replaced by the directory of the executing
				// assembly, and that value is kept in ProjectLogFolder for later calls.
				if (string.IsNullOrEmpty(ProjectLogFolder) || !Directory.Exists(ProjectLogFolder))
				{
					Uri uriCodeBase = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
					ProjectLogFolder = Path.GetDirectoryName(uriCodeBase.LocalPath);
				}

				// Uses the local date, unlike the UTC daily log; for example, base "X" gives
				// "X_<yyyy-MM-dd>.log".
				fileName = $"{_LogFileBase}_{System.DateTime.Now.ToString("yyyy-MM-dd")}.log";
				fileName = Path.Combine(ProjectLogFolder, fileName);

				lock (_ProjectLogFileLock)
				{
					using (TextWriter tW = new StreamWriter(fileName, append: true))
					{
						tW.WriteLine($"{logEntry.TimeStamp}\t{logEntry.Message}");
					}
				}
			}
			catch (Exception ex)
			{
				Debug.WriteLine(ex.Message);
			}

		}

        public static void AppendToProjectLogFileAsync(string Message, EventLogEntryType EntryTpe)
        {
			LogEntry logEntry = new LogEntry(Message, EntryTpe, System.DateTimeKind.Local);
            Task.Run(() => appendToProjectLogFileWorker(logEntry));
        }


		public static string GetMethodName()
		{
			string sMyMethodName = string.Empty;
			if (State)
			{
				// Skipping one frame drops GetMethodName itself, and GetFrame(1) then skips its
				// caller as well. The result therefore names the caller's caller, formatted like
				// "Ns.Type.Run(Int32 id, String name)".
				StackTrace sTrace = new StackTrace(1, false);
				MethodBase methodBase = sTrace.GetFrame(1).GetMethod();
				StringBuilder sb = new StringBuilder();
				sb.Append(methodBase.ReflectedType.FullName).Append(".").Append(methodBase.Name).Append("(");
				foreach (ParameterInfo pi in methodBase.GetParameters())
				{
					sb.Append(pi.ParameterType.Name).Append(" ").Append(pi.Name).Append(", ");
				}
				// Strips the trailing separator; a method with no parameters ends in "()".
				sb.Append(")").Replace(", )", ")");
				sMyMethodName = sb.ToString();
			}
			return sMyMethodName;
		}


		public static string[][] GetLogBufferAsStrings(EventLogEntryType entryTpe)
		{
			// HasFlag with a single entry type matches only that type, while (EventLogEntryType)0
			// matches every entry. Each row holds ID, Count, TimeStamp, the type name and Message.
			IEnumerable<string[]> arrays = _LogBuffer.ToArray().Where(logEntry => logEntry.EntryTpe.HasFlag(entryTpe)).Select(logEntry => logEntry.AsStrings());
			return arrays.ToArray();
		}

		#endregion
	}

}
