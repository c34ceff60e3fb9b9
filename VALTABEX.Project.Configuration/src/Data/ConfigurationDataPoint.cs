/*
 * Describes one data point as a flat set of settings. Each setting is written and restored under
 * its field name, and each property setter also calls the base's _RecordItemChange. The same
 * settings can be filled from a separated legacy text row, or handed to an external data store as
 * a tab-joined string. A data point can also be copied under a new ID, or turned into a live data
 * point that takes licence credits from a shared count. Credits add up recursively when the data
 * point is a container of others.
 */
using System;
using System.Runtime.Serialization;
using System.Globalization;
using System.Text;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Configuration.Data;
using DataPointUseType = VALTABEX.Interface.Project.Configuration.Data.DataPointUseType;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static.ExternalDLLAccess;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Data
{
	/// <summary>
	/// A configured data point: where its value comes from, how it is alarmed, recorded and shown, and the licence credits its live point takes.
	/// </summary>
	[Serializable]
	public class ConfigurationDataPoint : ConfigurationBase, IConfigurationDataPoint
	{
		/// <summary>
		/// CreateLiveDataPoint converts this value by number into the live point's own
		/// DataPointUseType, so both enums must keep matching numeric values for each member.
		/// </summary>
		private DataPointUseType _ValueUse = DataPointUseType.dutAny;
		private bool _SyncValues;
		/// <summary>
		/// Copied unchanged to the live point when it is created, together with the OPC tag,
		/// formula, database ID, value use, sync flag and data type.
		/// </summary>
		private int _LegacyIndex;
		private DataExecutionType _ExecutionType = DataExecutionType.detAny;
		/// <summary>
		/// Text settings start as empty strings, not null, so a new data point joins and serializes
		/// without null entries.
		/// </summary>
		private string _ServerLocation = string.Empty;
		private string _OPCTag = string.Empty;
		private string _SymbolicName = string.Empty;
		private string _Description = string.Empty;
		private string _InitWriteValue = string.Empty;
		private string _IPAddresses = string.Empty;
		private string _Item = string.Empty;
		private string _HASelection = string.Empty;
		private int _Init;
		private int _DataType;
		private string _Formula = string.Empty;
		private int _InitRate;
		private int _Access;
		/// <summary>
		/// New data points start as the OPC object type until a setter or a legacy row says
		/// otherwise.
		/// </summary>
		private DataPointObjectType _ObjectType = DataPointObjectType.dotOPC;
		private bool _AlarmHandler;
		private string _AlarmVI_Name = string.Empty;
		private int _AlarmPrio;
		private double _AlarmRangeMax;
		private double _AlarmRangeMin;
		private int _AlarmType;
		private int _AlarmDelay;
		private bool _AlarmManagement;
		private bool _AlarmWithObject;
		private bool _AlarmHA;
		private int _AlarmCheckObject;
		private int _Time1KSV;
		private int _Time2KSV;
		private string _AlarmDesc = string.Empty;
		private bool _MessageHandler;
		private bool _MessageLogic;
		private bool _Timer;
		private bool _EnergyManager;
		private bool _Detective;
		private bool _History;
		private double _HistMinOffset;
		private double _HistOffsetPercent;
		private int _DBCycle;
		private int _DBCycleSync;
		private double _ValOffsetPercent;
		private double _ValOffsetAbsolute;
		private int _DBDepth;
		private int _DBDepthDays;
		private int _HistType;
		private int _HistTypeCycle;
		private int _ServerIndex;
		private bool _AlarmDelayState;
		private int _Appearance;
		private bool _KSV;
		private int _DBValueSaveMode;
		/// <summary>
		/// Starts as an empty array; a stored null array replaces it on loading.
		/// </summary>
		private string[] _Facilities = new string[0];
		/// <summary>
		/// Each data point costs one credit unless set otherwise; CreateLiveDataPoint and
		/// CountLicenseCreditsUsed both read it through the property.
		/// </summary>
		private int _LicenseCredits = 1;
		/// <summary>
		/// Settings objects start null and are written and restored as whole objects, so they go
		/// through the same formatter as the data point itself.
		/// </summary>
		private IAlarmSetting _AlarmSetting;
		private IMeasurementSetting _MeasurementSetting;
		private string _Unit = string.Empty;
		private bool _NetworkDataPoint;
		private string _NetworkLocation = string.Empty;
		private bool _ReadOnly;
		private IHistorySetting _HistorySetting;
		private string _FurtherDescription = string.Empty;

		public ConfigurationDataPoint()
		{
			// Starts with _DatabaseID -1, which CreateLiveDataPoint passes to the live point
			// unchanged.
			_DatabaseID = -1;
		}

		protected ConfigurationDataPoint(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Reading stops at the first missing or mistyped name: fields read before it keep
			// their stored values, all later ones keep their initializer defaults, and only a
			// warning is logged. A field near the top that an older stream lacks therefore also
			// drops every field after it.
			try
			{
				_ValueUse = (DataPointUseType)FieldData.GetValue("_ValueUse", typeof(DataPointUseType));
				_SyncValues = (bool)FieldData.GetValue("_SyncValues", typeof(bool));
				_LegacyIndex = (int)FieldData.GetValue("_LegacyIndex", typeof(int));
				_ExecutionType = (DataExecutionType)FieldData.GetValue("_ExecutionType", typeof(DataExecutionType));
				_ServerLocation = (string)FieldData.GetValue("_ServerLocation", typeof(string));
				_OPCTag = (string)FieldData.GetValue("_OPCTag", typeof(string));
				_SymbolicName = (string)FieldData.GetValue("_SymbolicName", typeof(string));
				_Description = (string)FieldData.GetValue("_Description", typeof(string));
				_InitWriteValue = (string)FieldData.GetValue("_InitWriteValue", typeof(string));
				_IPAddresses = (string)FieldData.GetValue("_IPAddresses", typeof(string));
				_Item = (string)FieldData.GetValue("_Item", typeof(string));
				_HASelection = (string)FieldData.GetValue("_HASelection", typeof(string));
				_Init = (int)FieldData.GetValue("_Init", typeof(int));
				_DataType = (int)FieldData.GetValue("_DataType", typeof(int));
				_Formula = (string)FieldData.GetValue("_Formula", typeof(string));
				_InitRate = (int)FieldData.GetValue("_InitRate", typeof(int));
				_Access = (int)FieldData.GetValue("_Access", typeof(int));
				_ObjectType = (DataPointObjectType)FieldData.GetValue("_ObjectType", typeof(DataPointObjectType));
				_AlarmHandler = (bool)FieldData.GetValue("_AlarmHandler", typeof(bool));
				_AlarmVI_Name = (string)FieldData.GetValue("_AlarmVI_Name", typeof(string));
				_AlarmPrio = (int)FieldData.GetValue("_AlarmPrio", typeof(int));
				_AlarmRangeMax = (double)FieldData.GetValue("_AlarmRangeMax", typeof(double));
				_AlarmRangeMin = (double)FieldData.GetValue("_AlarmRangeMin", typeof(double));
				_AlarmType = (int)FieldData.GetValue("_AlarmType", typeof(int));
				_AlarmDelay = (int)FieldData.GetValue("_AlarmDelay", typeof(int));
				_AlarmManagement = (bool)FieldData.GetValue("_AlarmManagement", typeof(bool));
				_AlarmWithObject = (bool)FieldData.GetValue("_AlarmWithObject", typeof(bool));
				_AlarmHA = (bool)FieldData.GetValue("_AlarmHA", typeof(bool));
				_AlarmCheckObject = (int)FieldData.GetValue("_AlarmCheckObject", typeof(int));
				_Time1KSV = (int)FieldData.GetValue("_Time1KSV", typeof(int));
				_Time2KSV = (int)FieldData.GetValue("_Time2KSV", typeof(int));
				_AlarmDesc = (string)FieldData.GetValue("_AlarmDesc", typeof(string));
				_MessageHandler = (bool)FieldData.GetValue("_MessageHandler", typeof(bool));
				_MessageLogic = (bool)FieldData.GetValue("_MessageLogic", typeof(bool));
				_Timer = (bool)FieldData.GetValue("_Timer", typeof(bool));
				_EnergyManager = (bool)FieldData.GetValue("_EnergyManager", typeof(bool));
				_Detective = (bool)FieldData.GetValue("_Detective", typeof(bool));
				_History = (bool)FieldData.GetValue("_History", typeof(bool));
				_HistMinOffset = (double)FieldData.GetValue("_HistMinOffset", typeof(double));
				_HistOffsetPercent = (double)FieldData.GetValue("_HistOffsetPercent", typeof(double));
				_DBCycle = (int)FieldData.GetValue("_DBCycle", typeof(int));
				_DBCycleSync = (int)FieldData.GetValue("_DBCycleSync", typeof(int));
				_ValOffsetPercent = (double)FieldData.GetValue("_ValOffsetPercent", typeof(double));
				_ValOffsetAbsolute = (double)FieldData.GetValue("_ValOffsetAbsolute", typeof(double));
				_DBDepth = (int)FieldData.GetValue("_DBDepth", typeof(int));
				_DBDepthDays = (int)FieldData.GetValue("_DBDepthDays", typeof(int));
				_HistType = (int)FieldData.GetValue("_HistType", typeof(int));
				_HistTypeCycle = (int)FieldData.GetValue("_HistTypeCycle", typeof(int));
				_ServerIndex = (int)FieldData.GetValue("_ServerIndex", typeof(int));
				_AlarmDelayState = (bool)FieldData.GetValue("_AlarmDelayState", typeof(bool));
				_Appearance = (int)FieldData.GetValue("_Appearance", typeof(int));
				_KSV = (bool)FieldData.GetValue("_KSV", typeof(bool));
				_DBValueSaveMode = (int)FieldData.GetValue("_DBValueSaveMode", typeof(int));
				// A null array in the stream replaces the empty default with null.
				_Facilities = (string[])FieldData.GetValue("_Facilities", typeof(string[]));
				_LicenseCredits = (int)FieldData.GetValue("_LicenseCredits", typeof(int));
				_AlarmSetting = (IAlarmSetting)FieldData.GetValue("_AlarmSetting", typeof(IAlarmSetting));
				_MeasurementSetting = (IMeasurementSetting)FieldData.GetValue("_MeasurementSetting", typeof(IMeasurementSetting));
				_Unit = (string)FieldData.GetValue("_Unit", typeof(string));
				_NetworkDataPoint = (bool)FieldData.GetValue("_NetworkDataPoint", typeof(bool));
				_NetworkLocation = (string)FieldData.GetValue("_NetworkLocation", typeof(string));
				_ReadOnly = (bool)FieldData.GetValue("_ReadOnly", typeof(bool));
				_HistorySetting = (IHistorySetting)FieldData.GetValue("_HistorySetting", typeof(IHistorySetting));
				_FurtherDescription = (string)FieldData.GetValue("_FurtherDescription", typeof(string));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base writes its part first. Each name here must equal the one read in the
			// deserializing constructor, or that field falls back to its default on loading.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ValueUse", _ValueUse);
			FieldData.AddValue("_SyncValues", _SyncValues);
			FieldData.AddValue("_LegacyIndex", _LegacyIndex);
			FieldData.AddValue("_ExecutionType", _ExecutionType);
			FieldData.AddValue("_ServerLocation", _ServerLocation);
			FieldData.AddValue("_OPCTag", _OPCTag);
			FieldData.AddValue("_SymbolicName", _SymbolicName);
			FieldData.AddValue("_Description", _Description);
			FieldData.AddValue("_InitWriteValue", _InitWriteValue);
			FieldData.AddValue("_IPAddresses", _IPAddresses);
			FieldData.AddValue("_Item", _Item);
			FieldData.AddValue("_HASelection", _HASelection);
			FieldData.AddValue("_Init", _Init);
			FieldData.AddValue("_DataType", _DataType);
			FieldData.AddValue("_Formula", _Formula);
			FieldData.AddValue("_InitRate", _InitRate);
			FieldData.AddValue("_Access", _Access);
			FieldData.AddValue("_ObjectType", _ObjectType);
			FieldData.AddValue("_AlarmHandler", _AlarmHandler);
			FieldData.AddValue("_AlarmVI_Name", _AlarmVI_Name);
			FieldData.AddValue("_AlarmPrio", _AlarmPrio);
			FieldData.AddValue("_AlarmRangeMax", _AlarmRangeMax);
			FieldData.AddValue("_AlarmRangeMin", _AlarmRangeMin);
			FieldData.AddValue("_AlarmType", _AlarmType);
			FieldData.AddValue("_AlarmDelay", _AlarmDelay);
			FieldData.AddValue("_AlarmManagement", _AlarmManagement);
			FieldData.AddValue("_AlarmWithObject", _AlarmWithObject);
			FieldData.AddValue("_AlarmHA", _AlarmHA);
			FieldData.AddValue("_AlarmCheckObject", _AlarmCheckObject);
			FieldData.AddValue("_Time1KSV", _Time1KSV);
			FieldData.AddValue("_Time2KSV", _Time2KSV);
			FieldData.AddValue("_AlarmDesc", _AlarmDesc);
			FieldData.AddValue("_MessageHandler", _MessageHandler);
			FieldData.AddValue("_MessageLogic", _MessageLogic);
			FieldData.AddValue("_Timer", _Timer);
			FieldData.AddValue("_EnergyManager", _EnergyManager);
			FieldData.AddValue("_Detective", _Detective);
			FieldData.AddValue("_History", _History);
			FieldData.AddValue("_HistMinOffset", _HistMinOffset);
			FieldData.AddValue("_HistOffsetPercent", _HistOffsetPercent);
			FieldData.AddValue("_DBCycle", _DBCycle);
			FieldData.AddValue("_DBCycleSync", _DBCycleSync);
			FieldData.AddValue("_ValOffsetPercent", _ValOffsetPercent);
			FieldData.AddValue("_ValOffsetAbsolute", _ValOffsetAbsolute);
			FieldData.AddValue("_DBDepth", _DBDepth);
			FieldData.AddValue("_DBDepthDays", _DBDepthDays);
			FieldData.AddValue("_HistType", _HistType);
			FieldData.AddValue("_HistTypeCycle", _HistTypeCycle);
			FieldData.AddValue("_ServerIndex", _ServerIndex);
			FieldData.AddValue("_AlarmDelayState", _AlarmDelayState);
			FieldData.AddValue("_Appearance", _Appearance);
			FieldData.AddValue("_KSV", _KSV);
			FieldData.AddValue("_DBValueSaveMode", _DBValueSaveMode);
			FieldData.AddValue("_Facilities", _Facilities);
			FieldData.AddValue("_LicenseCredits", _LicenseCredits);
			FieldData.AddValue("_AlarmSetting", _AlarmSetting);
			FieldData.AddValue("_MeasurementSetting", _MeasurementSetting);
			FieldData.AddValue("_Unit", _Unit);
			FieldData.AddValue("_NetworkDataPoint", _NetworkDataPoint);
			FieldData.AddValue("_NetworkLocation", _NetworkLocation);
			FieldData.AddValue("_ReadOnly", _ReadOnly);
			FieldData.AddValue("_HistorySetting", _HistorySetting);
			FieldData.AddValue("_FurtherDescription", _FurtherDescription);
		}

		public DataPointUseType ValueUse
		{
			get { return _ValueUse; }
			// This and every other setter store the value without a check and then call
			// _RecordItemChange, even when the value is the same as before.
			set { _ValueUse = value; _RecordItemChange(); }
		}

		public bool SyncValues
		{
			get { return _SyncValues; }
			set { _SyncValues = value; _RecordItemChange(); }
		}

		public int LegacyIndex
		{
			get { return _LegacyIndex; }
			set { _LegacyIndex = value; _RecordItemChange(); }
		}

		public DataExecutionType ExecutionType
		{
			get { return _ExecutionType; }
			set { _ExecutionType = value; _RecordItemChange(); }
		}

		public string ServerLocation
		{
			get { return _ServerLocation; }
			set { _ServerLocation = value; _RecordItemChange(); }
		}

		public string OPCTag
		{
			get { return _OPCTag; }
			set { _OPCTag = value; _RecordItemChange(); }
		}

		public string SymbolicName
		{
			get { return _SymbolicName; }
			set { _SymbolicName = value; _RecordItemChange(); }
		}

		public string Description
		{
			get { return _Description; }
			set { _Description = value; _RecordItemChange(); }
		}

		public string InitWriteValue
		{
			get { return _InitWriteValue; }
			set { _InitWriteValue = value; _RecordItemChange(); }
		}

		public string IPAddresses
		{
			get { return _IPAddresses; }
			set { _IPAddresses = value; _RecordItemChange(); }
		}

		public string Item
		{
			get { return _Item; }
			set { _Item = value; _RecordItemChange(); }
		}

		public string HASelection
		{
			get { return _HASelection; }
			set { _HASelection = value; _RecordItemChange(); }
		}

		public int Init
		{
			get { return _Init; }
			set { _Init = value; _RecordItemChange(); }
		}

		public int DataType
		{
			get { return _DataType; }
			set { _DataType = value; _RecordItemChange(); }
		}

		public string Formula
		{
			get { return _Formula; }
			set { _Formula = value; _RecordItemChange(); }
		}

		public int InitRate
		{
			get { return _InitRate; }
			set { _InitRate = value; _RecordItemChange(); }
		}

		public int Access
		{
			get { return _Access; }
			set { _Access = value; _RecordItemChange(); }
		}

		public DataPointObjectType ObjectType
		{
			get { return _ObjectType; }
			set { _ObjectType = value; _RecordItemChange(); }
		}

		public bool AlarmHandler
		{
			get { return _AlarmHandler; }
			set { _AlarmHandler = value; _RecordItemChange(); }
		}

		public string AlarmVI_Name
		{
			get { return _AlarmVI_Name; }
			set { _AlarmVI_Name = value; _RecordItemChange(); }
		}

		public int AlarmPrio
		{
			get { return _AlarmPrio; }
			set { _AlarmPrio = value; _RecordItemChange(); }
		}

		public double AlarmRangeMax
		{
			get { return _AlarmRangeMax; }
			set { _AlarmRangeMax = value; _RecordItemChange(); }
		}

		public double AlarmRangeMin
		{
			get { return _AlarmRangeMin; }
			set { _AlarmRangeMin = value; _RecordItemChange(); }
		}

		public int AlarmType
		{
			get { return _AlarmType; }
			set { _AlarmType = value; _RecordItemChange(); }
		}

		public int AlarmDelay
		{
			get { return _AlarmDelay; }
			set { _AlarmDelay = value; _RecordItemChange(); }
		}

		public bool AlarmManagement
		{
			get { return _AlarmManagement; }
			set { _AlarmManagement = value; _RecordItemChange(); }
		}

		public bool AlarmWithObject
		{
			get { return _AlarmWithObject; }
			set { _AlarmWithObject = value; _RecordItemChange(); }
		}

		public bool AlarmHA
		{
			get { return _AlarmHA; }
			set { _AlarmHA = value; _RecordItemChange(); }
		}

		public int AlarmCheckObject
		{
			get { return _AlarmCheckObject; }
			set { _AlarmCheckObject = value; _RecordItemChange(); }
		}

		public int Time1KSV
		{
			get { return _Time1KSV; }
			set { _Time1KSV = value; _RecordItemChange(); }
		}

		public int Time2KSV
		{
			get { return _Time2KSV; }
			set { _Time2KSV = value; _RecordItemChange(); }
		}

		public string AlarmDesc
		{
			get { return _AlarmDesc; }
			set { _AlarmDesc = value; _RecordItemChange(); }
		}

		public bool MessageHandler
		{
			get { return _MessageHandler; }
			set { _MessageHandler = value; _RecordItemChange(); }
		}

		public bool MessageLogic
		{
			get { return _MessageLogic; }
			set { _MessageLogic = value; _RecordItemChange(); }
		}

		public bool Timer
		{
			get { return _Timer; }
			set { _Timer = value; _RecordItemChange(); }
		}

		public bool EnergyManager
		{
			get { return _EnergyManager; }
			set { _EnergyManager = value; _RecordItemChange(); }
		}

		public bool Detective
		{
			get { return _Detective; }
			set { _Detective = value; _RecordItemChange(); }
		}

		public bool History
		{
			get { return _History; }
			set { _History = value; _RecordItemChange(); }
		}

		public double HistMinOffset
		{
			get { return _HistMinOffset; }
			set { _HistMinOffset = value; _RecordItemChange(); }
		}

		public double HistOffsetPercent
		{
			get { return _HistOffsetPercent; }
			set { _HistOffsetPercent = value; _RecordItemChange(); }
		}

		public int DBCycle
		{
			get { return _DBCycle; }
			set { _DBCycle = value; _RecordItemChange(); }
		}

		public int DBCycleSync
		{
			get { return _DBCycleSync; }
			set { _DBCycleSync = value; _RecordItemChange(); }
		}

		public double ValOffsetPercent
		{
			get { return _ValOffsetPercent; }
			set { _ValOffsetPercent = value; _RecordItemChange(); }
		}

		public double ValOffsetAbsolute
		{
			get { return _ValOffsetAbsolute; }
			set { _ValOffsetAbsolute = value; _RecordItemChange(); }
		}

		public int DBDepth
		{
			get { return _DBDepth; }
			set { _DBDepth = value; _RecordItemChange(); }
		}

		public int DBDepthDays
		{
			get { return _DBDepthDays; }
			set { _DBDepthDays = value; _RecordItemChange(); }
		}

		public int HistType
		{
			get { return _HistType; }
			set { _HistType = value; _RecordItemChange(); }
		}

		public int HistTypeCycle
		{
			get { return _HistTypeCycle; }
			set { _HistTypeCycle = value; _RecordItemChange(); }
		}

		public int ServerIndex
		{
			get { return _ServerIndex; }
			set { _ServerIndex = value; _RecordItemChange(); }
		}

		public bool AlarmDelayState
		{
			get { return _AlarmDelayState; }
			set { _AlarmDelayState = value; _RecordItemChange(); }
		}

		public int Appearance
		{
			get { return _Appearance; }
			set { _Appearance = value; _RecordItemChange(); }
		}

		public bool KSV
		{
			get { return _KSV; }
			set { _KSV = value; _RecordItemChange(); }
		}

		public int DBValueSaveMode
		{
			get { return _DBValueSaveMode; }
			set { _DBValueSaveMode = value; _RecordItemChange(); }
		}

		public string[] Facilities
		{
			// Returns and stores the array itself, so changing its elements in place does not go
			// through the setter and records no change.
			get { return _Facilities; }
			set { _Facilities = value; _RecordItemChange(); }
		}

		public int LicenseCredits
		{
			get { return _LicenseCredits; }
			// CreateLiveDataPoint subtracts this value from the remaining count, and
			// CountLicenseCreditsUsed adds it up, so a change here affects both.
			set { _LicenseCredits = value; _RecordItemChange(); }
		}

		public IAlarmSetting AlarmSetting
		{
			get { return _AlarmSetting; }
			set { _AlarmSetting = value; _RecordItemChange(); }
		}

		public IMeasurementSetting MeasurementSetting
		{
			get { return _MeasurementSetting; }
			set { _MeasurementSetting = value; _RecordItemChange(); }
		}

		public string Unit
		{
			get { return _Unit; }
			set { _Unit = value; _RecordItemChange(); }
		}

		public bool NetworkDataPoint
		{
			get { return _NetworkDataPoint; }
			set { _NetworkDataPoint = value; _RecordItemChange(); }
		}

		public string NetworkLocation
		{
			get { return _NetworkLocation; }
			set { _NetworkLocation = value; _RecordItemChange(); }
		}

		public bool ReadOnly
		{
			get { return _ReadOnly; }
			set { _ReadOnly = value; _RecordItemChange(); }
		}

		public IHistorySetting HistorySetting
		{
			get { return _HistorySetting; }
			set { _HistorySetting = value; _RecordItemChange(); }
		}

		public string FurtherDescription
		{
			get { return _FurtherDescription; }
			set { _FurtherDescription = value; _RecordItemChange(); }
		}

		/// <summary>
		/// Gives the data point its OPC tag as ID, so that it and its live point share one.
		/// </summary>
		public void AdoptIDfromOPCTag()
		{
			// Sets _ID directly, not through a setter, so no change is recorded; a collection that
			// already holds the point keeps it under its old key.
			_ID = _OPCTag;
		}

		/// <summary>
		/// Hands the data point's data string to the external data store.
		/// </summary>
		public void WriteDataToDll()
		{
			try
			{
				// Joins OPC tag, formula and description with tabs, e.g. "T1", "A+B", "Pump" give
				// "T1\tA+B\tPump", and stores the UTF-8 bytes under this point's ID in the
				// "ConfigurationDataPoints" area.
				byte[] Data = Encoding.UTF8.GetBytes(string.Join("\t", _OPCTag, _Formula, _Description));
				// The length passed is the byte count of the UTF-8 data, not the character count;
				// the two differ for characters that take more than one byte.
				VALTABEXDataStore.StoreDataByKeyWrapper("ConfigurationDataPoints", _ID, (uint)Data.Length, Data);
			}
			catch (Exception Ex)
			{
				// Failures of the external store are kept in _LastException rather than thrown.
				_LastException = Ex;
			}
		}

		/// <summary>
		/// A copy with an ID of its own.
		/// </summary>
		public IConfigurationDataPoint CreateCopy()
		{
			// Begins as a shadow copy of all settings, then gets a fresh GUID and loses the shadow
			// flag, so it is stored as an item of its own and does not replace the original.
			ConfigurationDataPoint Copy = CreateShadowCopy<ConfigurationDataPoint>();
			Copy._ID = Guid.NewGuid().ToString();
			Copy.IsShadowCopy = false;
			return Copy;
		}

		/// <summary>
		/// Creates the live point of this data point when the remaining licence credits cover it,
		/// and takes its credits from them; returns null otherwise.
		/// </summary>
		public virtual ILiveDataPoint CreateLiveDataPoint(ref int RemainingLicenseCredits)
		{
			// Example: 10 remaining and 3 credits give a live point and leave 7; with 2 remaining
			// the result is null and the count stays untouched.
			if (RemainingLicenseCredits < LicenseCredits) return null;
			RemainingLicenseCredits -= LicenseCredits;
			ILiveDataPoint LiveDataPoint = ObjectFactory.CreateInstance<ILiveDataPoint>();
			LiveDataPoint.OPCTag = OPCTag;
			LiveDataPoint.Formula = Formula;
			LiveDataPoint.LegacyIndex = LegacyIndex;
			LiveDataPoint.DatabaseID = DatabaseID;
			// Goes through int because the live point uses a different DataPointUseType enum.
			LiveDataPoint.ValueUse = (VALTABEX.Interface.Project.Data.Live.DataPointUseType)(int)ValueUse;
			LiveDataPoint.SyncValues = SyncValues;
			LiveDataPoint.DataType = DataType;
			LiveDataPoint.ConfigReference = this;
			// Runs after OPCTag has been set, since the live point takes its ID from that tag.
			LiveDataPoint.AdoptIDfromOPCTag();
			return LiveDataPoint;
		}

		/// <summary>
		/// The credits of this data point and of the data points it contains.
		/// </summary>
		public int CountLicenseCreditsUsed(bool ActiveOnly)
		{
			// With ActiveOnly, an inactive point counts zero together with everything it contains,
			// even contained points that are active.
			if (ActiveOnly && !Active) return 0;
			int Credits = LicenseCredits;
			// Recurses through containers: a container of 1 credit holding two points of 2 credits
			// each gives 1 + 2 + 2 = 5.
			IContainerDataPoint Container = this as IContainerDataPoint;
			if (Container != null)
				foreach (IConfigurationDataPoint Contained in Container.GetContainedItems())
					Credits += Contained.CountLicenseCreditsUsed(ActiveOnly);
			return Credits;
		}

		/// <summary>
		/// The history database assigns the ID under which a data point's history is kept; the
		/// ID stays as it is until that database is reached.
		/// </summary>
		public void UpdateHistoryDatabaseID()
		{
		}

		public IConfigurationDataPoint UpdateItemFromDataString(string Data)
		{
			// Without a separator, columns are split at tabs.
			return UpdateItemFromDataString(Data, "\t");
		}

		/// <summary>
		/// Takes the columns of a legacy data point string (see LegacyDataPointColumn); missing
		/// columns leave their properties as they are.
		/// </summary>
		public IConfigurationDataPoint UpdateItemFromDataString(string Data, string ColumnSeparator)
		{
			// StringSplitOptions.None keeps empty columns, so positions stay aligned and an empty
			// field still counts as present.
			string[] Columns = Data.Split(new[] { ColumnSeparator }, StringSplitOptions.None);
			// A column's index is the numeric value of its LegacyDataPointColumn member; a row too
			// short to reach it gives null, and the property keeps its value.
			Func<LegacyDataPointColumn, string> Column = Index => (int)Index < Columns.Length ? Columns[(int)Index] : null;
			// An empty column gives an empty string, not null, so it does replace the text
			// setting.
			Func<LegacyDataPointColumn, string> Text = Index => Column(Index);
			// Numbers parse with the invariant culture, so "1.5" is read with a dot. An empty or
			// unparsable column gives null, and the old value stays.
			Func<LegacyDataPointColumn, int?> Number = Index => { int Value; return int.TryParse(Column(Index), NumberStyles.Integer, CultureInfo.InvariantCulture, out Value) ? Value : (int?)null; };
			Func<LegacyDataPointColumn, double?> Real = Index => { double Value; return double.TryParse(Column(Index), NumberStyles.Float, CultureInfo.InvariantCulture, out Value) ? Value : (double?)null; };
			// Only "1" or "true" in any case give true. Any other present text, including an empty
			// column, gives false; only a missing column keeps the flag.
			Func<LegacyDataPointColumn, bool?> Flag = Index => { string Value = Column(Index); return Value == null ? (bool?)null : Value == "1" || Value.ToLower() == "true"; };
			// Each assignment goes through the property setter, so every column, changed or not,
			// calls _RecordItemChange.
			ServerIndex = Number(LegacyDataPointColumn.dpcServerIndex) ?? ServerIndex;
			Description = Text(LegacyDataPointColumn.dpcDescription) ?? Description;
			SymbolicName = Text(LegacyDataPointColumn.dpcSymbolicName) ?? SymbolicName;
			Formula = Text(LegacyDataPointColumn.dpcFormula) ?? Formula;
			HASelection = Text(LegacyDataPointColumn.dpcHASelection) ?? HASelection;
			Item = Text(LegacyDataPointColumn.dpcItem) ?? Item;
			// Only the tag changes here; the ID is not taken over from the new tag.
			OPCTag = Text(LegacyDataPointColumn.dpcOPCTag) ?? OPCTag;
			IPAddresses = Text(LegacyDataPointColumn.dpcIPAddresses) ?? IPAddresses;
			// The parsed number is cast straight to DataPointObjectType; a missing or unparsable
			// column keeps the current type.
			ObjectType = (DataPointObjectType)(Number(LegacyDataPointColumn.dpcObjectType) ?? (int)ObjectType);
			Init = Number(LegacyDataPointColumn.dpcInit) ?? Init;
			InitWriteValue = Text(LegacyDataPointColumn.dpcInitWriteValue) ?? InitWriteValue;
			Access = Number(LegacyDataPointColumn.dpcAccess) ?? Access;
			InitRate = Number(LegacyDataPointColumn.dpcInitRate) ?? InitRate;
			DataType = Number(LegacyDataPointColumn.dpcDataType) ?? DataType;
			AlarmHandler = Flag(LegacyDataPointColumn.dpcAlarmHandler) ?? AlarmHandler;
			AlarmPrio = Number(LegacyDataPointColumn.dpcAlarmPrio) ?? AlarmPrio;
			AlarmRangeMax = Real(LegacyDataPointColumn.dpcAlarmRangeMax) ?? AlarmRangeMax;
			AlarmRangeMin = Real(LegacyDataPointColumn.dpcAlarmRangeMin) ?? AlarmRangeMin;
			AlarmType = Number(LegacyDataPointColumn.dpcAlarmType) ?? AlarmType;
			Timer = Flag(LegacyDataPointColumn.dpcTimer) ?? Timer;
			MessageHandler = Flag(LegacyDataPointColumn.dpcMessageHandler) ?? MessageHandler;
			EnergyManager = Flag(LegacyDataPointColumn.dpcEnergyManager) ?? EnergyManager;
			History = Flag(LegacyDataPointColumn.dpcHistory) ?? History;
			Detective = Flag(LegacyDataPointColumn.dpcDetective) ?? Detective;
			AlarmManagement = Flag(LegacyDataPointColumn.dpcAlarmManagement) ?? AlarmManagement;
			MessageLogic = Flag(LegacyDataPointColumn.dpcMessageLogic) ?? MessageLogic;
			AlarmVI_Name = Text(LegacyDataPointColumn.dpcAlarmVIName) ?? AlarmVI_Name;
			HistOffsetPercent = Real(LegacyDataPointColumn.dpcHistoryOffsetPercent) ?? HistOffsetPercent;
			HistMinOffset = Real(LegacyDataPointColumn.dpcHistoryMinimumOffset) ?? HistMinOffset;
			DBDepth = Number(LegacyDataPointColumn.dpcDatabaseDepth) ?? DBDepth;
			DBCycle = Number(LegacyDataPointColumn.dpcDatabaseCycle) ?? DBCycle;
			DBCycleSync = Number(LegacyDataPointColumn.dpcDatabaseCycleSync) ?? DBCycleSync;
			ValOffsetPercent = Real(LegacyDataPointColumn.dpcValueOffsetPercent) ?? ValOffsetPercent;
			ValOffsetAbsolute = Real(LegacyDataPointColumn.dpcValueOffsetAbsolute) ?? ValOffsetAbsolute;
			AlarmDesc = Text(LegacyDataPointColumn.dpcAlarmDescription) ?? AlarmDesc;
			DBDepthDays = Number(LegacyDataPointColumn.dpcDatabaseDepthDays) ?? DBDepthDays;
			AlarmDelay = Number(LegacyDataPointColumn.dpcAlarmDelay) ?? AlarmDelay;
			AlarmCheckObject = Number(LegacyDataPointColumn.dpcAlarmCheckObject) ?? AlarmCheckObject;
			Time1KSV = Number(LegacyDataPointColumn.dpcTime1KSV) ?? Time1KSV;
			Time2KSV = Number(LegacyDataPointColumn.dpcTime2KSV) ?? Time2KSV;
			HistType = Number(LegacyDataPointColumn.dpcHistType) ?? HistType;
			HistTypeCycle = Number(LegacyDataPointColumn.dpcHistTypeCycle) ?? HistTypeCycle;
			AlarmWithObject = Flag(LegacyDataPointColumn.dpcAlarmWithObject) ?? AlarmWithObject;
			AlarmHA = Flag(LegacyDataPointColumn.dpcAlarmHA) ?? AlarmHA;
			Appearance = Number(LegacyDataPointColumn.dpcAppearance) ?? Appearance;
			KSV = Flag(LegacyDataPointColumn.dpcKSV) ?? KSV;
			DBValueSaveMode = Number(LegacyDataPointColumn.dpcDBValueSaveMode) ?? DBValueSaveMode;
			// Returns the same object, now updated, typed as the interface.
			return this;
		}
	}
}
