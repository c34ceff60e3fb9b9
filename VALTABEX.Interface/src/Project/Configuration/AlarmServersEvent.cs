/*
 * Handler signature: the sender plus AlarmServersEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void AlarmServersEvent(object sender, AlarmServersEventArgs e);
}
