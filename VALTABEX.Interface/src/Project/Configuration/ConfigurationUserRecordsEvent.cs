/*
 * Handler signature: the sender plus ConfigurationUserRecordsEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void ConfigurationUserRecordsEvent(object sender, ConfigurationUserRecordsEventArgs e);
}
