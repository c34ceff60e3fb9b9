/*
 * Runs as a Quartz job that, when triggered, builds mail content for one profile and sends it
 * through a mail server shared by all jobs. Execute returns at once and queues the real work on
 * the thread pool. Quartz therefore sees the job as finished before content is built or mail is
 * sent, and exceptions in that work never reach the scheduler. Progress and errors go to a
 * tab-separated text log beside the assembly, each line written by its own thread-pool item under
 * a shared lock, and errors also go to DebugEngine.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Quartz;
using Quartz.Util;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class MailAction : Identity, IJob
    {
        /// <summary>
        /// Static and shared by every job, so it must be assigned before a job fires. Otherwise the
        /// send throws a NullReferenceException, which executeWorker catches and logs.
        /// </summary>
        public static MailServer Server;

        static readonly string _LogFile;

        static MailAction()
        {
            Assembly asm = Assembly.GetExecutingAssembly();
            Uri uri = new Uri(asm.EscapedCodeBase);
            string executingFolder = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));
            _LogFile = Path.Combine(executingFolder, string.Format("{0}.action.log", asm.GetName().Name));
        }

        static readonly object _LogFileLock = new object();

        class LogEntry
        {
            public readonly string ID;
            public readonly int Count;
            public readonly string TimeStamp;
            public readonly EventLogEntryType EntryTpe;
            public readonly string Message;

            /// <summary>
            /// Counter shared by all entries in the process, starting at 1 and incremented for each
            /// entry created.
            /// </summary>
            static int _Count = 1;

            public LogEntry(string message, EventLogEntryType entryTpe, DateTimeKind kind)
            {
                ID = Guid.NewGuid().ToString();
                Count = _Count++;
                // Local time gets no zone suffix and UTC a trailing Z; the time is taken when the
                // entry is created, not when it is written.
                TimeStamp = kind == DateTimeKind.Utc ? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ") : DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
                EntryTpe = entryTpe;
                Message = message;
            }

            public string[] AsStrings()
            {
                return new string[] { ID, Count.ToString(), TimeStamp, EntryTpe.ToString(), Message };
            }
        }

        private void appendToLogFileWorker(object state)
        {
            LogEntry entry = state as LogEntry;
            if (entry == null)
            {
                return;
            }
            try
            {
                // The lock stops concurrent thread-pool writers from opening the file at once. The
                // file is reopened in append mode for each entry, and only the time stamp and
                // message are written.
                lock (_LogFileLock)
                {
                    using (TextWriter tw = new StreamWriter(_LogFile, true))
                    {
                        tw.WriteLine(string.Format("{0}\t{1}", entry.TimeStamp, entry.Message));
                        tw.Flush();
                    }
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void AppendToLogFileAsync(string Message, EventLogEntryType EntryTpe)
        {
            try
            {
                if (!string.IsNullOrEmpty(_LogFile))
                {
                    LogEntry entry = new LogEntry(Message, EntryTpe, DateTimeKind.Local);
                    // Queued items may run in any order, so lines can appear out of sequence in
                    // the file, though their time stamps still show when each was logged.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(appendToLogFileWorker), entry);
                }
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
        }

        private void executeWorker(object state)
        {
            string method = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            AppendToLogFileAsync(string.Format("Start method {0}", method), EventLogEntryType.Information);
            try
            {
                IJobExecutionContext context = state as IJobExecutionContext;
                if (context != null)
                {
                    // The profile is taken from the job's data map under the key "Profile"; a null
                    // profile throws on the next line and the catch logs it.
                    Profile profile = (context.JobDetail.JobDataMap as DirtyFlagMap<string, object>)["Profile"] as Profile;
                    ContentCreationEventArgs data = profile.HandleContentCreation(DateTime.Now);
                    // Mail is sent only when content creation returned data, did not cancel and
                    // marked the mail data as set.
                    if (data != null && !data.Cancel && data.MailDataSet)
                    {
                        AppendToLogFileAsync(string.Format("Continue method {0}, calling SendMailAsync()...", method), EventLogEntryType.Information);
                        Server.SendMailAsync(profile.Recipients, data.DisplayName, data.Subject, data.Body, data.Attachments);
                    }
                }
            }
            catch (Exception ex)
            {
                AppendToLogFileAsync(string.Format("Exception in method {0}: {1}", method, ex.Message), EventLogEntryType.Error);
                AppendToLogFileAsync(string.Format("Exception call stack: {0}", ex.StackTrace), EventLogEntryType.Information);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(method + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            AppendToLogFileAsync(string.Format("Finished method {0}", method), EventLogEntryType.Information);
        }

        public virtual Task Execute(IJobExecutionContext context)
        {
            string method = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
            AppendToLogFileAsync(string.Format("Start method {0}", method), EventLogEntryType.Information);
            // The context goes to the worker and is used after Execute has returned.
            ThreadPool.QueueUserWorkItem(new WaitCallback(executeWorker), context);
            AppendToLogFileAsync(string.Format("Finished method {0}", method), EventLogEntryType.Information);
            // Returned before the queued work runs.
            return Task.CompletedTask;
        }
    }
}
