using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Quartz;

namespace VALTABEX.Project.Extensions.AutoMailer
{
    /// <summary>
    /// When a profile's mail is sent: at the time of day of Time, on the days of Weekdays or, when
    /// DayOfMonth is set, on that day of the month, in the months of Months.
    /// </summary>
    public class Schedule
    {
        /// <summary>
        /// The scheduler all profiles' mails run on; the Controller creates and shuts it down.
        /// </summary>
        public static IScheduler Quartz;

        /// <summary>
        /// A UTC time is taken as the local time it stands for.
        /// </summary>
        public DateTime Time { get; set; }

        public Weekday Weekdays { get; set; }

        public int DayOfMonth { get; set; }

        public Month Months { get; set; }

        public static Schedule CreateFromValue(int value)
        {
            Schedule rval = new Schedule();
            rval.AdoptFromValue(value, DateTime.Today);
            return rval;
        }

        /// <summary>
        /// Sets the schedule from a send frequency: 0 daily, 1 weekly on Mondays, 2 monthly on the
        /// first, each at the time of day of time.
        /// </summary>
        public void AdoptFromValue(int value, DateTime time)
        {
            Time = time;
            Weekdays = value == 0 ? Weekday.Monday | Weekday.Tuesday | Weekday.Wednesday | Weekday.Thursday | Weekday.Friday | Weekday.Saturday | Weekday.Sunday
                     : value == 1 ? Weekday.Monday : Weekday.None;
            DayOfMonth = value == 2 ? 1 : 0;
            Months = Month.January | Month.February | Month.March | Month.April | Month.May | Month.June | Month.July | Month.August | Month.September | Month.October | Month.November | Month.December;
        }

        /// <summary>
        /// Schedules the profile's mail on Quartz, replacing the one scheduled for it before. A
        /// schedule without days or months is refused and logged.
        /// </summary>
        public bool Activate(Profile profile)
        {
            bool rval = false;
            try
            {
                // Quartz's cron names of days and months are the first three letters of ours.
                List<string> days = new List<string>();
                foreach (Weekday day in Enum.GetValues(typeof(Weekday)))
                {
                    if (day != Weekday.None && Weekdays.HasDay(day))
                    {
                        days.Add(day.ToString().Substring(0, 3).ToUpper());
                    }
                }
                List<string> months = new List<string>();
                foreach (Month month in Enum.GetValues(typeof(Month)))
                {
                    if (month != Month.None && Months.HasMonth(month))
                    {
                        months.Add(month.ToString().Substring(0, 3).ToUpper());
                    }
                }
                DateTime time = Time.Kind == DateTimeKind.Utc ? Time.ToLocalTime() : Time;
                string cron = string.Format("{0} {1} {2} {3} {4} {5}", time.Second, time.Minute, time.Hour,
                                            DayOfMonth > 0 ? DayOfMonth.ToString() : "?", string.Join(",", months), DayOfMonth > 0 ? "?" : string.Join(",", days));

                IJobDetail job = JobBuilder.Create<MailAction>().WithIdentity(profile.ID).Build();
                job.JobDataMap["Profile"] = profile;
                ITrigger trigger = TriggerBuilder.Create().WithIdentity(profile.ID).WithCronSchedule(cron).Build();
                Quartz.ScheduleJob(job, new ITrigger[] { trigger }, true).Wait();
                rval = true;
            }
            catch (Exception ex)
            {
                string m = string.Format("[{0}.{1}] ", MethodBase.GetCurrentMethod().DeclaringType.Name, MethodBase.GetCurrentMethod().Name);
                VALTABEX.Interface.Static.DebugEngine.CreateLogEntry(m + ex.GetBaseException().Message, EventLogEntryType.Error);
            }
            return rval;
        }
    }
}
