/*
 * Describes a measuring data point: location and medium strings, its use, a history rate, and
 * three alarm conditions (weekday, weekend and exception date), each paired with a data point ID
 * string. Every setter stores its value and calls _RecordItemChange. GetObjectData writes ten
 * entries by field name, and the constructor reads them back in the same order. Reads stop at the
 * first failure, which is logged; fields not yet reached keep their defaults.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Data.Settings
{
	/// <summary>
	/// Where and what a measuring data point measures, how often its history is kept, and the conditions for its values.
	/// </summary>
	[Serializable]
	public class MeasurementSetting : ConfigurationBase, IMeasurementSetting
	{
		private string _Location = string.Empty;
		private string _Medium = string.Empty;
		private MeasurmentUse _Use = MeasurmentUse.Meter;
		private MeasurementHistoryRate _HistoryRate = MeasurementHistoryRate.None;
		/// <summary>
		/// Unlike the string fields, the three condition fields start out null, so callers may read
		/// null until one is assigned. A null condition is written and read back as null.
		/// </summary>
		private IAlarmCondition _WeekdayCondition;
		private IAlarmCondition _WeekendCondition;
		private IAlarmCondition _ExceptionDateCondition;
		/// <summary>
		/// These IDs are plain strings. Nothing here checks that they name an existing data point
		/// or that they belong with the condition beside them.
		/// </summary>
		private string _WeekdayDataPointID = string.Empty;
		private string _WeekendDataPointID = string.Empty;
		private string _ExceptionDateDataPointID = string.Empty;

		public MeasurementSetting()
		{
		}

		protected MeasurementSetting(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_Location = (string)FieldData.GetValue("_Location", typeof(string));
				_Medium = (string)FieldData.GetValue("_Medium", typeof(string));
				_Use = (MeasurmentUse)FieldData.GetValue("_Use", typeof(MeasurmentUse));
				_HistoryRate = (MeasurementHistoryRate)FieldData.GetValue("_HistoryRate", typeof(MeasurementHistoryRate));
				// The stored object must be castable to IAlarmCondition. Otherwise an exception
				// ends the reads, and the later conditions and all three IDs keep their defaults.
				_WeekdayCondition = (IAlarmCondition)FieldData.GetValue("_WeekdayCondition", typeof(IAlarmCondition));
				_WeekendCondition = (IAlarmCondition)FieldData.GetValue("_WeekendCondition", typeof(IAlarmCondition));
				_ExceptionDateCondition = (IAlarmCondition)FieldData.GetValue("_ExceptionDateCondition", typeof(IAlarmCondition));
				_WeekdayDataPointID = (string)FieldData.GetValue("_WeekdayDataPointID", typeof(string));
				_WeekendDataPointID = (string)FieldData.GetValue("_WeekendDataPointID", typeof(string));
				_ExceptionDateDataPointID = (string)FieldData.GetValue("_ExceptionDateDataPointID", typeof(string));
			}
			catch (Exception Ex)
			{
				// The exception is logged as a warning and not rethrown, so a partly read object
				// is still returned.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base data is written first. Each key here must match the one used in the
			// constructor, or stored values stop loading.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Location", _Location);
			FieldData.AddValue("_Medium", _Medium);
			FieldData.AddValue("_Use", _Use);
			FieldData.AddValue("_HistoryRate", _HistoryRate);
			FieldData.AddValue("_WeekdayCondition", _WeekdayCondition);
			FieldData.AddValue("_WeekendCondition", _WeekendCondition);
			FieldData.AddValue("_ExceptionDateCondition", _ExceptionDateCondition);
			FieldData.AddValue("_WeekdayDataPointID", _WeekdayDataPointID);
			FieldData.AddValue("_WeekendDataPointID", _WeekendDataPointID);
			FieldData.AddValue("_ExceptionDateDataPointID", _ExceptionDateDataPointID);
		}

		public string Location
		{
			get { return _Location; }
			set { _Location = value; _RecordItemChange(); }
		}

		public string Medium
		{
			get { return _Medium; }
			set { _Medium = value; _RecordItemChange(); }
		}

		public MeasurmentUse Use
		{
			get { return _Use; }
			set { _Use = value; _RecordItemChange(); }
		}

		public MeasurementHistoryRate HistoryRate
		{
			get { return _HistoryRate; }
			set { _HistoryRate = value; _RecordItemChange(); }
		}

		public IAlarmCondition WeekdayCondition
		{
			get { return _WeekdayCondition; }
			// Replacing a condition records the change. Edits made through the condition's own
			// setters are recorded on that condition instead.
			set { _WeekdayCondition = value; _RecordItemChange(); }
		}

		public IAlarmCondition WeekendCondition
		{
			get { return _WeekendCondition; }
			set { _WeekendCondition = value; _RecordItemChange(); }
		}

		public IAlarmCondition ExceptionDateCondition
		{
			get { return _ExceptionDateCondition; }
			set { _ExceptionDateCondition = value; _RecordItemChange(); }
		}

		public string WeekdayDataPointID
		{
			get { return _WeekdayDataPointID; }
			set { _WeekdayDataPointID = value; _RecordItemChange(); }
		}

		public string WeekendDataPointID
		{
			get { return _WeekendDataPointID; }
			set { _WeekendDataPointID = value; _RecordItemChange(); }
		}

		public string ExceptionDateDataPointID
		{
			get { return _ExceptionDateDataPointID; }
			set { _ExceptionDateDataPointID = value; _RecordItemChange(); }
		}
	}
}
