/*
 * Event delegate in the standard sender and event-args shape, carrying LiveDataPointsEventArgs.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region LiveDataPointsEvent

	public delegate void LiveDataPointsEvent(object sender, LiveDataPointsEventArgs e);
	
	#endregion
}
