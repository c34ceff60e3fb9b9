/*
 * Extends the BACnet data point with seven synchronization settings for a trend log: flags, an
 * object tag, a time and an integer type code. Its default constructor sets BACnetObjectType to
 * the trend log type after the base constructor has set ObjectType. Live points come from the
 * inherited CreateLiveDataPoint. The class only adds properties that record their changes, plus
 * the serialization of those seven fields.
 */
using System;
using System.Diagnostics;

namespace VALTABEX.Project.Configuration.Data.BACnet
{
	[Serializable]
	public class BACnetTrendLog : BACnetDataPoint, VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetTrendLog, System.Runtime.Serialization.ISerializable
	{
		public BACnetTrendLog()
		{
			BACnetObjectType = VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType.BACnetTrendLog;
		}
		
		/// <summary>
		/// Base keys are read first, and the seven here are read in the same order they are
		/// written. The first failure stops the rest, leaving them false, 0 or an empty tag.
		/// </summary>
		internal BACnetTrendLog(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_ClearLogBufferAfterSync = (bool)(FieldData.GetValue("_ClearLogBufferAfterSync", typeof(bool)));
				_SyncObjectTag = (string)(FieldData.GetValue("_SyncObjectTag", typeof(string)));
				_SyncOnProjectStart = (bool)(FieldData.GetValue("_SyncOnProjectStart", typeof(bool)));
				_SyncTime = (double)(FieldData.GetValue("_SyncTime", typeof(double)));
				_SyncType = (int)(FieldData.GetValue("_SyncType", typeof(int)));
				_SyncWithDB = (bool)(FieldData.GetValue("_SyncWithDB", typeof(bool)));
				_SyncWithObject = (bool)(FieldData.GetValue("_SyncWithObject", typeof(bool)));
			}
			catch (Exception e)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
			}
		}
		
		/// <summary>
		/// Hides the base method with new; since ISerializable is listed again on this class, the
		/// formatter's interface call lands here and still writes the base keys first.
		/// </summary>
		public new void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ClearLogBufferAfterSync", _ClearLogBufferAfterSync);
			FieldData.AddValue("_SyncObjectTag", _SyncObjectTag);
			FieldData.AddValue("_SyncOnProjectStart", _SyncOnProjectStart);
			FieldData.AddValue("_SyncTime", _SyncTime);
			FieldData.AddValue("_SyncType", _SyncType);
			FieldData.AddValue("_SyncWithDB", _SyncWithDB);
			FieldData.AddValue("_SyncWithObject", _SyncWithObject);
		}
		
		private bool _ClearLogBufferAfterSync;
		public bool ClearLogBufferAfterSync
		{
			get { return(_ClearLogBufferAfterSync); }
			set { _ClearLogBufferAfterSync = value; _RecordItemChange("ClearLogBufferAfterSync", value); }
		}
		
		/// <summary>
		/// Starts empty rather than null, unlike the double and int fields, which start at 0.
		/// </summary>
		private string _SyncObjectTag = string.Empty;
		public string SyncObjectTag
		{
			get { return(_SyncObjectTag); }
			set { _SyncObjectTag = value; _RecordItemChange("SyncObjectTag", value); }
		}
		
		private bool _SyncOnProjectStart;
		public bool SyncOnProjectStart
		{
			get { return(_SyncOnProjectStart); }
			set { _SyncOnProjectStart = value; _RecordItemChange("SyncOnProjectStart", value); }
		}
		
		private double _SyncTime;
		public double SyncTime
		{
			get { return(_SyncTime); }
			set { _SyncTime = value; _RecordItemChange("SyncTime", value); }
		}
		
		/// <summary>
		/// Stored as a plain int with no range check.
		/// </summary>
		private int _SyncType;
		public int SyncType
		{
			get { return(_SyncType); }
			set { _SyncType = value; _RecordItemChange("SyncType", value); }
		}
		
		private bool _SyncWithDB;
		public bool SyncWithDB
		{
			get { return(_SyncWithDB); }
			set { _SyncWithDB = value; _RecordItemChange("SyncWithDB", value); }
		}
		
		private bool _SyncWithObject;
		public bool SyncWithObject
		{
			get { return(_SyncWithObject); }
			set { _SyncWithObject = value; _RecordItemChange("SyncWithObject", value); }
		}
	}
}
