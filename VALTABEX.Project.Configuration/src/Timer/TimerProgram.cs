/*
 * Holds a serializable timer program configuration: channels, profile names, exception dates, a
 * date range, active weekdays, object names and a tracking flag. A new instance takes its field
 * defaults, while a deserialized one reads each field under its private name. GetObjectData writes
 * the same names after the base data, so keys and types in both places must stay in step. Every
 * property setter stores the value and then calls _RecordItemChange.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Project.Configuration.Timer
{
    [Serializable]
    public class TimerProgram : VALTABEX.Project.Configuration.ConfigurationBase, ITimerProgram
    {
        #region "Private data"

        /// <summary>
        /// The arrays start empty rather than null, so a new instance can be enumerated before
        /// anything is assigned.
        /// </summary>
        private ITimerChannel[] _Channels = new ITimerChannel[] {};
        private string[] _Profiles = new string[] {};

        private string[] _ExceptionDates = new string[] {};
        /// <summary>
        /// The default range runs from 1 January 2000 to 31 December 2020, both with Local kind,
        /// until DateFrom or DateTo is set.
        /// </summary>
        private DateTime _DateFrom = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Local);
        private DateTime _DateTo = DateTime.SpecifyKind(new DateTime(2020, 12, 31), DateTimeKind.Local);
        private TimerWeekDays _ActiveDays = TimerWeekDays.None;

        private string[] _Objects = new string[] {};

        private bool _Tracking;
        #endregion

        #region "Constructors"

        public TimerProgram()
        {
        }

        /// <summary>
        /// Serialization constructor: the base reads its own data first, then this class reads its
        /// fields under the keys GetObjectData writes.
        /// </summary>
        internal TimerProgram(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // All reads share one try, so the first missing or mistyped key stops the rest. For
            // example, a missing "_Objects" key loads _Channels through _ActiveDays, but _Objects
            // stays empty and _Tracking stays false. The exception is only logged as a warning and
            // the object is still created.
            try
            {
                _Channels = (ITimerChannel[]) FieldData.GetValue("_Channels", typeof (ITimerChannel[]));

                _Profiles = (string[]) FieldData.GetValue("_Profiles", typeof (string[]));

                _ExceptionDates = (string[]) FieldData.GetValue("_ExceptionDates", typeof (string[]));

                _DateFrom = (DateTime) FieldData.GetValue("_DateFrom", typeof (DateTime));
                _DateTo = (DateTime) FieldData.GetValue("_DateTo", typeof (DateTime));
                _ActiveDays = (TimerWeekDays) FieldData.GetValue("_ActiveDays", typeof (TimerWeekDays));

                _Objects = (string[]) FieldData.GetValue("_Objects", typeof (string[]));

                _Tracking = (bool) FieldData.GetValue("_Tracking", typeof (bool));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + ex.Message,
                                                 System.Diagnostics.EventLogEntryType.Warning);
            }
        }
        #endregion
        #region "De/Serialization"

        /// <summary>
        /// The new modifier hides the base method, and the base data is written first so the
        /// constructor's base call can read it back before these keys.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);

            FieldData.AddValue("_Channels", _Channels);

            FieldData.AddValue("_Profiles", _Profiles);

            FieldData.AddValue("_ExceptionDates", _ExceptionDates);

            FieldData.AddValue("_DateFrom", _DateFrom);
            FieldData.AddValue("_DateTo", _DateTo);
            FieldData.AddValue("_ActiveDays", _ActiveDays);

            FieldData.AddValue("_Objects", _Objects);

            FieldData.AddValue("_Tracking", _Tracking);
        }
        #endregion

        #region "Public properties"

        public ITimerChannel[] Channels
        {
            get { return _Channels; }
            // The caller's array is kept as-is with no copy or null check, so later changes to its
            // elements do not pass through _RecordItemChange.
            set
            {
                _Channels = value;
                _RecordItemChange();
            }
        }

        public string[] Profiles
        {
            get { return _Profiles; }
            set
            {
                _Profiles = value;
                _RecordItemChange();
            }
        }

        public string[] ExceptionDates
        {
            get { return _ExceptionDates; }
            set
            {
                _ExceptionDates = value;
                _RecordItemChange();
            }
        }

        public DateTime DateFrom
        {
            get { return _DateFrom; }
            set
            {
                _DateFrom = value;
                _RecordItemChange();
            }
        }

        public DateTime DateTo
        {
            get { return _DateTo; }
            set
            {
                _DateTo = value;
                _RecordItemChange();
            }
        }

        public TimerWeekDays ActiveDays
        {
            get { return _ActiveDays; }
            set
            {
                _ActiveDays = value;
                _RecordItemChange();
            }
        }

        public string[] Objects
        {
            get { return _Objects; }
            set
            {
                _Objects = value;
                _RecordItemChange();
            }
        }

        public bool Tracking
        {
            get { return _Tracking; }
            set
            {
                // Each assignment is recorded, even when the value is unchanged.
                _Tracking = value;
                _RecordItemChange();
            }
        }
        #endregion
    }
}
