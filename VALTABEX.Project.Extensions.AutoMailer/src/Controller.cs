/*
 * Sets up and controls the mail extension: the constructor loads the saved configuration and
 * builds one mail server from the settings, shared by the configuration and MailAction. Start
 * creates the process-wide Quartz scheduler in Schedule.Quartz only when none exists, then
 * activates the configuration. Stop shuts that scheduler down, clears it, and saves the
 * configuration. Neither method throws: exceptions are logged and the method returns false.
 */
using VALTABEX.Interface.Project;
using Quartz;
using Quartz.Impl;
using System;
using System.Diagnostics;
using System.Reflection;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    public class Controller
    {
        public Controller(IBCONProject project, ExtensionSettings settings)
        {
            Project = project;
            Settings = settings;
            // The configuration comes from file first, so the settings-based mail server below
            // replaces any server it held.
            Configuration = Configuration.CreateFromFile();

            MailServer mailServer = new MailServer
            {
                Host = settings.MailServerHost,
                Port = settings.MailServerPort,
                EnableSsl = settings.MailServerEnableSsl,
                UserName = settings.MailServerUserName,
                Password = settings.MailServerPassword,
                DefaultSenderMailAddress = settings.DefaultSenderMailAddress
            };

            Configuration.MailServer = mailServer;
            // This is a static assignment, so the most recently constructed Controller's server is
            // the one MailAction uses.
            MailAction.Server = mailServer;
        }

        public IBCONProject Project { get; private set; }

        public ExtensionSettings Settings { get; private set; }

        public Configuration Configuration { get; private set; }

        public bool Start()
        {
            bool result = false;
            try
            {
                // Calling Start twice reuses the running scheduler instead of creating a second
                // one.
                if (Schedule.Quartz == null)
                {
                    ISchedulerFactory factory = new StdSchedulerFactory();
                    Schedule.Quartz = factory.GetScheduler().Result;
                    Schedule.Quartz.Start().Wait();
                }

                // This runs only after Schedule.Quartz exists and has started.
                Configuration.ActivateChanges();
                result = true;
            }
            catch (Exception ex)
            {
                var message = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }

        public bool Stop()
        {
            bool result = false;
            try
            {
                if (Schedule.Quartz != null)
                {
                    Schedule.Quartz.Shutdown().Wait();
                    // Clearing the field lets a later Start build a new scheduler, since a Quartz
                    // scheduler that has been shut down cannot be restarted.
                    Schedule.Quartz = null;
                }

                // If the shutdown throws, this save is skipped and Stop returns false.
                Configuration.SaveToFile();
                result = true;
            }
            catch (Exception ex)
            {
                var message = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }
            return result;
        }
    }
}
