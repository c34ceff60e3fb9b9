/*
 * Keeps a serializable hour, minute, second and millisecond alongside an optional CBACnetTime that
 * is never serialized. The public properties are plain copies: constructors either read them from
 * the backing time or push a template's values into it. Each private setter writes the backing
 * time first and updates its property only when that write succeeded. Every getter and setter
 * catches and logs its own errors, returning 0 or false. Copy pulls another instance's four values
 * through those setters, and GetString formats the current values for logs.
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
    public class BACnetTime : Identity
    {
        /// <summary>
        /// Excluded from both binary and JSON serialization, so a deserialized instance has no
        /// backing time and all its setters return false.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private readonly com.scadaengine.bacnet.CBACnetTime _BackingTime;

        #region *CONTRUCTION*

        /// <summary>
        /// No backing time is set, so Copy on this instance always returns false and leaves the
        /// values unchanged.
        /// </summary>
        public BACnetTime() : base()
        {
            Hour = 255; // unspecified
            Minute = 255; // unspecified
            Second = 255; // unspecified
            // Evaluates to 2550, since 2550 % 10 is 0.
            MilliSecond = 2550 - 2550 % 10;
        }

        /// <summary>
        /// Each getter returns 0 when the time is null or its read throws, so a null argument gives
        /// (00:00:00.000).
        /// </summary>
        public BACnetTime(com.scadaengine.bacnet.CBACnetTime time) : base()
        {
            _BackingTime = time;
            Hour = GetHour();
            Minute = GetMinute();
            Second = GetSecond();
            MilliSecond = GetMilliSecond();
        }

        // used to regularize a time so its unspecified parts align with wild card
        public BACnetTime(com.scadaengine.bacnet.CBACnetTime time, BACnetTime timeTemplate) : base()
        {
            // The setters write the template's values into the passed time. A null time leaves
            // every property at 0, and a write that throws leaves only that property at 0.
            _BackingTime = time;
            SetHour(timeTemplate.Hour);
            SetMinute(timeTemplate.Minute);
            SetSecond(timeTemplate.Second);
            SetMilliSecond(timeTemplate.MilliSecond);
        }

        #endregion

        /// <summary>
        /// The public setter bypasses the backing time, so assigning Hour directly does not change
        /// the CBACnetTime.
        /// </summary>
        public int Hour { get; set; }

        /// <summary>
        /// Returns 0 both when there is no backing time and when the read throws; the error is
        /// logged with the method name as a prefix, e.g. "[GetHour] " followed by the message.
        /// </summary>
        private int GetHour()
        {
            var retVal = 0;

            try
            {
                if (_BackingTime != null)
                {
                    retVal = _BackingTime.GetHour();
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
        /// Writes the backing time before the property, so Hour changes only if that write did not
        /// throw; with no backing time it returns false and changes nothing.
        /// </summary>
        private Boolean SetHour(int hour)
        {
            var retVal = false;

            try
            {
                if (_BackingTime != null)
                {
                    _BackingTime.SetHour(hour);
                    Hour = hour;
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

        public int Minute { get; set; }

        /// <summary>
        /// Same pattern as GetHour: 0 on a missing backing time or a failed read.
        /// </summary>
        private int GetMinute()
        {
            var retVal = 0;

            try
            {
                if (_BackingTime != null)
                {
                    retVal = _BackingTime.GetMinute();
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
        /// Same order as SetHour: backing time first, then Minute, then true.
        /// </summary>
        private Boolean SetMinute(int minute)
        {
            var retVal = false;

            try
            {
                if (_BackingTime != null)
                {
                    _BackingTime.SetMinute(minute);
                    Minute = minute;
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

        public int Second { get; set; }

        /// <summary>
        /// Same pattern as GetHour, reading the second.
        /// </summary>
        private int GetSecond()
        {
            var retVal = 0;

            try
            {
                if (_BackingTime != null)
                {
                    retVal = _BackingTime.GetSecond();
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
        /// Same order as SetHour: backing time first, then Second.
        /// </summary>
        private Boolean SetSecond(int second)
        {
            var retVal = false;

            try
            {
                if (_BackingTime != null)
                {
                    _BackingTime.SetSecond(second);
                    Second = second;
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
        /// Not range-checked: any int is stored, including the 2550 set by the default constructor.
        /// </summary>
        public int MilliSecond { get; set; }

        private int GetMilliSecond()
        {
            var retVal = 0;

            try
            {
                if (_BackingTime != null)
                {
                    retVal = _BackingTime.GetMilliSecond();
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
        /// Same order as SetHour: backing time first, then MilliSecond.
        /// </summary>
        private Boolean SetMilliSecond(int milliSecond)
        {
            var retVal = false;

            try
            {
                if (_BackingTime != null)
                {
                    _BackingTime.SetMilliSecond(milliSecond);
                    MilliSecond = milliSecond;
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
        /// Copies through the setters, so it does nothing on an instance with no backing time and
        /// returns false there. Because &amp;= on bool does not short-circuit, all four setters run
        /// even after one fails, and the result is true only if all four succeed.
        /// </summary>
        public Boolean Copy(BACnetTime source)
        {
            if (DebugEngine.WantMethodAudit("BACnetTime.Copy"))
                DebugEngine.CreateLogEntry("BACnetTime.Copy\tSTART\t" + source.GetString(), EventLogEntryType.SuccessAudit);

            var retVal = true;

            try
            {
                // A null source throws here and is caught below, which makes the result false.
                retVal &= SetHour(source.Hour);
                retVal &= SetMinute(source.Minute);
                retVal &= SetSecond(source.Second);
                retVal &= SetMilliSecond(source.MilliSecond);
            }
            catch (Exception x)
            {
                retVal = false;
                var method = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(method + x.Message, EventLogEntryType.Error);

                if (DebugEngine.WantMethodAudit("BACnetTime.Copy"))
                    DebugEngine.CreateLogEntry("BACnetTime.Copy\tEXCEPTION\t" + x.Message, EventLogEntryType.FailureAudit);
            }

            if (DebugEngine.WantMethodAudit("BACnetTime.Copy"))
                DebugEngine.CreateLogEntry("BACnetTime.Copy\tEND\t" + retVal, EventLogEntryType.SuccessAudit);

            return retVal;
        }

        /// <summary>
        /// Format widths are minimums: 8, 5, 3 and 7 give (08:05:03.007), while the defaults 255
        /// and 2550 print in full as (255:255:255.2550).
        /// </summary>
        public string GetString()
        {
            return String.Format("({0:00}:{1:00}:{2:00}.{3:000})", Hour, Minute, Second, MilliSecond);
        }
    }
}
