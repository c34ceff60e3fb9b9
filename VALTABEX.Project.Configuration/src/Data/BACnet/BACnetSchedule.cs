/*
 * Extends the BACnet data point with schedule settings: whether null may be written, an
 * appearance, a table of value items and a numeric data type. Its default constructor runs the
 * BACnetDataPoint one first, so ObjectType is set, and then fixes BACnetObjectType to the schedule
 * type. Live points come from the inherited CreateLiveDataPoint unchanged. Only serialization is
 * extended, writing the base keys first and four more after them.
 */
using System;
using System.Diagnostics;

namespace VALTABEX.Project.Configuration.Data.BACnet
{
	[Serializable]
	public class BACnetSchedule : BACnetDataPoint, VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetSchedule, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Assigns through the setter, so the type change is recorded like any other edit.
		/// </summary>
		public BACnetSchedule()
		{
			BACnetObjectType = VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType.BACnetSchedule;
		}
		
		/// <summary>
		/// The base constructor reads the data point keys first. If one of the four keys here
		/// fails, a warning is logged and the rest keep their defaults; for example, _ValueTable
		/// stays null and _NumericAppearanceDataType stays Real.
		/// </summary>
		internal BACnetSchedule(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_AllowWriteNullValue = (bool)(FieldData.GetValue("_AllowWriteNullValue", typeof(bool)));
				_ScheduleAppearance = (VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetScheduleAppearance)(FieldData.GetValue("_ScheduleAppearance", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetScheduleAppearance)));
				_ValueTable = (VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetScheduleValueItem[])(FieldData.GetValue("_ValueTable", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetScheduleValueItem[])));  
				_NumericAppearanceDataType = (VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber)(FieldData.GetValue("_NumericAppearanceDataType", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber)));
			}
			catch (Exception e)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
			}
		}
		
		/// <summary>
		/// The new keyword hides the non-virtual base method; because this class lists
		/// ISerializable again, calls made through that interface reach this version, which calls
		/// the base one first.
		/// </summary>
		public new void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_AllowWriteNullValue", _AllowWriteNullValue);
			FieldData.AddValue("_ScheduleAppearance", _ScheduleAppearance);
			FieldData.AddValue("_ValueTable", _ValueTable);
			FieldData.AddValue("_NumericAppearanceDataType", _NumericAppearanceDataType);
		}
		
		private bool _AllowWriteNullValue;
		public bool AllowWriteNullValue
		{
			get{ return(_AllowWriteNullValue); }
			set{ _AllowWriteNullValue = value; _RecordItemChange("AllowWriteNullValue", value); }
		}
		
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetScheduleAppearance _ScheduleAppearance;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetScheduleAppearance ScheduleAppearance
		{
			get{ return(_ScheduleAppearance); }
			set{ _ScheduleAppearance = value;  _RecordItemChange("ScheduleAppearance", value);}
		}
		
		/// <summary>
		/// Has no initializer, so it is null until it is set or read back.
		/// </summary>
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetScheduleValueItem[] _ValueTable;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetScheduleValueItem[] ValueTable
		{
			get { return(_ValueTable); }
			set { _ValueTable = value; _RecordItemChange("ValueTable", value); }
		}
		
		/// <summary>
		/// Defaults to Real for new objects and for streams where this key cannot be read.
		/// </summary>
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber _NumericAppearanceDataType = VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber.BACnetApplicationTagReal;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetApplicationTagNumber NumericAppearanceDataType 
        {
            get { return (_NumericAppearanceDataType); }
            set { _NumericAppearanceDataType = value; _RecordItemChange("NumericAppearanceDataType", value); }
        }		
	}
}
