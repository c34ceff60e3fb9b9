using System;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on TimerProfiles; the other one stays null.
	/// </summary>
	public class TimerProfilesEventArgs : EventArgs
	{
		public readonly ITimerProfile TimerProfile;
		public readonly ITimerProfile[] TimerProfiles;

		public TimerProfilesEventArgs(ITimerProfile TimerProfile)
		{
			this.TimerProfile = TimerProfile;
		}

		public TimerProfilesEventArgs(ITimerProfile[] TimerProfiles)
		{
			this.TimerProfiles = TimerProfiles;
		}
	}
}
