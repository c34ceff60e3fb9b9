/*
 * Handler signature: the sender plus ConfigurationDataPointsEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void ConfigurationDataPointsEvent(object sender, ConfigurationDataPointsEventArgs e);
}
