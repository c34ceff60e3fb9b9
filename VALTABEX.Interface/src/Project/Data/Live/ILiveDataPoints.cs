/*
 * Declares the live data point collection. It covers add, delete, get, update and clear calls,
 * each also in a form taking a ClientID. It adds bulk delete and bulk update, paged reads and
 * lookups by legacy index or OPC tag. It exposes a history view and ten LiveDataPointsEvent
 * events.
 */
using VALTABEX.Interface.Internal.DataHandling;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region ILiveDataPoints

	public interface ILiveDataPoints : IDataCollection<ILiveDataPoint>, IDataStringHandlerMulti<ILiveDataPoint>, IContainerLiveDataPointCollection
	{
		#region Core
		ILiveDataPointsHistory History {get;}

		event LiveDataPointsEvent OnAddDataPoint;
		event LiveDataPointsEvent OnAddDataPoints;
		event LiveDataPointsEvent OnDeleteDataPoint;
		event LiveDataPointsEvent OnDeleteDataPoints;
		event LiveDataPointsEvent OnGetDataPoint;
		event LiveDataPointsEvent OnGetDataPoints;
		event LiveDataPointsEvent OnUpdateDataPoint;
		/// <summary>
		/// UpdateDataPointRequest returns void and has its own event, separate from
		/// UpdateDataPoint, which returns the item.
		/// </summary>
		event LiveDataPointsEvent OnUpdateDataPointRequest;
		event LiveDataPointsEvent OnUpdateDataPoints;
		event LiveDataPointsEvent OnClearDataPoints;

		IDataPager<ILiveDataPoint> PagedItems {get;}


		ILiveDataPoint AddDataPoint(ILiveDataPoint NewDataPoint);

		ILiveDataPoint AddDataPoint(ILiveDataPoint NewDataPoint, string ClientID);


		ILiveDataPoint DeleteDataPoint(string ID);
		
		ILiveDataPoint DeleteDataPoint(string ID, string ClientID);


		ILiveDataPoint[] DeleteDataPoints(string[] IDs);

		ILiveDataPoint[] DeleteDataPoints(string[] IDs, string ClientID);


		ILiveDataPoint GetDataPoint(string ID);

		ILiveDataPoint GetDataPoint(string ID, string ClientID);


		ILiveDataPoint[] GetDataPoints();

		ILiveDataPoint[] GetDataPoints(string ClientID);
		
		/// <summary>
		/// The int overload takes a page size, alongside the PagedItems pager exposed above.
		/// </summary>
		ILiveDataPoint[] GetDataPoints(int PageSize);

		ILiveDataPoint[] GetDataPoints(int PageSize, string ClientID);
		

		ILiveDataPoint UpdateDataPoint(ILiveDataPoint ModifiedDataPoint);

		ILiveDataPoint UpdateDataPoint(ILiveDataPoint ModifiedDataPoint, string ClientID);


		void UpdateDataPointRequest(ILiveDataPoint ModifiedDataPoint);

		void UpdateDataPointRequest(ILiveDataPoint ModifiedDataPoint, string ClientID);

		
		ILiveDataPoint[] UpdateDataPoints(ILiveDataPoint[] ModifiedDataPoints);

		ILiveDataPoint[] UpdateDataPoints(ILiveDataPoint[] ModifiedDataPoints, string ClientID);


		ILiveDataPoint[] ClearDataPoints();

		ILiveDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour);

		ILiveDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		ILiveDataPoint[] ClearDataPoints(string ClientID);


		/// <summary>
		/// Lookups by the same LegacyIndex and OPCTag values that ILiveDataPoint exposes as
		/// properties.
		/// </summary>
		ILiveDataPoint FindByLegacyIndex(int LegacyIndex);

		ILiveDataPoint FindByOPCTag(string OPCTag);

		#endregion
	}

	#endregion
}
