/*
 * Process-wide mutable settings read by the rest of the program. They include a culture captured
 * when the class initializes, a number format whose decimal separator the static constructor fixes
 * to ".", and a date format string. Messaging and paging values follow, plus a cache of
 * LogFileWriter instances keyed by base name.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Messaging;
using VALTABEX.Project.Extensions.Connectivity.Storage;

namespace VALTABEX.Interface.Static
{
	public static class Config
	{
		/// <summary>
		/// A snapshot of the initializing thread's culture; later culture changes don't update it.
		/// </summary>
		public static readonly CultureInfo Culture = CultureInfo.CurrentCulture;

		public static readonly NumberFormatInfo DecimalDotNumber = new NumberFormatInfo();
		public static string DateTimeToStringFormat = "yyyy-MM-ddTHH:mm:ssZ";

		public static MessagingProviderType MessagingProvider = MessagingProviderType.Default;
		public static int HttpMessagingPort = 80;
		public static int TcpMessagingPort = 55505;
		public static TcpMessagingConcept TcpMessagingConcept = TcpMessagingConcept.SingleChannelBidirectional;
		public static bool UseTcpCompression = true;
		public static int LargeArrayPageSize = 10000;
		public static int ProjectInitializationWaitTimeout = 60000;

		public static bool CommunicationStopped = false;
		/// <summary>
		/// Forwards to the static MessageQueue.EnableConnectionCache, so the setting applies to the
		/// whole process rather than to this class alone.
		/// </summary>
		public static bool MsmqConnectionCache
		{
			get
			{
				return MessageQueue.EnableConnectionCache;
			}
			set
			{
				MessageQueue.EnableConnectionCache = value;
			}
		}

		public static Dictionary<string, LogFileWriter> LogFileWriters = new Dictionary<string, LogFileWriter>();
		/// <summary>
		/// Returns the cached writer for baseName. On a miss it creates and registers a new writer
		/// when createIfNotExisting is set, and otherwise returns null.
		/// </summary>
		public static LogFileWriter GetLogFileWriter(string baseName, bool createIfNotExisting)
		{
			var logFileWriter = LogFileWriters.ContainsKey(baseName) ? LogFileWriters[baseName] : null;

			if ((logFileWriter == null) && createIfNotExisting)
			{
				logFileWriter = new LogFileWriter(baseName);
				LogFileWriters[baseName] = logFileWriter;
			}

			return logFileWriter;
		}
		public static LogFileWriter GetLogFileWriter(string baseName)
		{
			return GetLogFileWriter(baseName, createIfNotExisting: false);
		}

		/// <summary>
		/// Runs once before any member is first used, so DecimalDotNumber formats with "." whatever
		/// Culture is.
		/// </summary>
		static Config()
		{
			DecimalDotNumber.NumberDecimalSeparator = ".";
		}
	}
}
