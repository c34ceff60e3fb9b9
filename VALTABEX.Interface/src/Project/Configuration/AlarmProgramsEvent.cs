/*
 * Handler signature: the sender plus AlarmProgramsEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void AlarmProgramsEvent(object sender, AlarmProgramsEventArgs e);
}
