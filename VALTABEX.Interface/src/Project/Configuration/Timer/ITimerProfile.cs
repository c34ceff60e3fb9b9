/*
 * A timer profile: its channels, exception dates named by string, active weekdays, and a DateFrom
 * to DateTo span.
 */
using System;


namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ITimerProfile

	public interface ITimerProfile : IConfigurationBase
	{
		ITimerChannel[] Channels {get; set;}
		string[] ExceptionDates {get; set;}
		TimerWeekDays ActiveDays {get; set;}
		DateTime DateFrom {get; set;}
		DateTime DateTo {get; set;}
	}

	#endregion
}
