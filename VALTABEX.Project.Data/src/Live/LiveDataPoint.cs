/*
 * Holds the current value of a data point in three typed slots (double, string, bool) that can be
 * kept in step with each other. It also carries the time stamp, state, quality, OPC tag, formula,
 * configuration links and fields used for history writing. The reflection-based ToString fills
 * DataStringFormat to build the data string. UpdateItemFromDataString returns that string after
 * applying an incoming one, and WriteDataToDll hands it to the external store under the point's
 * ID. The deserialization constructor and GetObjectData read and write every field under its own
 * name.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Static.ExternalDLLAccess;
using IConfigurationDataPoint = VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint;
using Tools = VALTABEX.Project.Extensions.Connectivity.DAE.Tools;

namespace VALTABEX.Project.Data.Live
{
	/// <summary>
	/// The live value of a data point: the value in its typed slots, where it came from and when,
	/// its OPC tag and formula, and the bookkeeping of its history.
	/// </summary>
	[Serializable]
	public class LiveDataPoint : DataBase, ILiveDataPoint
	{
		#region Members

		/// <summary>
		/// A data string holds the point's ID, then its value, its time stamp (seconds since 1904)
		/// and its value state.
		/// </summary>
		public const string DataStringFormat = "{ID}\t{ValueString}\t{Timestamp}\t{ValueState}";

		private DataPointUseType _ValueUse = DataPointUseType.dutAny;
		/// <summary>
		/// False by default, so the three typed slots change independently until it is set.
		/// </summary>
		private bool _SyncValues;
		private double _ValueDouble;
		private string _ValueString = string.Empty;
		private bool _ValueBool;
		private DataPointValueState _ValueState = DataPointValueState.dvsUnknown;
		private string _OPCTag = string.Empty;
		private int _LegacyIndex;
		private string _Formula = string.Empty;
		private double _DBCycleSync;
		private double _DBNextCycle;
		private string _LastHistVal = string.Empty;
		private bool _OutOfRangeA;
		private bool _OutOfRangeM;
		private double _Timestamp;
		private string _LastVal = string.Empty;
		private int _Quality;
		private IConfigurationDataPoint _ConfigReference;
		private ILiveDataPoint _DefaultItem;
		private IConfigurationDataPoint[] _AggregateReferences;
		private long _DatabaseID;
		private int _DataType;

		#endregion

		#region Constructors and serialization

		public LiveDataPoint()
		{
		}

		internal LiveDataPoint(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Fields are read in the order GetObjectData writes them. If one read fails, a warning
			// is logged, the rest keep their initial values, and the constructor still completes.
			try
			{
				_ValueUse = (DataPointUseType)FieldData.GetValue("_ValueUse", typeof(DataPointUseType));
				_SyncValues = FieldData.GetBoolean("_SyncValues");
				_ValueDouble = FieldData.GetDouble("_ValueDouble");
				_ValueString = FieldData.GetString("_ValueString");
				_ValueBool = FieldData.GetBoolean("_ValueBool");
				_ValueState = (DataPointValueState)FieldData.GetValue("_ValueState", typeof(DataPointValueState));
				_OPCTag = FieldData.GetString("_OPCTag");
				_LegacyIndex = FieldData.GetInt32("_LegacyIndex");
				_Formula = FieldData.GetString("_Formula");
				_DBCycleSync = FieldData.GetDouble("_DBCycleSync");
				_DBNextCycle = FieldData.GetDouble("_DBNextCycle");
				_LastHistVal = FieldData.GetString("_LastHistVal");
				_OutOfRangeA = FieldData.GetBoolean("_OutOfRangeA");
				_OutOfRangeM = FieldData.GetBoolean("_OutOfRangeM");
				_Timestamp = FieldData.GetDouble("_Timestamp");
				_LastVal = FieldData.GetString("_LastVal");
				_Quality = FieldData.GetInt32("_Quality");
				_ConfigReference = (IConfigurationDataPoint)FieldData.GetValue("_ConfigReference", typeof(IConfigurationDataPoint));
				_DefaultItem = (ILiveDataPoint)FieldData.GetValue("_DefaultItem", typeof(ILiveDataPoint));
				_AggregateReferences = (IConfigurationDataPoint[])FieldData.GetValue("_AggregateReferences", typeof(IConfigurationDataPoint[]));
				_DatabaseID = FieldData.GetInt64("_DatabaseID");
				_DataType = FieldData.GetInt32("_DataType");
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base class writes its fields first. Each key below must match the name read in
			// the deserialization constructor.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_ValueUse", _ValueUse);
			FieldData.AddValue("_SyncValues", _SyncValues);
			FieldData.AddValue("_ValueDouble", _ValueDouble);
			FieldData.AddValue("_ValueString", _ValueString);
			FieldData.AddValue("_ValueBool", _ValueBool);
			FieldData.AddValue("_ValueState", _ValueState);
			FieldData.AddValue("_OPCTag", _OPCTag);
			FieldData.AddValue("_LegacyIndex", _LegacyIndex);
			FieldData.AddValue("_Formula", _Formula);
			FieldData.AddValue("_DBCycleSync", _DBCycleSync);
			FieldData.AddValue("_DBNextCycle", _DBNextCycle);
			FieldData.AddValue("_LastHistVal", _LastHistVal);
			FieldData.AddValue("_OutOfRangeA", _OutOfRangeA);
			FieldData.AddValue("_OutOfRangeM", _OutOfRangeM);
			FieldData.AddValue("_Timestamp", _Timestamp);
			FieldData.AddValue("_LastVal", _LastVal);
			FieldData.AddValue("_Quality", _Quality);
			FieldData.AddValue("_ConfigReference", _ConfigReference);
			FieldData.AddValue("_DefaultItem", _DefaultItem);
			FieldData.AddValue("_AggregateReferences", _AggregateReferences);
			FieldData.AddValue("_DatabaseID", _DatabaseID);
			FieldData.AddValue("_DataType", _DataType);
		}

		#endregion

		#region Values

		public DataPointUseType ValueUse
		{
			get { return _ValueUse; }
			set { _ValueUse = value; }
		}

		/// <summary>
		/// While set, setting one of the typed values sets the other two from it: a text that is no
		/// number gives NaN, a number other than 0 gives true.
		/// </summary>
		public bool SyncValues
		{
			get { return _SyncValues; }
			set { _SyncValues = value; }
		}

		public double ValueDouble
		{
			get { return _ValueDouble; }
			set
			{
				_ValueDouble = value;
				if (_SyncValues)
				{
					// Uses the current culture, so 1.5 may read "1,5" on a machine whose decimal
					// separator is a comma. Any nonzero value, NaN included, gives true.
					_ValueString = value.ToString();
					_ValueBool = value != 0;
				}
			}
		}

		public string ValueString
		{
			get { return _ValueString; }
			set
			{
				_ValueString = value;
				if (_SyncValues)
				{
					_ValueDouble = Tools.ConvertStringToDouble(value, double.NaN);
					_ValueBool = Tools.ConvertStringToBoolean(value, _ValueBool, true);
				}
			}
		}

		public bool ValueBool
		{
			get { return _ValueBool; }
			set
			{
				_ValueBool = value;
				if (_SyncValues)
				{
					// True sets 1 and the text "True"; false sets 0 and "False", as bool.ToString
					// gives them.
					_ValueDouble = value ? 1 : 0;
					_ValueString = value.ToString();
				}
			}
		}

		public DataPointValueState ValueState
		{
			get { return _ValueState; }
			set { _ValueState = value; }
		}

		/// <summary>
		/// Seconds since 1904, UTC.
		/// </summary>
		public double Timestamp
		{
			get { return _Timestamp; }
			set { _Timestamp = value; }
		}

		public int Quality
		{
			get { return _Quality; }
			set { _Quality = value; }
		}

		#endregion

		#region Identity and references

		public string OPCTag
		{
			get { return _OPCTag; }
			set { _OPCTag = value; }
		}

		public int LegacyIndex
		{
			get { return _LegacyIndex; }
			set { _LegacyIndex = value; }
		}

		public string Formula
		{
			get { return _Formula; }
			set { _Formula = value; }
		}

		public long DatabaseID
		{
			get { return _DatabaseID; }
			set { _DatabaseID = value; }
		}

		public int DataType
		{
			get { return _DataType; }
			set { _DataType = value; }
		}

		public IConfigurationDataPoint ConfigReference
		{
			get { return _ConfigReference; }
			set { _ConfigReference = value; }
		}

		/// <summary>
		/// The contained point that stands for a container point's value.
		/// </summary>
		public ILiveDataPoint DefaultItem
		{
			get { return _DefaultItem; }
			set { _DefaultItem = value; }
		}

		public IConfigurationDataPoint[] AggregateReferences
		{
			get { return _AggregateReferences; }
			set { _AggregateReferences = value; }
		}

		/// <summary>
		/// Gives the point its OPC tag as ID, so that it and its configuration data point share one.
		/// </summary>
		public void AdoptIDfromOPCTag()
		{
			// Replaces the ID that DataCore generated. Call it after OPCTag is set, since it
			// copies the tag's value at that moment.
			_ID = _OPCTag;
		}

		#endregion

		#region History bookkeeping

		public double DBCycleSync
		{
			get { return _DBCycleSync; }
			set { _DBCycleSync = value; }
		}

		public double DBNextCycle
		{
			get { return _DBNextCycle; }
			set { _DBNextCycle = value; }
		}

		public string LastHistVal
		{
			get { return _LastHistVal; }
			set { _LastHistVal = value; }
		}

		public string LastVal
		{
			get { return _LastVal; }
			set { _LastVal = value; }
		}

		public bool OutOfRangeA
		{
			get { return _OutOfRangeA; }
			set { _OutOfRangeA = value; }
		}

		public bool OutOfRangeM
		{
			get { return _OutOfRangeM; }
			set { _OutOfRangeM = value; }
		}

		/// <summary>
		/// Hands the point's data string to the external data store.
		/// </summary>
		public void WriteDataToDll()
		{
			try
			{
				// The store receives the UTF-8 bytes of the data string and their byte count,
				// under the "LiveDataPoints" key and the point's ID. Failures are logged as
				// warnings and not rethrown.
				byte[] Data = Encoding.UTF8.GetBytes(ToString(DataStringFormat));
				VALTABEXDataStore.StoreDataByKeyWrapper("LiveDataPoints", _ID, (uint)Data.Length, Data);
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Live data point " + _ID + " not written to the data store: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		#endregion

		#region Data strings

		/// <summary>
		/// Updates the point from a data string (see DataStringFormat); missing columns leave
		/// their values. Returns the point's data string, tab-separated.
		/// </summary>
		public string UpdateItemFromDataString(string Data, string ColumnSeparator)
		{
			// Column 0 holds the ID but is not applied, so the point keeps its own ID. A null Data
			// throws here. Example: "P1\t21.5\t3700000000" sets ValueString to "21.5", sets
			// Timestamp to 3700000000 and leaves ValueState as it was.
			string[] Columns = Data.Split(new string[] { ColumnSeparator }, StringSplitOptions.None);
			double NewTimestamp;
			DataPointValueState NewState;

			// Goes through the ValueString setter, so with SyncValues set the double and bool
			// follow.
			if (Columns.Length > 1) ValueString = Columns[1];
			// Parsed with the invariant culture and float styles, so "3.7E9" is accepted but a
			// comma decimal is not. Text that doesn't parse keeps the old time.
			if (Columns.Length > 2 && double.TryParse(Columns[2], NumberStyles.Float, CultureInfo.InvariantCulture, out NewTimestamp)) _Timestamp = NewTimestamp;
			// Enum.TryParse is case-sensitive here. It also accepts a numeric string and maps it
			// to that underlying value even if no member has it.
			if (Columns.Length > 3 && Enum.TryParse(Columns[3], out NewState)) _ValueState = NewState;

			return ToString(DataStringFormat);
		}
		/// <summary>
		/// Runs the update synchronously on the calling thread and drops the returned string.
		/// </summary>
		public void UpdateItemFromDataStringAsync(string Data, string ColumnSeparator)
		{
			UpdateItemFromDataString(Data, ColumnSeparator);
		}
		public string UpdateItemFromDataString(string Data)
		{
			// Tab is the separator DataStringFormat uses.
			return UpdateItemFromDataString(Data, "\t");
		}
		public void UpdateItemFromDataStringAsync(string Data)
		{
			UpdateItemFromDataString(Data, "\t");
		}

		/// <summary>
		/// Formats the point: each {PropertyName} in FormatString is replaced by that property's
		/// value.
		/// </summary>
		public string ToString(string FormatString)
		{
			// A null format gives an empty string.
			string Result = FormatString ?? string.Empty;
			// Walks every public property and skips indexers. Each placeholder present is replaced
			// by the value formatted invariantly, and a null value becomes empty text. A
			// placeholder with no matching property stays in the text. For DataStringFormat, a
			// Timestamp of 3700000000 prints as "3700000000" and ValueState as its member name.
			foreach (PropertyInfo Property in GetType().GetProperties())
			{
				string Key = "{" + Property.Name + "}";
				if (Property.GetIndexParameters().Length == 0 && Result.Contains(Key))
					Result = Result.Replace(Key, Convert.ToString(Property.GetValue(this, null), CultureInfo.InvariantCulture));
			}
			return Result;
		}

		#endregion
	}
}
