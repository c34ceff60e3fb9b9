using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.Connectivity.Storage
{

    /// <summary>
    /// Provides handling of a custom log file.
    /// </summary>
    public class LogFileWriter
    {

        /// <summary>
        /// Name of the handled log file.
        /// </summary>
        public string LogFileBaseName { get; private set; }

        /// <summary>
        /// Rule to use for renewing the log file.
        /// </summary>
        public Renew Renewal { get; private set; }

        /// <summary>
        /// Calculated queue to store log entries while they are awaiting being written to the log file.
        /// </summary>
        private Queue<LogEntry> _LogEntryQueue = new Queue<LogEntry>();

        /// <summary>
        /// Synchronisation object used for thread-safe operations on the _LogEntryQueue.
        /// </summary>
        private Object _QueueLock = new Object();

        /// <summary>
        /// Synchronisation object used for thread-safe operations on the log file.
        /// </summary>
        private Object _LogFileLock = new Object();

        /// <summary>
        /// Id-counter of the last written log entry.
        /// </summary>
        private Int32 _EntryCount = 1;

        /// <summary>
        /// Day of the year the current daily log file was created for.
        /// </summary>
        private Int32 _DayCount;

        /// <summary>
        /// Counter used before triggering that the log file needs to be renewed. Is set to 0 when not triggering.
        /// </summary>
        private Int32 _TriggerCount;

        /// <summary>
        /// Calculated name of the current log file to use.
        /// </summary>
        private String _CurrentLogFile = String.Empty;

        /// <summary>
        /// Gets the full path of the last written time-stamped log file.
        /// </summary>
        public string CurrentLogFile
        {
            // Reading this property can change the file name, so each write picks up a new day or
            // the first triggered name when it asks for the path.
            get
            {
                switch (Renewal)
                {
                    case Renew.Daily:
                        DateTime now = DateTime.Now;
                        // _DayCount starts at 0, which no DayOfYear equals, so the first read
                        // always builds "<base>_yyyy-MM-dd.log".
                        if (_DayCount != now.DayOfYear)
                        {
                            _DayCount = now.DayOfYear;
                            _CurrentLogFile = String.Format("{0}_{1}.log", LogFileBaseName, now.ToString("yyyy-MM-dd"));
                        }
                        break;
                    case Renew.Triggered:
                        // The first read in triggered mode starts run 1,
                        // "<base>_yyyy-MM-dd_001.log".
                        if (String.IsNullOrEmpty(_CurrentLogFile)) { TriggerRenew(); }
                        break;
                    case Renew.None:
                    default:
                        // Without renewal, one fixed "<base>.log" is used for the writer's whole
                        // lifetime.
                        if (String.IsNullOrEmpty(_CurrentLogFile)) { _CurrentLogFile = String.Format("{0}.log", LogFileBaseName); }
                        break;
                }
                return _CurrentLogFile;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileWriter"/> class writing into the given folder.
        /// </summary>
        public LogFileWriter(string baseName, string outputFolderPath, Renew renewal = Renew.Daily)
        {
            // If the folder does not exist or the name is empty, Ready stays false and every
            // append is silently dropped.
            if (Directory.Exists(outputFolderPath) && !String.IsNullOrEmpty(baseName))
            {
                LogFileBaseName = Path.Combine(outputFolderPath, baseName);
                Renewal = renewal;
                Ready = true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogFileWriter"/> class writing into the folder of the executing assembly.
        /// </summary>
        public LogFileWriter(string baseName, Renew renewal = Renew.Daily) : this(baseName, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), renewal) { }

        /// <summary>
        /// Enumeration used for determining when the log file is renewed.
        /// </summary>
        public enum Renew
        {

            /// <summary>
            /// The filename corresponds to the raw class name provided.
            /// </summary>
            None,

            /// <summary>
            /// Every day a new log file will be created.
            /// </summary>
            Daily,

            /// <summary>
            /// A new log file is only created when the <see cref="TriggerRenew()"/> method is invoked.
            /// </summary>
            Triggered

        }

        /// <summary>
        /// Signals to start writing a new log file.
        /// </summary>
        /// <returns>The running number of this new log file.</returns>
        public int TriggerRenew()
        {
            // The run number never resets, so it keeps counting across days. D3 pads to three
            // digits, and run 1000 simply grows to four. The date is taken at trigger time.
            _CurrentLogFile = String.Format("{0}_{1}_{2:D3}.log", LogFileBaseName, DateTime.Now.ToString("yyyy-MM-dd"), ++_TriggerCount);
            return _TriggerCount;
        }

        /// <summary>
        /// Starts execution parts of AppendEntryAsync that are expensive and thus need to be in their own thread.
        /// </summary>
        private void appendEntryWorker()
        {
            try
            {
                // One task is started per enqueued entry, and each task dequeues exactly one, so
                // the counts match. The file write happens inside the queue lock, so writes and
                // _EntryCount increments are serialized. Lines appear in enqueue order even if the
                // tasks run out of order.
                lock (_QueueLock)
                {
                    LogEntry entry = _LogEntryQueue.Dequeue();
                    if (entry != null)
                    {
                        // The file is opened in append mode and closed after each line. Columns
                        // are running number, time stamp, type and message, tab-separated. The
                        // number starts at 1 and continues across renewed files.
                        using (TextWriter sw = new StreamWriter(CurrentLogFile, true)) { sw.WriteLine(String.Format("{0}\t{1}\t{2}\t{3}", _EntryCount++, entry.TimeStamp, entry.EntryTpe, entry.Message)); }
                    }
                }
            }
            catch
            {
                // Never throw an exception when writing to the log handled by this class to avoid crashes.
            }
        }

        /// <summary>
        /// Starts writing an entry to the log file in an asynchronious thread.
        /// </summary>
        /// <param name="entry">The message to be written.</param>
        /// <param name="entryTpe">The type of message.</param>
        public void AppendEntryAsync(string entry, EventLogEntryType entryTpe)
        {
            try
            {
                if (Ready)
                {
                    LogEntry logEntry = new LogEntry(entry, entryTpe, DateTimeKind.Local);
                    lock (_QueueLock) { _LogEntryQueue.Enqueue(logEntry); }
                    // The task is not awaited, so a caller cannot tell when or whether the line
                    // was written.
                    Task.Run(() => appendEntryWorker());
                }
            }
            catch
            {
                // Never throw an exception when writing to the log handled by this class to avoid crashes.
            }
        }

        /// <summary>
        /// Starts writing an entry to the log file in an asynchronious thread.
        /// </summary>
        /// <param name="entryColumns">The message to be written.</param>
        /// <param name="entryTpe">The type of message.</param>
        public void AppendEntryAsync(string[] entryColumns, EventLogEntryType entryTpe) { AppendEntryAsync(String.Join("\t", entryColumns), entryTpe); }

        /// <summary>
        /// Gets whether this writer is active and ready or not.
        /// </summary>
        public Boolean Ready { get; private set; }

    }

}
