/*
 * Wraps a BACnet time-value entry in a serializable object. The entry is a time of day paired with
 * a typed value, and the Hour, Minute, Second, DataType and Value properties mirror the library
 * objects the entry was built from. One constructor reads those properties out of the library
 * objects. The other writes the given values into them through the private setters, which update
 * the library object first and the property second. Copy moves fields between two instances of the
 * same data type, and GetString formats one for logs. LogWriter appends dispatched values as
 * tab-separated lines to one log file per target location.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;

using com.scadaengine.bacnet;

using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    [Serializable()]
    public class BACnetTimeValue : Identity
    {
        /// <summary>
        /// Excluded from binary and JSON serialization, so an instance that is deserialized or made
        /// with the parameterless constructor has null backing fields. Its private setters then
        /// return false and change nothing, and its getters return 0 or null.
        /// </summary>
        [NonSerialized()]
        [JsonIgnore()]
        readonly CBACnetTimeValue _BackingTimeValue;
        /// <summary>
        /// Built from the time value's value in both constructors; GetValue and SetValue work only
        /// through this object and pick its getter or setter from DataType.
        /// </summary>
        [NonSerialized()]
        [JsonIgnore()]
        readonly CBACnetAny _BackingBACnetAny;

        /// <summary>
        /// Leaves both backing fields null; the public properties can still be assigned directly,
        /// but nothing reaches a library object.
        /// </summary>
        public BACnetTimeValue()
        { }

        /// <summary>
        /// DataType must be taken from the value's choice before GetValue runs, because GetValue
        /// switches on DataType; in the other order the value would be read as the default
        /// DataType.
        /// </summary>
        public BACnetTimeValue(CBACnetTimeValue timeValue)
        {
            _BackingTimeValue = timeValue;
            _BackingBACnetAny = new CBACnetAny(timeValue.GetValue());
            DataType = _BackingBACnetAny.GetChoice();
            Hour = GetHour();
            Minute = GetMinute();
            Second = GetSecond();
            Value = GetValue();
        }

        /// <summary>
        /// SetChoice runs before SetValue so the value is stored under the requested type, and
        /// DataType is assigned first because SetValue selects its setter from it. The setters'
        /// boolean results are ignored here, so a failed conversion is only logged and leaves that
        /// property at its default.
        /// </summary>
        public BACnetTimeValue(CBACnetTimeValue timeValue, BACnetApplicationTagNumber dataType, object value, int hour, int minute, int second)
        {
            _BackingTimeValue = timeValue;
            _BackingBACnetAny = new CBACnetAny(timeValue.GetValue());
            _BackingBACnetAny.SetChoice(dataType);
            DataType = dataType;
            SetValue(value);
            SetHour(hour);
            SetMinute(minute);
            SetSecond(second);
        }

        public BACnetApplicationTagNumber DataType { get; set; }

        public int Hour { get; set; }

        /// <summary>
        /// Returns 0 both when there is no backing time value and when the read throws, so a result
        /// of 0 does not by itself mean hour zero.
        /// </summary>
        int GetHour()
        {
            int result = 0;
            try
            {
                if (_BackingTimeValue != null)
                {
                    result = _BackingTimeValue.GetTime().GetHour();
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Writes the library time before the property, so on an exception or a null backing object
        /// Hour keeps its old value and the method returns false. The hour is passed on without a
        /// range check.
        /// </summary>
        bool SetHour(int hour)
        {
            bool result = false;
            try
            {
                if (_BackingTimeValue != null)
                {
                    _BackingTimeValue.GetTime().SetHour(hour);
                    Hour = hour;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }
        public int Minute { get; set; }
        /// <summary>
        /// Same pattern as GetHour: 0 when there is no backing object or the read fails.
        /// </summary>
        int GetMinute()
        {
            int result = 0;
            try
            {
                if (_BackingTimeValue != null)
                {
                    result = _BackingTimeValue.GetTime().GetMinute();
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Same order as SetHour: the library time is written first, and Minute changes only if
        /// that call succeeds.
        /// </summary>
        bool SetMinute(int minute)
        {
            bool result = false;
            try
            {
                if (_BackingTimeValue != null)
                {
                    _BackingTimeValue.GetTime().SetMinute(minute);
                    Minute = minute;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        public int Second { get; set; }

        /// <summary>
        /// Same pattern as GetHour, reading the seconds of the backing time.
        /// </summary>
        int GetSecond()
        {
            int result = 0;
            try
            {
                if (_BackingTimeValue != null)
                {
                    result = _BackingTimeValue.GetTime().GetSecond();
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Same order as SetHour: the library time is written first, and Second changes only if
        /// that call succeeds.
        /// </summary>
        bool SetSecond(int second)
        {
            bool result = false;
            try
            {
                if (_BackingTimeValue != null)
                {
                    _BackingTimeValue.GetTime().SetSecond(second);
                    Second = second;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        public object Value { get; set; }

        /// <summary>
        /// Uses the getter that matches DataType. For NULL and for any tag type not listed, such as
        /// a character string, the result stays null, as it does when the read throws.
        /// </summary>
        object GetValue()
        {
            object result = null;
            try
            {
                if (_BackingBACnetAny != null)
                {
                    switch (DataType)
                    {
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_NULL:
                            result = null;
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_BOOLEAN:
                            result = _BackingBACnetAny.GetBoolean();
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                            result = _BackingBACnetAny.GetUnsignedInteger();
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SIGNED_INT:
                            result = _BackingBACnetAny.GetSignedInteger();
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_REAL:
                            result = _BackingBACnetAny.GetReal();
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_ENUMERATED:
                            result = _BackingBACnetAny.GetEnumerated();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Converts value with Convert to the type DataType needs and stores it. A null value
        /// converts to false or 0. A long such as 3000000000 makes Convert.ToInt32 throw, so the
        /// method logs, returns false and leaves Value unchanged. For a tag type not listed nothing
        /// is written to the library object, yet Value is updated and true is returned.
        /// </summary>
        bool SetValue(object value)
        {
            bool result = false;
            try
            {
                if (_BackingBACnetAny != null)
                {
                    switch (DataType)
                    {
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_NULL:
                            _BackingBACnetAny.SetNull();
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_BOOLEAN:
                            _BackingBACnetAny.SetBoolean(Convert.ToBoolean(value));
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNSIGNED_INT:
                            _BackingBACnetAny.SetUnsignedInteger(Convert.ToInt32(value));
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SIGNED_INT:
                            _BackingBACnetAny.SetSignedInteger(Convert.ToInt32(value));
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_REAL:
                            _BackingBACnetAny.SetReal(Convert.ToSingle(value));
                            break;
                        case BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_ENUMERATED:
                            _BackingBACnetAny.SetEnumerated(Convert.ToInt32(value));
                            break;
                    }
                    Value = value;
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }
            return result;
        }

        /// <summary>
        /// Copies only when both instances share the same DataType; otherwise nothing changes and
        /// true is still returned. The &amp;= operator does not short-circuit, so every setter runs
        /// even after an earlier one fails. For example, if SetHour fails and the rest succeed,
        /// Minute, Second and Value are still copied and the result is false. With auditing off, a
        /// null source is caught inside the try and yields false; with auditing on, the START entry
        /// throws before the try.
        /// </summary>
        public bool Copy(BACnetTimeValue source)
        {
            if (DebugEngine.WantMethodAudit("BACnetTimeValue.Copy"))
                DebugEngine.CreateLogEntry("BACnetTimeValue.Copy\tSTART\t" + source.GetString(), System.Diagnostics.EventLogEntryType.SuccessAudit);
            bool result = true;
            try
            {
                if (DataType == source.DataType)
                {
                    result &= SetHour(source.Hour);
                    result &= SetMinute(source.Minute);
                    result &= SetSecond(source.Second);
                    result &= SetValue(source.Value);
                }
            }
            catch (Exception ex)
            {
                result = false;
                string msg = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(msg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                if (DebugEngine.WantMethodAudit("BACnetTimeValue.Copy"))
                    DebugEngine.CreateLogEntry("BACnetTimeValue.Copy\tEXCEPTION\t" + ex.Message, System.Diagnostics.EventLogEntryType.FailureAudit);
            }
            if (DebugEngine.WantMethodAudit("BACnetTimeValue.Copy"))
                DebugEngine.CreateLogEntry("BACnetTimeValue.Copy\tEND\t" + result, System.Diagnostics.EventLogEntryType.SuccessAudit);
            return result;
        }

        public string GetString()
        {
            // Hour 7, Minute 5, Second 0 and Value 21.5 give "(07:05:00/21.5)"; a null Value
            // leaves the part after the slash empty.
            return string.Format("({0:00}:{1:00}:{2:00}/{3})", Hour, Minute, Second, Value);
        }
    }

    /// <summary>
    /// Implements IValueDistributor by appending each value to a text file in the target folder,
    /// with one file per target location.
    /// </summary>
    public class LogWriter : Identity, IValueDistributor
    {
        System.IO.DirectoryInfo _TargetFolder;
        /// <summary>
        /// Static, so appends from every LogWriter instance are serialized, not just those of one
        /// writer, and concurrent thread-pool dispatches cannot write into a file at the same
        /// moment.
        /// </summary>
        static readonly object _WriteLock = new object();
        public LogWriter(System.IO.DirectoryInfo targetFolder)
        {
            _TargetFolder = targetFolder;
        }

        /// <summary>
        /// Each location is handled on its own. A failure for one, such as a bad file name or a
        /// null value whose ToString throws, sets the result to false, but the loop goes on to the
        /// next location. An empty location list returns true.
        /// </summary>
        public bool DispatchValue(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            bool result = true;
            foreach (string tl in targetLocations)
            {
                try
                {
                    // A location "AHU1" gives the file BACnet-AHU1.log directly inside the target
                    // folder.
                    var targetFilepath = System.IO.Path.Combine(_TargetFolder.FullName, string.Format("BACnet-{0}.log", tl));
                    lock (_WriteLock)
                    {
                        // AppendText creates the file if it does not exist, and the using block
                        // closes it after each line, so no handle stays open between calls.
                        using (System.IO.StreamWriter writer = System.IO.File.AppendText(targetFilepath))
                        {
                            // Each line holds the ISO 8601 timestamp, source tag, value text and
                            // quality, separated by tabs.
                            writer.WriteLine(string.Format("{0}\t{1}\t{2}\t{3}", timeStamp.ToIso8601String(), sourceTag, value.ToString(), quality));
                        }
                    }
                }
                catch
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Thread-pool callback that unpacks the container and runs the synchronous dispatch; the
        /// dispatch result is discarded.
        /// </summary>
        void dispatchValueAsyncWorker(object state)
        {
            ValueDispatchContainer c = state as ValueDispatchContainer;
            if (state != null)
            {
                DispatchValue(c.TargetLocations, c.SourceTag, c.Value, c.TimeStamp, c.Quality);
            }
        }

        /// <summary>
        /// Returns as soon as the work is queued. Failures are not reported back, and the thread
        /// pool gives no ordering between separately queued writes.
        /// </summary>
        public void DispatchValueAsync(IEnumerable<string> targetLocations, string sourceTag, object value, DateTime timeStamp, ValueQuality quality)
        {
            var vdc = new ValueDispatchContainer(targetLocations, sourceTag, value, timeStamp, quality);
            System.Threading.ThreadPool.QueueUserWorkItem(dispatchValueAsyncWorker, vdc);
        }
    }
}
