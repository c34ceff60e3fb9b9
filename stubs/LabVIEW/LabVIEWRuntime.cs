// Stand-in for the LabVIEW runtime that runs a project in the field (its StartVI and AlarmVI),
// which owns the devices and the alarm engine; these hosts have no LabVIEW. Loaded as an
// extension, it plays that runtime's part towards the project and nothing more: write requests
// of live data points are applied as a device would take them, alarm requests of the alarm
// module (UpdateAlarmRequestTypDef clusters) are applied to the project's alarms, and an alarm
// is raised while the live value of a configuration data point with AlarmHandler set lies
// outside AlarmRangeMin..AlarmRangeMax. No delays, alarm types, VIs, formulas or device I/O.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Project.Extensions;
using VALTABEX.Project.Extensions.Connectivity.DAE;

namespace VALTABEX.Project.Extensions.LabVIEWRuntime
{
	public class Extension : ExtensionBase, IBCONExtension
	{
		/// <summary>
		/// An alarm's data line: the columns of AlarmEventColumn after its ID.
		/// </summary>
		const string AlarmLineFormat = "{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\t{9}\t{10}\t{11}\t{12}\t{13}";

		IBCONProject _Project;
		readonly object _RangeLock = new object();

		public Extension()
		{
			_ID = "6F1C2A8E-93B4-4D57-8E0A-5B7C1D2E3F40";
			_Name = "LabVIEW runtime";
		}

		public string Description
		{
			get { return "Stand-in for the LabVIEW runtime: applies write and alarm requests, raises range alarms"; }
		}

		public object Instance
		{
			get { return _Project; }
		}

		public bool LoadInstance(object State)
		{
			_Project = State as IBCONProject;
			if (_Project == null) return false;
			_Project.Data.DataPoints.OnUpdateDataPointRequest += applyWriteRequest;
			_Project.Data.DataPoints.OnUpdateDataPoint += checkAlarmRanges;
			_Project.Data.DataPoints.OnUpdateDataPoints += checkAlarmRanges;
			_Project.Events.DataAlarms.OnUpdateAlarmsRequest += applyAlarmRequests;
			return true;
		}

		public bool ReleaseInstance()
		{
			if (_Project == null) return true;
			_Project.Data.DataPoints.OnUpdateDataPointRequest -= applyWriteRequest;
			_Project.Data.DataPoints.OnUpdateDataPoint -= checkAlarmRanges;
			_Project.Data.DataPoints.OnUpdateDataPoints -= checkAlarmRanges;
			_Project.Events.DataAlarms.OnUpdateAlarmsRequest -= applyAlarmRequests;
			_Project = null;
			return true;
		}

		/// <summary>
		/// The live point takes the requested value, time stamped now, through the data line
		/// update a runtime reports its values with, which raises OnUpdateDataPoints and
		/// broadcasts it.
		/// </summary>
		void applyWriteRequest(object Sender, LiveDataPointsEventArgs E)
		{
			if (E.LiveDataPoint == null || !_Project.Data.DataPoints.Items.ContainsKey(E.LiveDataPoint.ID)) return;
			_Project.Data.DataPoints.UpdateItemsFromDataString(String.Join("\t", E.LiveDataPoint.ID, E.LiveDataPoint.ValueString, DateTime.UtcNow.TimeToSecSince1904().ToString(System.Globalization.CultureInfo.InvariantCulture)));
		}

		/// <summary>
		/// Applies each UpdateAlarmRequestTypDef (State, Set All?, ID (GUID), UserID, UserComment)
		/// through the alarms' data line update: the alarm, or every alarm with Set All?, takes
		/// the state, user and comment; an alarm whose state ends it is removed there.
		/// </summary>
		void applyAlarmRequests(object Sender, DataAlarmsEventArgs E)
		{
			IDataAlarms Alarms = _Project.Events.DataAlarms;
			List<string> Lines = new List<string>();
			foreach (string Request in E.DataAlarmStrings ?? new string[0])
			{
				Dictionary<string, string> Cluster = XElement.Parse(Request).Elements().Where(Element => Element.Element("Val") != null)
					.ToDictionary(Element => (string)Element.Element("Name"), Element => (string)Element.Element("Val"));
				AlarmStateType State = (AlarmStateType)int.Parse(Cluster["State"]);
				foreach (IDataAlarm Alarm in Alarms.ItemArray.Where(Alarm => Cluster["Set All?"] == "1" || Alarm.ID == Cluster["ID (GUID)"]))
				{
					Alarm.UserComment = Cluster["UserComment"];
					Lines.Add(alarmLine(Alarm, Alarm.Condition, State, Cluster["UserID"]));
				}
			}
			if (Lines.Count > 0) Alarms.UpdateItemsFromDataString(String.Join("\r\n", Lines));
		}

		/// <summary>
		/// Raises an alarm for each updated point of an active configuration data point with
		/// AlarmHandler whose value has left AlarmRangeMin..AlarmRangeMax, and makes its alarm's
		/// condition gone once the value is back in range; a value that is not a number changes
		/// nothing.
		/// </summary>
		void checkAlarmRanges(object Sender, LiveDataPointsEventArgs E)
		{
			IEnumerable<ILiveDataPoint> Points = E.LiveDataPoints ?? (E.LiveDataPointStrings != null
				? E.LiveDataPointStrings.Select(Line => _Project.Data.DataPoints.GetDataPoint(Line.Split('\t')[0]))
				: new[] { E.LiveDataPoint });
			lock (_RangeLock)
			{
				foreach (ILiveDataPoint Point in Points)
				{
					IConfigurationDataPoint Configuration = Point == null ? null : Point.ConfigReference;
					if (Configuration == null || !Configuration.Active || !Configuration.AlarmHandler || Configuration.AlarmRangeMin >= Configuration.AlarmRangeMax) continue;
					double Value = Tools.ConvertStringToDouble(Point.ValueString, double.NaN);
					if (double.IsNaN(Value)) continue;
					bool OutOfRange = Value < Configuration.AlarmRangeMin || Value > Configuration.AlarmRangeMax;
					IDataAlarm Raised = _Project.Events.DataAlarms.ItemArray.FirstOrDefault(Alarm => Alarm.SourceID == Point.ID && Alarm.Condition);
					if (OutOfRange && Raised == null)
					{
						string Now = DateTime.UtcNow.ToString(Tools.DateTimeToStringFormat, System.Globalization.CultureInfo.InvariantCulture);
						string Description = String.IsNullOrEmpty(Configuration.AlarmDesc) ? Configuration.Name : Configuration.AlarmDesc;
						_Project.Events.DataAlarms.AddItemsFromDataString(String.Format(AlarmLineFormat, Guid.NewGuid(), true, Now, true, Description, Point.ID, Configuration.AlarmPrio, AlarmStateType.astNew, Now, "", "", "", "", ""));
					}
					else if (!OutOfRange && Raised != null)
						_Project.Events.DataAlarms.UpdateItemsFromDataString(alarmLine(Raised, false, AlarmStateType.astConditionGone, Raised.UserID));
				}
			}
		}

		/// <summary>
		/// The alarm's data line with the given condition, state and user.
		/// </summary>
		static string alarmLine(IDataAlarm Alarm, bool Condition, AlarmStateType State, string UserID)
		{
			return Alarm.ToString(String.Format(AlarmLineFormat, "{ID}", "{Active}", "{AlertingTime}", Condition, "{Description}", "{SourceID}", "{Priority}", State, "{TriggerTime}", UserID, "{ModificationValue}", "{AlarmVI}", "{Group}", "{Instructions}"));
		}
	}
}
