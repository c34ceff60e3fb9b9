using System;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on ExceptionDatePrograms; the other one stays null.
	/// </summary>
	public class ExceptionDateProgramsEventArgs : EventArgs
	{
		public readonly IExceptionDateProgram ExceptionDateProgram;
		public readonly IExceptionDateProgram[] ExceptionDatePrograms;

		public ExceptionDateProgramsEventArgs(IExceptionDateProgram ExceptionDateProgram)
		{
			this.ExceptionDateProgram = ExceptionDateProgram;
		}

		public ExceptionDateProgramsEventArgs(IExceptionDateProgram[] ExceptionDatePrograms)
		{
			this.ExceptionDatePrograms = ExceptionDatePrograms;
		}
	}
}
