/*
 * Base class for configured alarm devices. It stores the device type and an alarm filter, and
 * offers three HandleAlarmEvent entry points that all end in the project overload. That overload
 * returns false, so a subclass overrides it, or the server overload, to act on an alarm.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Events.Alarm;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Alarm
{
	/// <summary>
	/// Base of the devices that alarms are handed to. A device handles an alarm either with the
	/// alarm server that forwards it or with the project it comes from; a device overrides the
	/// form it needs.
	/// </summary>
	[Serializable()]
	public abstract class AlarmDevice : ConfigurationBase, IAlarmDevice
	{
		/// <summary>
		/// DeviceType has no setter and this field is protected, so subclasses set it; a device
		/// that does not reports adtUnknown.
		/// </summary>
		protected AlarmDeviceType _DeviceType = AlarmDeviceType.adtUnknown;
		protected IAlarmFilter _Filter = new AlarmFilter();

		protected AlarmDevice()
		{
		}

		protected AlarmDevice(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_DeviceType = (AlarmDeviceType)FieldData.GetValue("_DeviceType", typeof(AlarmDeviceType));
				_Filter = (IAlarmFilter)FieldData.GetValue("_Filter", typeof(IAlarmFilter));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_DeviceType", _DeviceType);
			FieldData.AddValue("_Filter", _Filter);
		}

		public AlarmDeviceType DeviceType
		{
			get { return _DeviceType; }
		}

		public IAlarmFilter Filter
		{
			get { return _Filter; }
			set { _Filter = value; _RecordItemChange(); }
		}

		public virtual bool HandleAlarmEvent(IDataAlarm NewAlarm, IAlarmServer HostingServer)
		{
			// Passes on the server's hosting project, or null when no server is given.
			return HandleAlarmEvent(NewAlarm, HostingServer == null ? null : HostingServer.HostingProject);
		}

		public virtual bool HandleAlarmEvent(IDataAlarm NewAlarm, IBCONProject HostingProject)
		{
			return false;
		}

		public bool HandleAlarmEvent(IDataAlarm NewAlarm)
		{
			// The cast picks the project overload, since a bare null would match both the server
			// and the project parameter.
			return HandleAlarmEvent(NewAlarm, (IBCONProject)null);
		}
	}
}
