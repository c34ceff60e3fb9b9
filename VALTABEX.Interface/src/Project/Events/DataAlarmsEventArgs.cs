/*
 * Event data holding one data alarm, an array of alarms, or an array of strings. Result counters
 * are set by whichever constructor is used, and method metadata is optional. Helper methods format
 * the array entries through each alarm's ToString(format).
 */
namespace VALTABEX.Interface.Project.Events
{
    using Alarm;
    using Static;
    using System;

    public class DataAlarmsEventArgs : EventArgs
    {
        public readonly IDataAlarm DataAlarm;
        public readonly IDataAlarm[] DataAlarms;
        public readonly String[] DataAlarmStrings;
        public String[] GetItemsAsDataStrings(String FormatString)
        {
            var lst = new System.Collections.Generic.List<String>();
            // A null array or an empty format string yields an empty array. Null entries are
            // skipped, so the result can be shorter than DataAlarms.
            if (this.DataAlarms == null || FormatString == "")
                return lst.ToArray();
            foreach (var da in this.DataAlarms)
            {
                if (da != null)
                    lst.Add(da.ToString(FormatString));
            }
            return lst.ToArray();
        }
        public String GetItemsAsDataString(String FormatString, String LineSeparator)
        {
            // The separator also follows the last line. Two items with "\n" give "a\nb\n", and no
            // items give just the separator.
            return String.Join(LineSeparator, this.GetItemsAsDataStrings(FormatString)) + LineSeparator;
        }
        /// <summary>
        /// This is -1 when no single alarm was given and 1 otherwise. DataAlarmsResult is -1 or the
        /// array length, for example 3 for three alarms.
        /// </summary>
        public readonly Int32 DataAlarmResult = -1;
        public readonly Int32 DataAlarmsResult = -1;
        public readonly DateTime EventTime = DateTime.UtcNow;
        public readonly IMethodMetadata Metadata = new MethodMetadata();

        public DataAlarmsEventArgs()
        {
        }

        public DataAlarmsEventArgs(IDataAlarm DataAlarm)
        {
            this.DataAlarm = DataAlarm;
            if (DataAlarm != null)
                this.DataAlarmResult = 1;
        }

        public DataAlarmsEventArgs(IDataAlarm DataAlarm, IMethodMetadata Metadata) : this(DataAlarm)
        {
           
            this.Metadata = Metadata;
        }

        public DataAlarmsEventArgs(IDataAlarm[] DataAlarms)
        {
            this.DataAlarms = DataAlarms;
            if (DataAlarms != null)
                this.DataAlarmsResult = DataAlarms.Length;
        }

        public DataAlarmsEventArgs(IDataAlarm[] DataAlarms, IMethodMetadata Metadata) : this(DataAlarms)
        {

            this.Metadata = Metadata;
        }

        /// <summary>
        /// Leaves both result counters at -1.
        /// </summary>
        public DataAlarmsEventArgs(String[] DataAlarmStrings)
        {
            this.DataAlarmStrings = DataAlarmStrings;
        }

    }
}
