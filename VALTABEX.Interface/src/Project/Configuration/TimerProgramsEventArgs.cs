using System;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on TimerPrograms; the other one stays null.
	/// </summary>
	public class TimerProgramsEventArgs : EventArgs
	{
		public readonly ITimerProgram TimerProgram;
		public readonly ITimerProgram[] TimerPrograms;

		public TimerProgramsEventArgs(ITimerProgram TimerProgram)
		{
			this.TimerProgram = TimerProgram;
		}

		public TimerProgramsEventArgs(ITimerProgram[] TimerPrograms)
		{
			this.TimerPrograms = TimerPrograms;
		}
	}
}
