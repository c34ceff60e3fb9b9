/*
 * Access to container data points by ID, and to a contained point by its own ID without naming its
 * container.
 */
using System.Collections.Generic;


namespace VALTABEX.Interface.Project.Data.Live
{
	#region IContainerLiveDataPointCollection

	public interface IContainerLiveDataPointCollection : IDataCore
	{
		IEnumerable<IContainerLiveDataPoint> GetContainerDataPoints();
		IContainerLiveDataPoint GetContainerDataPoint(string ID);
		ILiveDataPoint GetContainedDataPoint(string ID);
	}

	#endregion
}
