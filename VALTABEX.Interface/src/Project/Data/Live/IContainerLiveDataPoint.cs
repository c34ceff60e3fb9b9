/*
 * A data point that contains live data points, read all at once or one at a time by string ID.
 */
using System.Collections.Generic;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region IContainerLiveDataPoint

	public interface IContainerLiveDataPoint : IDataBase
	{
		IEnumerable<ILiveDataPoint> GetContainedItems();
		ILiveDataPoint GetContainedItem(string ID);
	}

	#endregion
}
