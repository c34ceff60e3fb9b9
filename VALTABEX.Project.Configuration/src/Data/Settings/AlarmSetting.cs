/*
 * Groups a data point's alarm conditions with the values that control how its alarms are handled:
 * alarm management, suppression by another object, a delay in seconds, and use of instructions.
 * Every setter assigns its field and calls _RecordItemChange. Serialization writes each field
 * under its name and reads it back in the same order. A failed read is logged, and the remaining
 * fields keep their defaults.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Data.Settings
{
	/// <summary>
	/// The alarm conditions of a data point and how their alarms are handled.
	/// </summary>
	[Serializable]
	public class AlarmSetting : ConfigurationBase, IAlarmSetting
	{
		/// <summary>
		/// Empty by default. The conditions are written and read as a single array entry, so they
		/// are stored with this setting.
		/// </summary>
		private IAlarmCondition[] _AlarmConditions = new IAlarmCondition[0];
		private string _AlarmVI = string.Empty;
		private bool _AlarmManagement;
		private bool _SuppressedByObject;
		private string _SuppressionObject = string.Empty;
		private bool _Delayed;
		/// <summary>
		/// No range is enforced on this value anywhere in this class.
		/// </summary>
		private int _DelaySeconds;
		private bool _UseInstructions;

		public AlarmSetting()
		{
		}

		protected AlarmSetting(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				// This is the first read, so if it fails, every field below keeps its default.
				_AlarmConditions = (IAlarmCondition[])FieldData.GetValue("_AlarmConditions", typeof(IAlarmCondition[]));
				_AlarmVI = (string)FieldData.GetValue("_AlarmVI", typeof(string));
				_AlarmManagement = (bool)FieldData.GetValue("_AlarmManagement", typeof(bool));
				_SuppressedByObject = (bool)FieldData.GetValue("_SuppressedByObject", typeof(bool));
				_SuppressionObject = (string)FieldData.GetValue("_SuppressionObject", typeof(string));
				_Delayed = (bool)FieldData.GetValue("_Delayed", typeof(bool));
				_DelaySeconds = (int)FieldData.GetValue("_DelaySeconds", typeof(int));
				_UseInstructions = (bool)FieldData.GetValue("_UseInstructions", typeof(bool));
			}
			catch (Exception Ex)
			{
				// The exception is logged as a warning and swallowed, so deserialization of the
				// object continues.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base entries come first. The keys below must match those read in the
			// constructor.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_AlarmConditions", _AlarmConditions);
			FieldData.AddValue("_AlarmVI", _AlarmVI);
			FieldData.AddValue("_AlarmManagement", _AlarmManagement);
			FieldData.AddValue("_SuppressedByObject", _SuppressedByObject);
			FieldData.AddValue("_SuppressionObject", _SuppressionObject);
			FieldData.AddValue("_Delayed", _Delayed);
			FieldData.AddValue("_DelaySeconds", _DelaySeconds);
			FieldData.AddValue("_UseInstructions", _UseInstructions);
		}

		public IAlarmCondition[] AlarmConditions
		{
			get { return _AlarmConditions; }
			// Only assigning a new array calls _RecordItemChange here. Edits to a condition inside
			// the array go through that condition's own setters.
			set { _AlarmConditions = value; _RecordItemChange(); }
		}

		public string AlarmVI
		{
			get { return _AlarmVI; }
			set { _AlarmVI = value; _RecordItemChange(); }
		}

		public bool AlarmManagement
		{
			get { return _AlarmManagement; }
			set { _AlarmManagement = value; _RecordItemChange(); }
		}

		public bool SuppressedByObject
		{
			get { return _SuppressedByObject; }
			// This flag is kept independently of SuppressionObject: setting one never changes the
			// other.
			set { _SuppressedByObject = value; _RecordItemChange(); }
		}

		public string SuppressionObject
		{
			get { return _SuppressionObject; }
			set { _SuppressionObject = value; _RecordItemChange(); }
		}

		public bool Delayed
		{
			get { return _Delayed; }
			set { _Delayed = value; _RecordItemChange(); }
		}

		public int DelaySeconds
		{
			get { return _DelaySeconds; }
			// Independent of Delayed: both are stored as given.
			set { _DelaySeconds = value; _RecordItemChange(); }
		}

		public bool UseInstructions
		{
			get { return _UseInstructions; }
			set { _UseInstructions = value; _RecordItemChange(); }
		}
	}
}
