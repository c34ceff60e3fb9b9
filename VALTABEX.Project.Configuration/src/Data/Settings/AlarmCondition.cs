/*
 * Stores the settings of one alarm condition: event type, priority, logic, comparison mode and
 * value, text, active and inactive weekdays, and exception dates. Each property setter stores its
 * value and then calls _RecordItemChange. GetObjectData writes every field under its own name, and
 * the deserialization constructor reads the names back in the same order. If one read fails, the
 * failure is logged; fields read before it keep their loaded values and the rest keep their
 * defaults.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Data.Settings
{
	/// <summary>
	/// A condition on a value that raises an event of its type, on the days it is active.
	/// </summary>
	[Serializable]
	public class AlarmCondition : ConfigurationBase, IAlarmCondition
	{
		/// <summary>
		/// These initial values apply to new objects and to any field that a failed deserialization
		/// did not reach.
		/// </summary>
		private ConditionEventType _EventType = ConditionEventType.NoEvent;
		private int _Priority;
		private ConditionAlarmLogic _AlarmLogic = ConditionAlarmLogic.PositiveLogic;
		private ConditionComparisonMode _ComparisonMode = ConditionComparisonMode.LessThan;
		private double _ComparisonValue;
		private string _AlarmText = string.Empty;
		private TimerWeekDays _ActiveWeekDays = TimerWeekDays.None;
		private TimerWeekDays _InactiveWeekDays = TimerWeekDays.None;
		/// <summary>
		/// Starts as an empty array rather than null. The setter accepts whatever it is given.
		/// </summary>
		private DateTime[] _ExceptionDates = new DateTime[0];

		public AlarmCondition()
		{
		}

		protected AlarmCondition(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Reads stop at the first key that is missing or holds the wrong type.
			try
			{
				_EventType = (ConditionEventType)FieldData.GetValue("_EventType", typeof(ConditionEventType));
				_Priority = (int)FieldData.GetValue("_Priority", typeof(int));
				_AlarmLogic = (ConditionAlarmLogic)FieldData.GetValue("_AlarmLogic", typeof(ConditionAlarmLogic));
				_ComparisonMode = (ConditionComparisonMode)FieldData.GetValue("_ComparisonMode", typeof(ConditionComparisonMode));
				_ComparisonValue = (double)FieldData.GetValue("_ComparisonValue", typeof(double));
				_AlarmText = (string)FieldData.GetValue("_AlarmText", typeof(string));
				_ActiveWeekDays = (TimerWeekDays)FieldData.GetValue("_ActiveWeekDays", typeof(TimerWeekDays));
				_InactiveWeekDays = (TimerWeekDays)FieldData.GetValue("_InactiveWeekDays", typeof(TimerWeekDays));
				_ExceptionDates = (DateTime[])FieldData.GetValue("_ExceptionDates", typeof(DateTime[]));
			}
			catch (Exception Ex)
			{
				// The exception is logged as a warning and not rethrown, so the object is still
				// built, possibly with only part of its stored data.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// These key strings must match the ones read in the constructor exactly. Renaming one
		/// means previously stored data no longer loads into that field.
		/// </summary>
		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base class adds its own entries first, so they are stored alongside this
			// object's fields.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_EventType", _EventType);
			FieldData.AddValue("_Priority", _Priority);
			FieldData.AddValue("_AlarmLogic", _AlarmLogic);
			FieldData.AddValue("_ComparisonMode", _ComparisonMode);
			FieldData.AddValue("_ComparisonValue", _ComparisonValue);
			FieldData.AddValue("_AlarmText", _AlarmText);
			FieldData.AddValue("_ActiveWeekDays", _ActiveWeekDays);
			FieldData.AddValue("_InactiveWeekDays", _InactiveWeekDays);
			FieldData.AddValue("_ExceptionDates", _ExceptionDates);
		}

		public ConditionEventType EventType
		{
			get { return _EventType; }
			// Each setter calls _RecordItemChange after assigning, with no check whether the value
			// actually differs.
			set { _EventType = value; _RecordItemChange(); }
		}

		public int Priority
		{
			get { return _Priority; }
			set { _Priority = value; _RecordItemChange(); }
		}

		public ConditionAlarmLogic AlarmLogic
		{
			get { return _AlarmLogic; }
			set { _AlarmLogic = value; _RecordItemChange(); }
		}

		public ConditionComparisonMode ComparisonMode
		{
			get { return _ComparisonMode; }
			set { _ComparisonMode = value; _RecordItemChange(); }
		}

		public double ComparisonValue
		{
			get { return _ComparisonValue; }
			set { _ComparisonValue = value; _RecordItemChange(); }
		}

		public string AlarmText
		{
			get { return _AlarmText; }
			set { _AlarmText = value; _RecordItemChange(); }
		}

		public TimerWeekDays ActiveWeekDays
		{
			get { return _ActiveWeekDays; }
			set { _ActiveWeekDays = value; _RecordItemChange(); }
		}

		public TimerWeekDays InactiveWeekDays
		{
			get { return _InactiveWeekDays; }
			set { _InactiveWeekDays = value; _RecordItemChange(); }
		}

		public DateTime[] ExceptionDates
		{
			get { return _ExceptionDates; }
			// The array is kept by reference, so later changes to its elements do not go through
			// this setter or _RecordItemChange.
			set { _ExceptionDates = value; _RecordItemChange(); }
		}
	}
}
