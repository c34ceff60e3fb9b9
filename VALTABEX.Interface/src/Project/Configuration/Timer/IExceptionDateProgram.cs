/*
 * One exception-date program: a handling mode plus explicit dates and timer ranges it applies to.
 */
using System;


namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region IExceptionDateProgram

	public interface IExceptionDateProgram : IConfigurationBase
	{
		ExceptionDatesType ExceptionDatesHandling {get; set;}
		DateTime[] Dates {get; set;}
		ITimerRange[] Ranges {get; set;}
	}

	#endregion
}
