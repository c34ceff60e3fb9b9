using System;
using VALTABEX.Interface.Project.Configuration.Alarm;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on AlarmDevices; the other one stays null.
	/// </summary>
	public class AlarmDevicesEventArgs : EventArgs
	{
		public readonly IAlarmDevice AlarmDevice;
		public readonly IAlarmDevice[] AlarmDevices;

		public AlarmDevicesEventArgs(IAlarmDevice AlarmDevice)
		{
			this.AlarmDevice = AlarmDevice;
		}

		public AlarmDevicesEventArgs(IAlarmDevice[] AlarmDevices)
		{
			this.AlarmDevices = AlarmDevices;
		}
	}
}
