using System;
using VALTABEX.Interface.Project.Configuration.Alarm;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on AlarmPrograms; the other one stays null.
	/// </summary>
	public class AlarmProgramsEventArgs : EventArgs
	{
		public readonly IAlarmProgram AlarmProgram;
		public readonly IAlarmProgram[] AlarmPrograms;

		public AlarmProgramsEventArgs(IAlarmProgram AlarmProgram)
		{
			this.AlarmProgram = AlarmProgram;
		}

		public AlarmProgramsEventArgs(IAlarmProgram[] AlarmPrograms)
		{
			this.AlarmPrograms = AlarmPrograms;
		}
	}
}
