/*
 * A timer program that names its profiles, exception dates and objects by string, plus its
 * channels, a Tracking switch, active weekdays and a date span.
 */
using System;


namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ITimerProgram

	public interface ITimerProgram : IConfigurationBase
	{
		ITimerChannel[] Channels {get; set;}
		string[] Profiles {get; set;}
		string[] ExceptionDates {get; set;}
		string[] Objects {get; set;}
		bool Tracking {get; set;}
		TimerWeekDays ActiveDays {get; set;}
		DateTime DateFrom {get; set;}
		DateTime DateTo {get; set;}
	}

	#endregion
}
