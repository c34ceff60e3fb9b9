using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace VALTABEX.Project.Data.Export
{
    /// <summary>
    /// Contains base funtionality for all supported exportes.
    /// </summary>
    public class ExportBase : ExportAttributed
    {
        /// <summary>
        /// Markup for the type of meter history
        /// </summary>
        public static string DATA_TYPE_MARKUP_HISTORY = "{TYPE:HISTORY}";

        /// <summary>
        /// Markup for the type of meter values
        /// </summary>
        public static string DATA_TYPE_MARKUP_METER = "{TYPE:METER}";

        private DataType _dataType;
        private ExportType _exportType;
        private TemplateType _templateType;
        private string _templateFile;
        private string _creator;
        private string _description;
        /// <summary>
        /// Period timestamps accept an optional format after a colon, as in
        /// "{TIMESTAMP_PERIOD_BEGIN:yyyy-MM-dd}". The format cannot contain "}".
        /// </summary>
        private DateTime _timestampPeriodBegin;
        private DateTime _timestampPeriodEnd;
        private List<DataSection> _sections;

        private static readonly string _LogFile = null;
        private static readonly object _LogFileLock = new Object();

        /// <summary>
        /// Diagnostic logging is decided once, when the type is first used. Changing the switch
        /// later has no effect until the process restarts.
        /// </summary>
        static ExportBase()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string fileName = string.Format("{0}.log", assembly.GetName().Name);
            // Only the user-level variable is read, named after the assembly with ".log" appended.
            // A variable set only in the current process does not switch logging on.
            object onOff = Environment.GetEnvironmentVariable(fileName, EnvironmentVariableTarget.User);
            // Any casing of "on" enables logging. Any other value, or no variable at all, leaves
            // _LogFile null and logging off.
            if (onOff != null && onOff.ToString().ToLower() == "on")
            {
                // The code base is an escaped file URI, so the folder must be unescaped. Otherwise
                // a space in the path would stay "%20".
                Uri uri = new Uri(assembly.EscapedCodeBase);
                string folder = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));
                _LogFile = Path.Combine(folder, fileName);
            }
        }
        #region Private types and methods
        /// <summary>
        /// Contains one single logging entry.
        /// </summary>
        private class LogEntry
        {
            /// <summary>
            /// The Id of the log entry (aka GUID).
            /// </summary>
            public readonly string ID;
            /// <summary>
            /// The count of the log entry.
            /// </summary>
            public readonly int Count;
            /// <summary>
            /// The timestamp when the log entry was composed.
            /// </summary>
            public readonly string TimeStamp;
            /// <summary>
            /// The type of the log entry.
            /// </summary>
            public readonly EventLogEntryType EntryTpe;
            /// <summary>
            /// The message of the log entry.
            /// </summary>
            public readonly string Message;

            /// <summary>
            /// Shared by all entries and starts at 1, so Count numbers entries in the order they
            /// were created, on the caller's thread.
            /// </summary>
            private static int _Count = 1;

            /// <summary>
            /// Constructor to create a <see cref="LogEntry"/> object.
            /// </summary>
            /// <param name="message">The message for the new log entry.</param>
            /// <param name="entryTpe">The type of log entry to be created for.</param>
            /// <param name="kind">Indicates the timestamp should be UTC time or Local time.</param>
            public LogEntry(string message, EventLogEntryType entryTpe, DateTimeKind kind)
            {
                this.ID = System.Guid.NewGuid().ToString();
                this.Count = _Count++;
                // Only UTC timestamps carry the "Z" suffix.
                this.TimeStamp = kind == DateTimeKind.Utc
                    ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
                    : DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                this.EntryTpe = entryTpe;
                this.Message = message;
            }
            /// <summary>
            /// Converts the <see cref="LogEntry"/> instance into strings.
            /// </summary>
            /// <returns>The fields of the log entry as strings</returns>
            public string[] AsStrings()
            {
                // Field order is ID, Count, TimeStamp, EntryTpe, Message.
                return new string[] { this.ID, this.Count.ToString(), this.TimeStamp, this.EntryTpe.ToString(), this.Message };
            }
        }

        /// <summary>
        /// Internal method to append a <see cref="LogEntry"/> to the log file.
        /// </summary>
        /// <param name="state">The log entry to write to the log file</param>
        private static void appendToLogFileWorker(object state)
        {
            // The thread pool hands over a plain object. Anything other than a LogEntry is
            // ignored.
            if (state is LogEntry logEntry)
            {
                try
                {
                    // Pool threads can write at the same time. The lock keeps whole lines from
                    // interleaving and stops two writers opening the file at once.
                    lock (_LogFileLock)
                    {
                        // Append mode creates the file on first use and keeps earlier runs.
                        using (TextWriter logWriter = new StreamWriter(_LogFile, true))
                        {
                            // One tab-separated line per entry: timestamp, count, message. ID and
                            // entry type are not written.
                            logWriter.WriteLine(string.Format("{0}\t{1}\t{2}", logEntry.TimeStamp, logEntry.Count, logEntry.Message));
                            logWriter.Flush();
                        }
                    }
                }
                catch
                {
                    // swallow any exception
                }
            }
        }
        #endregion Private types and methods

        /// <summary>
        /// Internal method to append a <see cref="LogEntry"/> to the log file.
        /// </summary>
        /// <param name="Message">The message of the log entry</param>
        /// <param name="EntryTpe">The type of the log entry</param>
        internal static void AppendToLogFileAsync(string Message, EventLogEntryType EntryTpe)
        {
            try
            {
                // Does nothing when logging is off.
                if (!string.IsNullOrEmpty(ExportBase._LogFile))
                {
                    LogEntry logEntry = new LogEntry(Message, EntryTpe, DateTimeKind.Local);
                    // The write happens on a pool thread, so the caller never waits for file I/O.
                    // Lines may land out of call order, and Count shows the real order.
                    ThreadPool.QueueUserWorkItem(appendToLogFileWorker, logEntry);
                    // While logging is on, every message delays the caller by 20 ms.
                    // CreateExport(string) logs at least two messages, so each call costs at least
                    // 40 ms.
                    Thread.Sleep(20);
                }
            }
            catch
            {
                // swallow any exception
            }
        }

        /// <summary>
        /// Determines the datatype for the given template file.
        /// </summary>
        /// <param name="templateFile">The name of the template file</param>
        /// <returns>The datatype according th the given template type</returns>
        public static DataType GetDataType(string templateFile)
        {
            // Stays Unknown for an unsupported extension or on any exception.
            DataType result = DataType.Unknown;
            try
            {
                // The extension is lowercased, so ".CSV" matches too. A null file name throws here
                // and ends up as Unknown.
                string extension = Path.GetExtension(templateFile).ToLowerInvariant();
                switch (extension)
                {
                    case ".csv":
                        result = CsvExport.GetDataType(templateFile);
                        break;
                    case ".xlsx":
                        result = XlsxExport.GetDataType(templateFile);
                        break;
                    // A .pdfx template is inspected with the XLSX reader.
                    case ".pdfx":
                        result = XlsxExport.GetDataType(templateFile);
                        break;
                }
            }
            catch (Exception exception)
            {
                // Failures go to the console only, not to the log file.
                Console.WriteLine(exception.Message);
                if (exception.InnerException != null)
                {
                    Console.WriteLine(exception.InnerException.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Determines the templatetype for the given template file.
        /// </summary>
        /// <param name="templateFile">one of the supported template files (enumeration <see cref="TemplateType"/>)</param>
        /// <returns>The template type according to the given template file name</returns>
        public static TemplateType GetTemplateType(string templateFile)
        {
            TemplateType result = TemplateType.Unknown;
            try
            {
                // Only the name without folder and extension is compared, exactly and
                // case-sensitively, against each FileNameBase.
                string templateFileName = Path.GetFileNameWithoutExtension(templateFile);
                // Enum values come in ascending numeric order, and the first match wins.
                IEnumerable<TemplateType> templateTypes = Enum.GetValues(typeof(TemplateType)).Cast<TemplateType>();
                foreach(TemplateType templateType in templateTypes)
                {
                    if (templateFileName == templateType.GetAttributeValue<TemplateAttribute, string>(value => value.FileNameBase))
                    {
                        result = templateType;
                        break;
                    }
                }
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception.Message);
                if (exception.InnerException != null)
                {
                    Console.WriteLine(exception.InnerException.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Creates an instance of <see cref="ExportBase"/> which can finally export data
        /// </summary>
        /// <param name="exportType">one of the supported export types (enumeration <see cref="ExportType"/>)</param>
        /// <param name="templateType">one of the supported template types (enumeration <see cref="TemplateType"/>)</param>
        /// <param name="templateFolder">the folder containing the template file</param>
        /// <returns>an instance of <see cref="ExportBase"/> ready to export dta</returns>
        public static ExportBase CreateExport(ExportType exportType, TemplateType templateType, string templateFolder)
        {
            // Gives a log prefix such as "[ExportBase.CreateExport] ", including the trailing
            // space.
            string methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            // "(1)" and "(2)" tell the two overloads apart in the log, because both produce the
            // same method name.
            AppendToLogFileAsync(string.Format("Start method {0} (1)", methodName), EventLogEntryType.Information);
            ExportBase result = null;
            try
            {
                string fileName = templateType.GetAttributeValue<TemplateAttribute, string>(value => value.FileNameBase);
                string fileExt = exportType.GetAttributeValue<ExportTypeAttribute, string>(value => value.TemplateFileExtension);
                // The dot is inserted here, so TemplateFileExtension must not start with one.
                // FileNameBase "X" with extension "xlsx" gives "X.xlsx".
                string templateFileName = string.Format("{0}.{1}", fileName, fileExt);
                string templateFile = Path.Combine(templateFolder, templateFileName);
                // The export class is chosen by the path overload from the file extension.
                // exportType only contributes that extension.
                result = CreateExport(templateFile);
            }
            catch (Exception exception)
            {
                AppendToLogFileAsync(string.Format("Exception: {0}", exception.Message), EventLogEntryType.Error);
                // Inner exception and call stack are logged as Information, not as Error.
                if (exception.InnerException != null) AppendToLogFileAsync(string.Format("Inner exception: {0}", exception.InnerException.Message), EventLogEntryType.Information);
                AppendToLogFileAsync(string.Format("Exception call stack: {0}", exception.StackTrace), EventLogEntryType.Information);
            }
            AppendToLogFileAsync(string.Format("Finished method {0} (1)", methodName), EventLogEntryType.Information);
            // Null if the attribute lookup or the path overload failed.
            return result;
        }

        /// <summary>
        /// Creates an instance of <see cref="ExportBase"/> which can finally export data
        /// </summary>
        /// <param name="templateFile">The file used as template for the export</param>
        /// <returns>An instance of <see cref="ExportBase"/> ready to export data</returns>
        public static ExportBase CreateExport(string templateFile)
        {
            string methodName = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            AppendToLogFileAsync(string.Format("Start method {0} (2)", methodName), EventLogEntryType.Information);
            ExportBase result = null;
            try
            {
                // Case-insensitive. An unsupported extension leaves the result null.
                string extension = Path.GetExtension(templateFile).ToLowerInvariant();
                switch (extension)
                {
                    case ".csv":
                        // A CSV export gets no TemplateType, so it keeps the enum default.
                        result = new CsvExport
                        {
                            TemplateFile = templateFile,
                            DataType = CsvExport.GetDataType(templateFile)
                        };
                        break;
                    case ".xlsx":
                        result = new XlsxExport
                        {
                            TemplateFile = templateFile,
                            DataType = XlsxExport.GetDataType(templateFile),
                            TemplateType = ExportBase.GetTemplateType(templateFile)
                        };
                        break;
                    case ".pdfx":
                        // PDF exports take their data type from the XLSX reader, like GetDataType
                        // does.
                        result = new PdfExport
                        {
                            TemplateFile = templateFile,
                            DataType = XlsxExport.GetDataType(templateFile),
                            TemplateType = ExportBase.GetTemplateType(templateFile)
                        };
                        break;
                }
            }
            catch (Exception exception)
            {
                AppendToLogFileAsync(string.Format("Exception: {0}", exception.Message), EventLogEntryType.Error);
                if (exception.InnerException != null) AppendToLogFileAsync(string.Format("Inner exception: {0}", exception.InnerException.Message), EventLogEntryType.Information);
                AppendToLogFileAsync(string.Format("Exception call stack: {0}", exception.StackTrace), EventLogEntryType.Information);
            }
            AppendToLogFileAsync(string.Format("Finished method {0} (2)", methodName), EventLogEntryType.Information);
            // Null for an unsupported extension or after an exception; callers must check.
            return result;
        }

        /// <summary>
        /// Constructor for <see cref="ExportBase"/>.
        /// </summary>
        public ExportBase() : base()
        {
            // Sections starts empty, never null, so derived exports can add to it at once.
            this.Sections = new List<DataSection>();
        }

        /// <summary>
        /// Creates an output file according to template filled up with given record
        /// </summary>
        /// <param name="outputFile">The name of the output file</param>
        /// <returns>true if output file is created without any error, false otherwise</returns>
        public virtual bool CreateFile(string outputFile)
        {
            // Base exports create nothing; derived classes override this.
            return false;
        }

        /// <summary>
        /// The data type of the export
        /// </summary>
        public DataType DataType { get => _dataType; protected set => _dataType = value; }

        /// <summary>
        /// The export type of the export
        /// </summary>
        public ExportType ExportType { get => _exportType; protected set => _exportType = value; }

        /// <summary>
        /// The template type of the export
        /// </summary>
        public TemplateType TemplateType { get => _templateType; protected set => _templateType = value; }

        /// <summary>
        /// The template file of the export
        /// </summary>
        public string TemplateFile { get => _templateFile; protected set => _templateFile = value; }

        /// <summary>
        /// Record property which is exported using {CREATOR} template markup
        /// </summary>
        [Export(TemplateMarkup = "{CREATOR}")]
        public string Creator { get => _creator; set => _creator = value; }
        /// <summary>
        /// Record property which is exported using {DESCRIPTION} template markup
        /// </summary>
        [Export(TemplateMarkup = "{DESCRIPTION}")]
        public string Description { get => _description; set => _description = value; }
        /// <summary>
        /// Period property which is exported using {TIMESTAMP_PERIOD_BEGIN} or {TIMESTAMP_PERIOD_BEGIN:<formatStr>} template markup
        /// </summary>
        [Export(TemplateMarkup = @"\{TIMESTAMP_PERIOD_BEGIN(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampPeriodBegin { get => _timestampPeriodBegin; set => _timestampPeriodBegin = value; }
        /// <summary>
        /// Period property which is exported using {TIMESTAMP_PERIOD_END} or {TIMESTAMP_PERIOD_END:<formatStr>} template markup
        /// </summary>
        [Export(TemplateMarkup = @"\{TIMESTAMP_PERIOD_END(:(?<formatStr>[^}]+))?\}", IsRegex = true)]
        public DateTime TimestampPeriodEnd { get => _timestampPeriodEnd; set => _timestampPeriodEnd = value; }
        /// <summary>
        /// Collection of all sections provided with the export template
        /// </summary>
        public List<DataSection> Sections { get => _sections; set => _sections = value; }
    }
}
