/*
 * Holds a timer range as a start moment plus a duration, with the duration kept in two forms (a
 * TimeSpan and whole seconds) that each duration setter updates together. Every setter then calls
 * _RecordItemChange from the base class. Serialization writes the base data and then the three
 * fields under their field names, and the internal constructor reads them back under the same
 * names.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Timer;
using System.Diagnostics;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Timer
{
    /// <summary>
    /// Represents a timer range item.
    /// </summary>
    [Serializable]
    public class TimerRange : ConfigurationBase, ITimerRange
    {
        /// <summary>
        /// Default start carries DateTimeKind.Local, so it is not treated as an unspecified-kind
        /// value.
        /// </summary>
        private DateTime _Start = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Local);
        private TimeSpan _Duration = new TimeSpan();
        /// <summary>
        /// Mirror of _Duration in whole seconds; the Duration and DurationSeconds setters keep the
        /// two in step.
        /// </summary>
        private int _DurationSeconds;

        /// <summary>
        /// Initializes a new instance of the <see cref="TimerRange" /> class.
        /// </summary>
        public TimerRange()
        {

        }

        internal TimerRange(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            // Fields are read in order, so a failure partway leaves earlier fields restored and
            // later ones at their defaults; the error is logged as a warning instead of thrown.
            try
            {
                _Start = (DateTime)FieldData.GetValue("_Start", typeof(DateTime));
                _Duration = (TimeSpan)FieldData.GetValue("_Duration", typeof(TimeSpan));
                _DurationSeconds = (int)FieldData.GetValue("_DurationSeconds", typeof(int));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Implements interface ISerializable.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Keys written here must match the names the deserializing constructor reads.
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_Start", _Start);
            FieldData.AddValue("_Duration", _Duration);
            FieldData.AddValue("_DurationSeconds", _DurationSeconds);
        }

        /// <summary>
        /// Retrieves or configures the start of the timer range.
        /// </summary>
        public DateTime Start
        {
            get
            {
                return _Start;
            }
            set
            {
                _Start = value;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Retrieves or configures the duration of the timer range.
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _Duration;
            }
            set
            {
                _Duration = value;
                // The cast drops fractional seconds, for example 90.7 seconds becomes 90.
                _DurationSeconds = (int)_Duration.TotalSeconds;
                _RecordItemChange();
            }
        }

        /// <summary>
        /// Retrieves or configures the duration, in seconds.
        /// </summary>
        public int DurationSeconds
        {
            get
            {
                return _DurationSeconds;
            }
            set
            {
                _DurationSeconds = value;
                // Rebuilding _Duration from whole seconds discards any earlier sub-second part, so
                // both fields agree exactly afterwards.
                _Duration = TimeSpan.FromSeconds(value);
                _RecordItemChange();
            }
        }
    }
}
