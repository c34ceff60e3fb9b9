/*
 * Handler signature: the sender plus ExceptionDateProgramsEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void ExceptionDateProgramsEvent(object sender, ExceptionDateProgramsEventArgs e);
}
