/*
 * Handler signature: the sender plus AlarmDevicesEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void AlarmDevicesEvent(object sender, AlarmDevicesEventArgs e);
}
