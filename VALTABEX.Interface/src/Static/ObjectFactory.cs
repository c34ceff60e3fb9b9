/*
 * Maps interface names to implementation classes and creates them by reflection; it also builds
 * alarms and live data points from data strings split by a separator. CreateInstance looks up the
 * interface's full name, or for a generic interface the name of its definition. It loads the class
 * by its assembly-qualified name, closes it over the interface's type arguments and calls its
 * parameterless constructor. The two string factories check the column layout first, then create
 * the object through CreateInstance and fill it from the string.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Events.Alarm;

namespace VALTABEX.Interface.Static
{
	/// <summary>
	/// Creates the class that implements an interface, found by its type name in the assemblies
	/// beside the program. A generic interface maps to a generic class with the same arguments.
	/// </summary>
	public static class ObjectFactory
	{
		/// <summary>
		/// Keys are the FullName of an interface, with generic ones keeping their backtick-arity
		/// suffix; values are assembly-qualified class names for Type.GetType.
		/// IContainerLiveDataPoint and IBACnetLiveDataPoint map to the same class. Any interface
		/// missing here makes CreateInstance throw NotSupportedException.
		/// </summary>
		private static readonly Dictionary<string, string> _Implementations = new Dictionary<string, string>
		{
			{ "VALTABEX.Interface.Internal.Communication.IServiceStub", "VALTABEX.Internal.Communication.ServiceStub, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Internal.Communication.IServiceProxy", "VALTABEX.Internal.Communication.ServiceProxy, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Internal.Communication.ISessionContainer", "VALTABEX.Internal.Communication.SessionContainer, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Internal.Communication.IWebServer", "VALTABEX.Internal.Communication.WebServer, VALTABEX.Internal.Communication" },
			{ "VALTABEX.Interface.Project.Configuration.IBCONProjectConfiguration", "VALTABEX.Project.Configuration.VALTABEXProjectConfiguration, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Access.IAccessProfiles", "VALTABEX.Project.Configuration.Access.AccessProfiles, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Access.IOperators", "VALTABEX.Project.Configuration.Access.Operators, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Alarm.IAlarmDevices", "VALTABEX.Project.Configuration.Alarm.AlarmDevices, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Alarm.IAlarmPrograms", "VALTABEX.Project.Configuration.Alarm.AlarmPrograms, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Alarm.IAlarmServers", "VALTABEX.Project.Configuration.Alarm.AlarmServers, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoints", "VALTABEX.Project.Configuration.Data.ConfigurationDataPoints, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint", "VALTABEX.Project.Configuration.Data.ConfigurationDataPoint, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Message.IMessageProfiles", "VALTABEX.Project.Configuration.Message.MessageProfiles, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Message.IMessagePrograms", "VALTABEX.Project.Configuration.Message.MessagePrograms, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Timer.IExceptionDatePrograms", "VALTABEX.Project.Configuration.Timer.ExceptionDatePrograms, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Timer.ITimerProfiles", "VALTABEX.Project.Configuration.Timer.TimerProfiles, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Timer.ITimerPrograms", "VALTABEX.Project.Configuration.Timer.TimerPrograms, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.User.IConfigurationUserRecords", "VALTABEX.Project.Configuration.User.ConfigurationUserRecords, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Web.IWebSites", "VALTABEX.Project.Configuration.Web.WebSites, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Configuration.Instructions.IInstructions", "VALTABEX.Project.Configuration.Instructions.Instructions, VALTABEX.Project.Configuration" },
			{ "VALTABEX.Interface.Project.Data.IBCONProjectData", "VALTABEX.Project.Data.VALTABEXProjectData, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.ILiveDataPoints", "VALTABEX.Project.Data.Live.LiveDataPoints, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.ILiveDataPointsHistory", "VALTABEX.Project.Data.Live.LiveDataPointsHistory, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.ILiveDataPoint", "VALTABEX.Project.Data.Live.LiveDataPoint, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.IContainerLiveDataPoint", "VALTABEX.Project.Data.Live.BACnet.BACnetLiveDataPoint, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveDataPoint", "VALTABEX.Project.Data.Live.BACnet.BACnetLiveDataPoint, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty", "VALTABEX.Project.Data.Live.BACnet.BACnetLiveProperty, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Project.Data.Services.IRemoteServices", "VALTABEX.Project.Data.Services.RemoteServices, VALTABEX.Project.Data" },
			{ "VALTABEX.Interface.Internal.DataHandling.IDataFolder`1", "VALTABEX.Project.DataHandling.DataFolder`1, VALTABEX.Project" },
			{ "VALTABEX.Interface.Project.Events.IBCONProjectEvents", "VALTABEX.Project.Events.VALTABEXProjectEvents, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Alarm.IDataAlarms", "VALTABEX.Project.Events.Alarm.DataAlarms, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Alarm.IDataAlarmsHistory", "VALTABEX.Project.Events.Alarm.DataAlarmsHistory, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Alarm.IDataAlarm", "VALTABEX.Project.Events.Alarm.DataAlarm, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Log.ISystemEvents", "VALTABEX.Project.Events.Log.SystemEvents, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Log.ISystemEventsHistory", "VALTABEX.Project.Events.Log.SystemEventsHistory, VALTABEX.Project.Events" },
			{ "VALTABEX.Interface.Project.Events.Log.ISystemEvent", "VALTABEX.Project.Events.Log.SystemEvent, VALTABEX.Project.Events" },
		};

		public static T CreateInstance<T>()
		{
			Type Interface = typeof(T);
			// The FullName of a constructed generic type includes its arguments, so the open
			// definition is used to match the key: IDataFolder<ILiveDataPoint> is looked up as
			// VALTABEX.Interface.Internal.DataHandling.IDataFolder`1.
			string Name = Interface.IsGenericType ? Interface.GetGenericTypeDefinition().FullName : Interface.FullName;
			string Implementation;
			if (!_Implementations.TryGetValue(Name, out Implementation))
				throw new NotSupportedException("No class implements " + Name + ".");
			// throwOnError is true, so a class or assembly that cannot be found throws here
			// instead of returning null.
			Type Class = Type.GetType(Implementation, true);
			if (Interface.IsGenericType)
				Class = Class.MakeGenericType(Interface.GetGenericArguments());
			// The class needs a public parameterless constructor, and the cast throws if it does
			// not implement T.
			return (T)Activator.CreateInstance(Class);
		}

		/// <summary>
		/// Creates an alarm from a data string: the alarm's ID, then one column for each
		/// AlarmEventColumn. A line without an ID or with fewer columns gives null.
		/// </summary>
		public static IDataAlarm CreateAlarmEventFromString(string Data, string ColumnSeparator)
		{
			// StringSplitOptions.None keeps empty columns, so every column stays at its position.
			// Split always returns at least one element, so Columns[0] exists even for an empty
			// Data.
			string[] Columns = Data.Split(new string[] { ColumnSeparator }, StringSplitOptions.None);
			// The ID takes column 0 ahead of the AlarmEventColumn columns, hence aecMaxColumn + 2.
			// For example, if aecMaxColumn were 5, a line would need at least 7 columns; extra
			// columns are not rejected.
			if (Columns[0] == "" || Columns.Length < (int)AlarmEventColumn.aecMaxColumn + 2)
				return null;
			// The instance is created only after the checks, so a rejected line creates nothing.
			IDataAlarm Alarm = CreateInstance<IDataAlarm>();
			// The alarm parses the whole string itself; the check above only rejects lines that
			// lack an ID or are too short.
			Alarm.UpdateItemFromDataString(Data, ColumnSeparator);
			return Alarm;
		}

		/// <summary>
		/// Creates a live data point from a data string: one column for each LiveDataPointColumn
		/// (OPC tag, formula). The point takes its OPC tag as ID and the given legacy index. A line
		/// without an OPC tag or with fewer columns gives null.
		/// </summary>
		public static ILiveDataPoint CreateLiveDataPointFromString(string Data, string ColumnSeparator, int LegacyIndex)
		{
			string[] Columns = Data.Split(new string[] { ColumnSeparator }, StringSplitOptions.None);
			// The line needs dpcMaxColumn + 1 columns, indexes 0 to dpcMaxColumn, because there is
			// no leading ID column here.
			if (Columns[(int)LiveDataPointColumn.dpcOPCTag] == "" || Columns.Length < (int)LiveDataPointColumn.dpcMaxColumn + 1)
				return null;
			ILiveDataPoint DataPoint = CreateInstance<ILiveDataPoint>();
			DataPoint.OPCTag = Columns[(int)LiveDataPointColumn.dpcOPCTag];
			// Formula may be empty; only the OPC tag has to be non-empty.
			DataPoint.Formula = Columns[(int)LiveDataPointColumn.dpcFormula];
			DataPoint.LegacyIndex = LegacyIndex;
			// This must run after OPCTag is set, because the ID is taken from it.
			DataPoint.AdoptIDfromOPCTag();
			return DataPoint;
		}
	}
}
