namespace VALTABEX.Interface.Project
{
	/// <summary>
	/// Run states of a project; values 5 to 7 request communication actions rather than a lasting
	/// state.
	/// </summary>
	public enum ProjectStateType : int
	{
		pstUnknown					= 0,
		pstHalted					= 1,
		pstRunning					= 2,
		pstClosing					= 3,
		pstFailover					= 4,
        pstStopCommunication        = 5,
        pstRestartCommunication     = 6,
        pstRefreshLiveDataPoints    = 7,
		// A loaded project waits halted until it is set running.
		Suspending					= pstHalted,
		// Its data points changed: the live data points are built again.
		Changed						= pstRefreshLiveDataPoints
	}
}
