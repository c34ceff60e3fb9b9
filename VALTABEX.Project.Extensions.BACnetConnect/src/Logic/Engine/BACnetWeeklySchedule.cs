using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using com.scadaengine.bacnet;
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// The weekly schedule of a schedule object: the time values of each day, Monday first. Only
    /// the days are serialized; the backing sequence and parser helper are rebuilt by Populate or
    /// Copy.
    /// </summary>
    [Serializable]
    public class BACnetWeeklySchedule : SimpleBACnetProperty
    {
        [NonSerialized]
        [JsonIgnore]
        private CSequenceOfBACnetDailySchedule _BackingWeeklySchedule;
        [NonSerialized]
        [JsonIgnore]
        private CBACnetAny _BackingHelper = new CBACnetAny();

        private BACnetDailySchedule[] _DailySchedules;

        public BACnetWeeklySchedule() : base(SimpleBACnetObject.DummyObject, BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE)
        {
            DailySchedules = new BACnetDailySchedule[0];
        }

        public BACnetWeeklySchedule(SimpleBACnetObject hostingObject) : base(hostingObject, BACnetPropertyIdentifier.PROP_WEEKLY_SCHEDULE)
        {
        }

        internal BACnetWeeklySchedule(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                DailySchedules = (BACnetDailySchedule[])info.GetValue("DailySchedules", typeof(BACnetDailySchedule[]));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DailySchedules", DailySchedules);
        }

        public BACnetDailySchedule[] DailySchedules
        {
            get { return _DailySchedules; }
            set { _DailySchedules = value; }
        }

        /// <summary>
        /// Reads the days from the value last read from the device; false, with no days, when it
        /// does not parse.
        /// </summary>
        public bool Populate()
        {
            bool success = false;
            List<BACnetDailySchedule> days = new List<BACnetDailySchedule>();
            try
            {
                if (_BackingHelper.GetASN1Parser().SetString(Value.ToString(), BACnetApplicationTagNumber.bacnetDT_ArrayOfBACnetDailySchedule) == CBACnetErrorCode.BACNET_STATUS_OK)
                {
                    _BackingWeeklySchedule = _BackingHelper.GetSequenceOfDailySchedule();
                    for (int i = 0; i < _BackingWeeklySchedule.GetSize(); i++)
                    {
                        days.Add(new BACnetDailySchedule(_BackingWeeklySchedule.GetItem(i)));
                    }
                    success = true;
                }
            }
            catch (Exception ex)
            {
                string methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            DailySchedules = days.ToArray();
            return success;
        }

        /// <summary>
        /// Takes the days of the source into a new backing sequence, which GetString then writes.
        /// </summary>
        public bool Copy(BACnetWeeklySchedule source)
        {
            bool success = false;
            try
            {
                _BackingHelper = new CBACnetAny();
                _BackingWeeklySchedule = _BackingHelper.GetSequenceOfDailySchedule();
                DailySchedules = source.DailySchedules.Select(day => new BACnetDailySchedule(_BackingWeeklySchedule.Add(), day)).ToArray();
                success = true;
            }
            catch (Exception ex)
            {
                string methodName = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(methodName + ex.Message, EventLogEntryType.Error);
            }
            return success;
        }

        /// <summary>
        /// The backing sequence in the parser's text form; empty before Populate or Copy.
        /// </summary>
        public string GetString()
        {
            return _BackingWeeklySchedule != null ? _BackingHelper.GetASN1Parser().GetString() : string.Empty;
        }
    }

    /// <summary>
    /// The time values of one day of a weekly schedule.
    /// </summary>
    [Serializable]
    public class BACnetDailySchedule : Identity
    {
        public BACnetDailySchedule()
        {
            TimeValues = new BACnetTimeValue[0];
        }

        public BACnetDailySchedule(CBACnetDailySchedule dailySchedule)
        {
            CSequenceOfBACnetTimeValue timeValues = dailySchedule.GetListOfTimeValues();
            TimeValues = Enumerable.Range(0, timeValues.GetSize()).Select(i => new BACnetTimeValue(timeValues.GetItem(i))).ToArray();
        }

        /// <summary>
        /// Writes the time values of the template into the backing day.
        /// </summary>
        public BACnetDailySchedule(CBACnetDailySchedule dailySchedule, BACnetDailySchedule dailyScheduleTemplate)
        {
            CSequenceOfBACnetTimeValue timeValues = dailySchedule.GetListOfTimeValues();
            TimeValues = dailyScheduleTemplate.TimeValues.Select(tv => new BACnetTimeValue(timeValues.Add(), tv.DataType, tv.Value, tv.Hour, tv.Minute, tv.Second)).ToArray();
        }

        public BACnetTimeValue[] TimeValues { get; set; }
    }
}
