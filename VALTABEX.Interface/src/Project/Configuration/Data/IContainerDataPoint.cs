/*
 * Declares data points that contain other data points, along with the collection-side lookups:
 * list all containers, find one by ID, or find a contained point directly by its ID.
 */
using System.Collections.Generic;
using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Interface.Project.Configuration.Data
{
    public interface IContainerDataPoint : IConfigurationBase
    {
        IEnumerable<IConfigurationDataPoint> GetContainedItems();
        IConfigurationDataPoint GetContainedItem(string ID);
    }

    public interface IContainerDataPointCollection : IConfigurationCore
    {
        IEnumerable<IContainerDataPoint> GetContainerDataPoints();
        IContainerDataPoint GetContainerDataPoint(string ID);
        IConfigurationDataPoint GetContainedDataPoint(string ID);
    }
}
