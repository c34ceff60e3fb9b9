/*
 * Declares history access over live data points. It offers per-interval and per-month queries and
 * selection of an MSSQL data store. It also offers filtered data point reads, each synchronous or
 * asynchronous and optionally with ref metadata.
 */
using System.Windows;

using VALTABEX.Interface.Internal.DataHandling;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region ILiveDataPointsHistory

	public interface ILiveDataPointsHistory : IDataCollection<ILiveDataPoint>
	{
		#region Core
		event LiveDataPointsHistoryEvent OnGetHistoryDataPerInterval;
		event LiveDataPointsHistoryEvent OnGetHistoryDataPerMonth;
		event LiveDataPointsHistoryEvent OnGetMSSQLDataStoreState;

		/// <summary>
		/// Times are passed as strings with a separate int time-zone offset and an int interval;
		/// data points are named by string.
		/// </summary>
		IHistoryDataPerInterval[] GetHistoryDataPerInterval(string timeFrom, string timeTo, int timeZoneOffset, int interval, string[] dataPoints);
		IHistoryDataPerInterval[] GetHistoryDataPerInterval(string timeFrom, string timeTo, int timeZoneOffset, int interval, string[] dataPoints, string ClientID);
		
		IHistoryDataPerInterval[] GetHistoryDataPerMonth(string dateFrom, string dateTo, int timeZoneOffset, string[] dataPoints);
		IHistoryDataPerInterval[] GetHistoryDataPerMonth(string dateFrom, string dateTo, int timeZoneOffset, string[] dataPoints, string ClientID);

		/// <summary>
		/// The store can be chosen from an explicit server instance, database and credentials, or
		/// from a hosting project; both forms return bool.
		/// </summary>
		bool UseMSSQLDataStore(string ServerInstance, string DatabaseName, string UserID, string Password);
		bool UseMSSQLDataStore(Interface.Project.IBCONProject HostingProject);
		int GetMSSQLDataStoreState();
		int GetMSSQLDataStoreState(string ClientID);


		/// <summary>
		/// This event uses LiveDataPointsEvent, unlike the three history events above.
		/// </summary>
		event LiveDataPointsEvent OnGetDataPoints;
		
		ILiveDataPoint[] GetDataPoints();
		ILiveDataPoint[] GetDataPoints(string FilterCriteria);
		ILiveDataPoint[] GetDataPoints(string FilterCriteria, string ClientID);
		void GetDataPointsAsync();
		void GetDataPointsAsync(string FilterCriteria);
		void GetDataPointsAsync(string FilterCriteria, string ClientID);

		/// <summary>
		/// Each ref IMethodMetadata overload mirrors a plain one; through ref, the call can replace
		/// the caller's metadata variable.
		/// </summary>
		ILiveDataPoint[] GetDataPoints(ref IMethodMetadata Metadata);
		ILiveDataPoint[] GetDataPoints(string FilterCriteria, ref IMethodMetadata Metadata);
		ILiveDataPoint[] GetDataPoints(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata);
		void GetDataPointsAsync(ref IMethodMetadata Metadata);
		void GetDataPointsAsync(string FilterCriteria, ref IMethodMetadata Metadata);
		void GetDataPointsAsync(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata);
		#endregion
	}

	#endregion
}
