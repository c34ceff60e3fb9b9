using System;
using VALTABEX.Interface.Project.Configuration.Alarm;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on AlarmServers; the other one stays null.
	/// </summary>
	public class AlarmServersEventArgs : EventArgs
	{
		public readonly IAlarmServer AlarmServer;
		public readonly IAlarmServer[] AlarmServers;

		public AlarmServersEventArgs(IAlarmServer AlarmServer)
		{
			this.AlarmServer = AlarmServer;
		}

		public AlarmServersEventArgs(IAlarmServer[] AlarmServers)
		{
			this.AlarmServers = AlarmServers;
		}
	}
}
