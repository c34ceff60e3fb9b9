/*
 * Weekday bit flags from Monday = 1 to Sunday = 64, so Monday|Friday is 17 and all seven days
 * together are 127.
 */
using System;


namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region TimerWeekDays

	[Flags]
	public enum TimerWeekDays
	{
		twdNone = 0,
		None = twdNone,
		twdMonday = 1,
		twdTuesday = 2,
		twdWednesday = 4,
		twdThursday = 8,
		twdFriday = 16,
		twdSaturday = 32,
		twdSunday = 64
	}
	
	#endregion
}
