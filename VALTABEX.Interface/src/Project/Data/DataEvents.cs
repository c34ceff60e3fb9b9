/*
 * Event delegate in the standard sender and event-args shape, carrying DataEventArgs.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region DataEvent

	public delegate void DataEvent(object sender, DataEventArgs e);
	
	#endregion
}
