/*
 * Event delegate in the standard sender and event-args shape, carrying
 * LiveDataPointsHistoryEventArgs.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region LiveDataPointsHistoryEvent

	public delegate void LiveDataPointsHistoryEvent(object sender, LiveDataPointsHistoryEventArgs e);
	
	#endregion
}
