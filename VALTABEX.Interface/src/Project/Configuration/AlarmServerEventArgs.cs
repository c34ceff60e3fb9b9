using System;
using VALTABEX.Interface.Project.Configuration.Alarm;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on AlarmServer; the other one stays null.
	/// </summary>
	public class AlarmServerEventArgs : EventArgs
	{
		public readonly IAlarmServer AlarmServer;
		public readonly IAlarmServer[] AlarmServers;

		public AlarmServerEventArgs(IAlarmServer AlarmServer)
		{
			this.AlarmServer = AlarmServer;
		}

		public AlarmServerEventArgs(IAlarmServer[] AlarmServers)
		{
			this.AlarmServers = AlarmServers;
		}
	}
}
