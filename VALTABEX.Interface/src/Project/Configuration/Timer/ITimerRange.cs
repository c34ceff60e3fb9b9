/*
 * A timer range given by its start and length; the length appears both as a TimeSpan and as an int
 * number of seconds.
 */
using System;


namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ITimerRange

	public interface ITimerRange : IConfigurationBase
	{	
		DateTime Start {get; set;}
		TimeSpan Duration {get; set;}
		int DurationSeconds {get; set;}
	}

	#endregion
}
