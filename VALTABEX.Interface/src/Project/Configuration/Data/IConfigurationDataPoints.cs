/*
 * Declares the collection of configuration data points, with the add, delete, edit, get, release,
 * update and clear operations of the other collections plus bulk variants over arrays of IDs or
 * items. It also offers paging through PagedItems, filtered queries, asynchronous and
 * request-style updates, loading from a configuration file, lookups by legacy index or OPC tag,
 * and members for granted and used license credits. Like the other collections, most operations
 * have an overload with a trailing ClientID string.
 */
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Interface.Project.Configuration.Data
{
    /// <summary>
    /// Defines an interface to handle configuration item array 
    /// </summary>
    public interface IConfigurationDataPoints : IConfigurationCollection<IConfigurationDataPoint>, IDataStringHandlerMulti<IConfigurationDataPoint>, IContainerDataPointCollection
    {
        // Declaration of events
        event ConfigurationDataPointsEvent OnAddDataPoint;
        /// <summary>
        /// Bulk operations have their own events, separate from the single-item events, and there
        /// are further events for update requests and initialization.
        /// </summary>
        event ConfigurationDataPointsEvent OnAddDataPoints;
        event ConfigurationDataPointsEvent OnDeleteDataPoint;
        event ConfigurationDataPointsEvent OnDeleteDataPoints;
        event ConfigurationDataPointsEvent OnEditDataPoint;
        event ConfigurationDataPointsEvent OnEditDataPoints;
        event ConfigurationDataPointsEvent OnGetDataPoint;
        event ConfigurationDataPointsEvent OnGetDataPoints;
        event ConfigurationDataPointsEvent OnReleaseDataPoint;
        event ConfigurationDataPointsEvent OnReleaseDataPoints;
        event ConfigurationDataPointsEvent OnUpdateDataPoint;
        event ConfigurationDataPointsEvent OnUpdateDataPoints;
        event ConfigurationDataPointsEvent OnUpdateDataPointsRequest;
        event ConfigurationDataPointsEvent OnClearDataPoints;
        event ConfigurationDataPointsEvent OnInitializeDataPoints;

        /// <summary>
        /// Exposes an IDataPager over data points for fetching items page by page.
        /// </summary>
        IDataPager<IConfigurationDataPoint> PagedItems { get; }

        /// <summary>
        /// The total number of licenses available
        /// </summary>
        int LicenseCreditsGranted { get; set; }

        /// <summary>
        /// The number of licenses yet used
        /// </summary>
        int LicenseCreditsUsed { get; }

        /// <summary>
        /// Read-only through this interface, unlike each point's settable LegacyIndex.
        /// </summary>
        int MaxLegacyIndex { get; }
        IConfigurationDataPoint AddDataPoint(IConfigurationDataPoint NewDataPoint, string ClientID);
        IConfigurationDataPoint AddDataPoint(IConfigurationDataPoint NewDataPoint);
        /// <summary>
        /// This AddDataPoints takes string entries rather than items and has no ClientID overload.
        /// AddDataPointsAsync takes the same input but returns void, so it hands no points back to
        /// the caller.
        /// </summary>
        IConfigurationDataPoint[] AddDataPoints(string[] NewDataPoints);
        void AddDataPointsAsync(string[] NewDataPoints);
        IConfigurationDataPoint DeleteDataPoint(string ID, string ClientID);
        IConfigurationDataPoint DeleteDataPoint(string ID);
        IConfigurationDataPoint[] DeleteDataPoints(string[] IDs, string ClientID);
        IConfigurationDataPoint[] DeleteDataPoints(string[] IDs);
        IConfigurationDataPoint EditDataPoint(string ID, EditOperationType IntendedOperation, string ClientID);
        IConfigurationDataPoint EditDataPoint(string ID, EditOperationType IntendedOperation);
        IConfigurationDataPoint EditDataPoint(string ID, string ClientID);
        IConfigurationDataPoint EditDataPoint(string ID);
        IConfigurationDataPoint[] EditDataPoints(string[] IDs, EditOperationType IntendedOperation, string ClientID);
        IConfigurationDataPoint[] EditDataPoints(string[] IDs, EditOperationType IntendedOperation);
        IConfigurationDataPoint[] EditDataPoints(string[] IDs, string ClientID);
        IConfigurationDataPoint[] EditDataPoints(string[] IDs);
        IConfigurationDataPoint GetDataPoint(string ID, string ClientID);
        IConfigurationDataPoint GetDataPoint(string ID);
        IConfigurationDataPoint[] GetDataPoints(string ClientID);
        IConfigurationDataPoint[] GetDataPoints();
        /// <summary>
        /// GetDataPoints has several query shapes: all points, all points with a page size, an
        /// AbstractFilter, or an Operators comparison of a named property against a value.
        /// </summary>
        IConfigurationDataPoint[] GetDataPoints(int PageSize, string ClientID);
        IConfigurationDataPoint[] GetDataPoints(int PageSize);
        IConfigurationDataPoint[] GetDataPoints(AbstractFilter Filter, string ClientID);
        IConfigurationDataPoint[] GetDataPoints(AbstractFilter Filter);
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, object PropertyValue, string ClientID);
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, object PropertyValue);
        /// <summary>
        /// The typed overloads for string, int, bool and double have no ClientID variant; only the
        /// object form takes one.
        /// </summary>
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, string PropertyValue);
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, int PropertyValue);
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, bool PropertyValue);
        IConfigurationDataPoint[] GetDataPoints(Operators Op, string PropertyName, double PropertyValue);
        IConfigurationDataPoint ReleaseDataPoint(string ID, string ClientID);
        IConfigurationDataPoint ReleaseDataPoint(string ID);
        IConfigurationDataPoint[] ReleaseDataPoints(string[] IDs, string ClientID);
        IConfigurationDataPoint[] ReleaseDataPoints(string[] IDs);
        IConfigurationDataPoint UpdateDataPoint(IConfigurationDataPoint ModifiedDataPoint, string ClientID);
        IConfigurationDataPoint UpdateDataPoint(IConfigurationDataPoint ModifiedDataPoint);
        IConfigurationDataPoint[] UpdateDataPoints(IConfigurationDataPoint[] ModifiedDataPoints, string ClientID);
        IConfigurationDataPoint[] UpdateDataPoints(IConfigurationDataPoint[] ModifiedDataPoints);
        /// <summary>
        /// The string form of UpdateDataPointsRequest carries page number, page count and page size
        /// alongside the entries, while the item-array form takes no paging arguments.
        /// </summary>
        void UpdateDataPointsRequest(string[] ModifiedDataPoints, int PageNumber, int PageCount, int PageSize, string ClientID);
        void UpdateDataPointsRequest(string[] ModifiedDataPoints, int PageNumber, int PageCount, int PageSize);
        void UpdateDataPointsRequest(IConfigurationDataPoint[] ModifiedDataPoints, string ClientID);
        void UpdateDataPointsRequest(IConfigurationDataPoint[] ModifiedDataPoints);
        IConfigurationDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IConfigurationDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour);
        IConfigurationDataPoint[] ClearDataPoints(string ClientID);
        IConfigurationDataPoint[] ClearDataPoints();
        IConfigurationDataPoint FindByLegacyIndex(int LegacyIndex);
        IConfigurationDataPoint FindByOPCTag(string OPCTag);
        /// <summary>
        /// InitializeDataPoints returns a string array rather than items, and can read from a named
        /// configuration file or take a page size.
        /// </summary>
        string[] InitializeDataPoints(string ConfigurationFile, string ClientID);
        string[] InitializeDataPoints(string ConfigurationFile);
        string[] InitializeDataPoints();
        string[] InitializeDataPoints(int PageSize, string ClientID);
        string[] InitializeDataPoints(int PageSize);
        /// <summary>
        /// Credit counting can cover a given array or the whole collection, with ActiveOnly
        /// narrowing which points are counted.
        /// </summary>
        int CountLicenseCreditsUsed(IConfigurationDataPoint[] DataPoints, bool ActiveOnly);
        int CountLicenseCreditsUsed(bool ActiveOnly);
        void UpdateHistoryDatabaseIDs();
        void MaintainMaxLegacyIndex();
        /// <summary>
        /// Unlike the string form above, the item-array AddDataPoints has a ClientID overload.
        /// </summary>
        IConfigurationDataPoint[] AddDataPoints(IConfigurationDataPoint[] NewDataPoints, string ClientID);
        IConfigurationDataPoint[] AddDataPoints(IConfigurationDataPoint[] NewDataPoints);
    }
}
