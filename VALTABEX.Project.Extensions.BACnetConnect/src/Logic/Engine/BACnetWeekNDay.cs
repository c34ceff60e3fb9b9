/*
 * Keeps a serializable month, week-of-month and day-of-week alongside an optional CBACnetWeekNDay
 * that is never serialized. Constructors either read the three values from the backing object or
 * write a template's values into it. Each private setter updates the backing object first and its
 * property only once that write succeeds. Getters and setters catch and log their own errors,
 * returning 0 or false. Copy moves another instance's values through the setters, and GetString
 * formats them for logs.
 */
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Reflection;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable]
    public class BACnetWeekNDay : Identity
    {
        /// <summary>
        /// Not serialized in either form, so after deserialization it is null and every setter
        /// returns false.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private readonly com.scadaengine.bacnet.CBACnetWeekNDay _BackingWeekNDay;

        #region *CONTRUCTION*

        /// <summary>
        /// Leaves the backing object null, so Copy on this instance always returns false and
        /// changes nothing.
        /// </summary>
        public BACnetWeekNDay() : base()
        {
            Month = 255; // unspecified
            WeekOfMonth = 255; // unspecified
            DayOfWeek = 255; // unspecified
        }

        /// <summary>
        /// A null argument or a read that throws leaves the affected value at 0.
        /// </summary>
        public BACnetWeekNDay(com.scadaengine.bacnet.CBACnetWeekNDay weekNDay) : base()
        {
            _BackingWeekNDay = weekNDay;
            Month = GetMonth();
            WeekOfMonth = GetWeekOfMonth();
            DayOfWeek = GetDayOfWeek();
        }

        // used to regularize a weekNDay so its unspecified parts align with wild card
        public BACnetWeekNDay(com.scadaengine.bacnet.CBACnetWeekNDay weekNDay, BACnetWeekNDay weekNDayTemplate) : base()
        {
            // Pushes the template's values into the passed object; a property changes only when
            // its write succeeds and otherwise stays at 0.
            _BackingWeekNDay = weekNDay; 
            SetMonth(weekNDayTemplate.Month);
            SetWeekOfMonth(weekNDayTemplate.WeekOfMonth);
            SetDayOfWeek(weekNDayTemplate.DayOfWeek);
        }

        #endregion

        /// <summary>
        /// The public setter bypasses the backing object, so assigning Month directly does not
        /// change the CBACnetWeekNDay.
        /// </summary>
        public int Month { get; set; }

        /// <summary>
        /// Returns 0 when there is no backing object or the read throws; the error is logged with
        /// the method name as a prefix, e.g. [GetMonth].
        /// </summary>
        private int GetMonth()
        {
            var retVal = 0;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    retVal = _BackingWeekNDay.GetMonth();
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// The backing object is written before Month, so Month is left as it was when the write
        /// throws; with no backing object it returns false.
        /// </summary>
        private Boolean SetMonth(int month)
        {
            var retVal = false;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    _BackingWeekNDay.SetMonth(month);
                    Month = month;
                    retVal = true;
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        public int WeekOfMonth { get; set; }

        /// <summary>
        /// Same pattern as GetMonth, reading the week of the month.
        /// </summary>
        private int GetWeekOfMonth()
        {
            var retVal = 0;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    retVal = _BackingWeekNDay.GetWeekOfMonth();
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Same order as SetMonth: backing object first, then WeekOfMonth.
        /// </summary>
        private Boolean SetWeekOfMonth(int weekOfMonth)
        {
            var retVal = false;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    _BackingWeekNDay.SetWeekOfMonth(weekOfMonth);
                    WeekOfMonth = weekOfMonth;
                    retVal = true;
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        public int DayOfWeek { get; set; }

        /// <summary>
        /// Same pattern as GetMonth, reading the day of the week.
        /// </summary>
        private int GetDayOfWeek()
        {
            var retVal = 0;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    retVal = _BackingWeekNDay.GetDayOfWeek();
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// Same order as SetMonth: backing object first, then DayOfWeek.
        /// </summary>
        private Boolean SetDayOfWeek(int dayOfWeek)
        {
            var retVal = false;

            try
            {
                if (_BackingWeekNDay != null)
                {
                    _BackingWeekNDay.SetDayOfWeek(dayOfWeek);
                    DayOfWeek = dayOfWeek;
                    retVal = true;
                }
            }
            catch (Exception x)
            {
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);
            }

            return retVal;
        }

        /// <summary>
        /// All three setters run even after one fails, because &amp;= on bool always evaluates its
        /// right side; the result is true only when all three succeed.
        /// </summary>
        public Boolean Copy(BACnetWeekNDay source)
        {
            if (DebugEngine.WantMethodAudit("BACnetWeekNDay.Copy"))
                DebugEngine.CreateLogEntry("BACnetWeekNDay.Copy\tSTART\t" + source.GetString(), EventLogEntryType.SuccessAudit);

            var retVal = true;

            try
            {
                // A null source throws here and is caught below, which returns false.
                retVal &= SetMonth(source.Month);
                retVal &= SetWeekOfMonth(source.WeekOfMonth);
                retVal &= SetDayOfWeek(source.DayOfWeek);
            }
            catch (Exception x)
            {
                retVal = false;
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);

                if (DebugEngine.WantMethodAudit("BACnetWeekNDay.Copy"))
                    DebugEngine.CreateLogEntry("BACnetWeekNDay.Copy\tEXCEPTION\t" + x.Message, EventLogEntryType.FailureAudit);
            }

            if (DebugEngine.WantMethodAudit("BACnetWeekNDay.Copy"))
                DebugEngine.CreateLogEntry("BACnetWeekNDay.Copy\tEND\t" + retVal, EventLogEntryType.SuccessAudit);

            return retVal;
        }

        /// <summary>
        /// No padding is applied: the default instance gives (255/255/255), and for example 3, 2
        /// and 5 give (3/2/5).
        /// </summary>
        public string GetString()
        {
            return String.Format("({0}/{1}/{2})", Month, WeekOfMonth, DayOfWeek);
        }
    }
}
