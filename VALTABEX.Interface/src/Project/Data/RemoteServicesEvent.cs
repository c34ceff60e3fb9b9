/*
 * Event delegate in the standard sender and event-args shape, carrying RemoteServicesEventArgs.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region RemoteServicesEvent

	public delegate void RemoteServicesEvent(object sender, RemoteServicesEventArgs e);
	
	#endregion
}
