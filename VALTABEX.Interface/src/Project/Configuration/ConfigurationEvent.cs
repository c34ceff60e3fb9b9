/*
 * Handler signature: the sender plus ConfigurationEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void ConfigurationEvent(object sender, ConfigurationEventArgs e);
}
