/*
 * Runs an alarm server over one project. Start subscribes to that project's new-alarm event; each
 * new alarm then goes to every listed device that exists and is active, and OnHandleAlarmEvent is
 * raised afterwards. HostingProject must be set before Start, because without it nothing is
 * subscribed, though the state still becomes Started. Network settings, device IDs and language
 * are serializable configuration, while the state and the project exist only at run time.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Alarm
{
	/// <summary>
	/// Hands the new alarms of its project to its devices while it runs.
	/// </summary>
	[Serializable()]
	public class AlarmServer : ConfigurationBase, IAlarmServer
	{
		/// <summary>
		/// These IDs are looked up in the hosting project's AlarmDevices each time an alarm
		/// arrives, so a device added or removed later is found or skipped at that point.
		/// </summary>
		private string[] _Devices = new string[0];
		private string _WANLocation = string.Empty;
		private int _WANPort = 80;
		private string _LANLocation = string.Empty;
		private int _LANPort = 80;
		private string _VirtualPath = "/";
		private int _MaximumClientCount;
		private ServerStateType _ServerState = ServerStateType.sstHalted;
		private string _DefaultLanguage = "de";
		[NonSerialized]
		private IBCONProject _HostingProject;

		public AlarmServer()
		{
		}

		/// <summary>
		/// The state is not read here, so a loaded server is sstHalted and has no hosting project.
		/// A missing key is logged, and later fields keep their defaults, for example port 80, path
		/// "/" and language "de".
		/// </summary>
		protected AlarmServer(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_Devices = (string[])FieldData.GetValue("_Devices", typeof(string[]));
				_WANLocation = FieldData.GetString("_WANLocation");
				_WANPort = FieldData.GetInt32("_WANPort");
				_LANLocation = FieldData.GetString("_LANLocation");
				_LANPort = FieldData.GetInt32("_LANPort");
				_VirtualPath = FieldData.GetString("_VirtualPath");
				_MaximumClientCount = FieldData.GetInt32("_MaximumClientCount");
				_DefaultLanguage = FieldData.GetString("_DefaultLanguage");
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// The state and the project belong to the running program and are not written.
		/// </summary>
		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Devices", _Devices);
			FieldData.AddValue("_WANLocation", _WANLocation);
			FieldData.AddValue("_WANPort", _WANPort);
			FieldData.AddValue("_LANLocation", _LANLocation);
			FieldData.AddValue("_LANPort", _LANPort);
			FieldData.AddValue("_VirtualPath", _VirtualPath);
			FieldData.AddValue("_MaximumClientCount", _MaximumClientCount);
			FieldData.AddValue("_DefaultLanguage", _DefaultLanguage);
		}

		public event AlarmServerEvent OnHandleAlarmEvent;

		public IBCONProject HostingProject
		{
			get { return _HostingProject; }
			set { _HostingProject = value; }
		}

		public string[] Devices { get { return _Devices; } set { _Devices = value; _RecordItemChange(); } }
		public string WANLocation { get { return _WANLocation; } set { _WANLocation = value; _RecordItemChange(); } }
		public int WANPort { get { return _WANPort; } set { _WANPort = value; _RecordItemChange(); } }
		public string LANLocation { get { return _LANLocation; } set { _LANLocation = value; _RecordItemChange(); } }
		public int LANPort { get { return _LANPort; } set { _LANPort = value; _RecordItemChange(); } }
		public string VirtualPath { get { return _VirtualPath; } set { _VirtualPath = value; _RecordItemChange(); } }
		public int MaximumClientCount { get { return _MaximumClientCount; } set { _MaximumClientCount = value; _RecordItemChange(); } }
		public ServerStateType ServerState { get { return _ServerState; } set { _ServerState = value; } }
		public string DefaultLanguage { get { return _DefaultLanguage; } set { _DefaultLanguage = value; _RecordItemChange(); } }

		/// <summary>
		/// From now on, new alarms of the hosting project go to the server's devices.
		/// </summary>
		public void Start(string Context)
		{
			// Each call adds one more subscription and Stop removes one, so two Starts without a
			// Stop hand every alarm to the devices twice.
			if (_HostingProject != null && _HostingProject.Events.DataAlarms != null)
				_HostingProject.Events.DataAlarms.OnAddAlarm += handleNewAlarm;
			_ServerState = ServerStateType.Started;
			DebugEngine.CreateLogEntry("Alarm server " + _Name + " started: " + Context, System.Diagnostics.EventLogEntryType.Information);
		}

		public void Stop()
		{
			// Uses the current HostingProject, so it must still be the project set at Start for
			// the handler to be removed from it.
			if (_HostingProject != null && _HostingProject.Events.DataAlarms != null)
				_HostingProject.Events.DataAlarms.OnAddAlarm -= handleNewAlarm;
			_ServerState = ServerStateType.Stopped;
		}

		private void handleNewAlarm(object sender, DataAlarmsEventArgs e)
		{
			// An event without an alarm is ignored and raises nothing.
			if (e.DataAlarm == null) return;
			foreach (string DeviceID in _Devices)
			{
				// Unknown IDs and inactive devices are skipped. The server passes itself, so the
				// device reaches the project through HostingProject; the device's return value is
				// not used here.
				IAlarmDevice Device = _HostingProject.Configuration.AlarmDevices.GetDevice(DeviceID);
				if (Device != null && Device.Active) Device.HandleAlarmEvent(e.DataAlarm, this);
			}
			// Copying the handler to a local keeps a handler removed between the check and the
			// call from leaving it null. The event is raised once per alarm, even when _Devices is
			// empty or no device acted.
			AlarmServerEvent Handler = OnHandleAlarmEvent;
			if (Handler != null) Handler(this, new AlarmServerEventArgs(this));
		}
	}
}
