/*
 * Handler signature: the sender plus AlarmServerEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void AlarmServerEvent(object sender, AlarmServerEventArgs e);
}
