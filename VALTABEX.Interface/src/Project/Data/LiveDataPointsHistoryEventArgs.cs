using System;
using VALTABEX.Interface.Project.Data.Live;

namespace VALTABEX.Interface.Project.Data
{
	/// <summary>
	/// Carries the history read per interval, or the state of the history store.
	/// </summary>
	public class LiveDataPointsHistoryEventArgs : EventArgs
	{
		public readonly IHistoryDataPerInterval[] HistoryData;
		public readonly Int32 MSSQLDataStoreState;

		public LiveDataPointsHistoryEventArgs(IHistoryDataPerInterval[] HistoryData)
		{
			this.HistoryData = HistoryData;
		}

		public LiveDataPointsHistoryEventArgs(Int32 MSSQLDataStoreState)
		{
			this.MSSQLDataStoreState = MSSQLDataStoreState;
		}
	}
}
