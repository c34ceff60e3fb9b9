using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using System.Collections.Specialized;

using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;

namespace VALTABEX.Project.Extensions.Portal._00_Core.LiveData
{
    /// <summary>
    /// Container for managing the update of a subscriptions list
    /// and accumulating the changes for an external poll service
    /// </summary>
    public class CovHandler : IDisposable
    {
        private bool disposed;

        /// <summary>
        /// local pool of all CovHandlers
        /// </summary>
        private static Dictionary<string, CovHandler> _HandlerPool = new Dictionary<string, CovHandler>(); 

        /// <summary>
        /// factory to create a COV handler
        /// </summary>
        /// <param name="collection"></param>
        /// <returns></returns>
        public static CovHandler CreateNewHandler(ILiveDataPoints collection)
        {
            var handler = new CovHandler(collection);
            // Each handler stays in the pool, reachable by its GUID id, until DeleteCovHandler is
            // called.
            lock (_HandlerPool)
            {
                _HandlerPool.Add(handler.Id, handler);
            }
            return handler;
        }

        /// <summary>
        /// Stopps the propagation of live data point updates
        /// </summary>
        /// <param name="id"></param>
        public static void DeleteCovHandler(string id)
        {
            lock (_HandlerPool)
            {
                if (_HandlerPool.ContainsKey(id))
                {
                    var handler = _HandlerPool[id];
                    // Removed from the pool before disposing, so GetHandler no longer hands out this
                    // handler; an unknown id does nothing.
                    _HandlerPool.Remove(id);
                    handler.Dispose();
                }
            }
        }

        public static CovHandler GetHandler(string handlerId)
        {
            CovHandler handler = null; 
            lock (_HandlerPool)
            {
                if (_HandlerPool.ContainsKey(handlerId))
                {
                    handler = _HandlerPool[handlerId]; 
                } 
            }
            // Null when no handler with this id is in the pool.
            return handler; 
        }

        #region Fields
        public string Id { get; private set; }

        /// <summary>
        /// access to live data points
        /// </summary>
        public Dictionary<string, ILiveDataPoint> Items { get; private set; }

        /// <summary>
        /// events from the core
        /// </summary>
        public ILiveDataPoints LiveDataPointCollection { get; set; }

        /// <summary>
        /// secure access to  resources
        /// </summary>
        private object _LockObj = new object(); 

        /// <summary>
        /// contains the changes for each device type
        /// </summary>
        private OrderedDictionary _ModifiedLiveDpsList = new OrderedDictionary();

        /// <summary>
        /// live data points that have no changes at a certain point of time
        /// during the covevent
        /// </summary>
        private Dictionary<string, ILiveDataPoint> _TemporarilyIgnoredDataPoints = new Dictionary<string, ILiveDataPoint>();
        #endregion

        #region CovHandler member functions
        /// <summary>
        /// protected cov handler, which exists as long as the client needs it.
        /// Live Data Points are added and deleted as needed
        /// </summary>
        /// <param name="collection">live data points</param>
        protected CovHandler(ILiveDataPoints collection)
        {
            Id = Guid.NewGuid().ToString();
            LiveDataPointCollection = collection;
            // The collection must not be null; the handler receives update events from here on
            // until disposed.
            LiveDataPointCollection.OnUpdateDataPoints += OnUpdateDataPoints;
            Items = new Dictionary<string, ILiveDataPoint>();
        }

        /// <summary>
        /// Create new live data points object from list of ids
        /// </summary>
        /// <param name="idList"></param>
        /// <returns></returns>
        public IList<ILiveDataPoint> AddDataPointsToList(IEnumerable<string> idList)
        {
            // The query is deferred, so it runs once for the add and again for the returned list;
            // ids unknown to the collection are skipped.
            IEnumerable<ILiveDataPoint> dps = from kvp in LiveDataPointCollection.Items
                                              where  idList.Contains(kvp.Key)
                                              select kvp.Value;
            this.AddDataPointsToList(dps);
            return dps.ToList();
        }

        /// <summary>
        /// Add data point to the intern list of all data points we need
        /// to keep informed about changes.
        /// </summary>
        /// <param name="datapoints">the new data points</param>
        public void AddDataPointsToList(IEnumerable<ILiveDataPoint> datapoints)
        {
            if (datapoints == null)
            {
                return;
            }
            lock (_LockObj)
            {
                foreach (var dp in datapoints)
                {
                    // Adding an id again replaces the stored point instead of failing.
                    Items[dp.ID] = dp;
                    // Newly added points are queued as changed so the next poll delivers their
                    // current value even before any update event.
                    _ModifiedLiveDpsList[dp.ID] = dp;
                }
            }
        }

        /// <summary>
        /// Removes those data point from the internal list
        /// </summary>
        /// <param name="idList">list with the ids</param>
        /// <returns></returns>
        public List<string> RemoveDataPointsFromList(IEnumerable<string> idList)
        {
            // idList is enumerated twice, once for the count and once in the loop.
            List<string> removedIds = new List<string>(idList.Count());
            lock (_LockObj)
            {
                foreach (string id in idList)
                {
                    if (Items.Remove(id))
                    {
                        removedIds.Add(id);
                    }
                    // Also drops a pending change, so a later poll never reports an unsubscribed
                    // point; unknown ids are ignored.
                    _ModifiedLiveDpsList.Remove(id);
                }
            }
            return removedIds;
        }

        /// <summary>
        /// Create a subscription list change output
        /// usually used when the server request a new subscription list
        /// with includeCurrent flag (web client init call)
        /// </summary>
        /// <returns></returns>
        public IList<ILiveDataPoint> GetChangedValues()
        {
            List<ILiveDataPoint> list = new List<ILiveDataPoint>();

            lock (_LockObj)
            {
                if (_ModifiedLiveDpsList == null)
                {
                    return list;
                }
                foreach (var dp in _ModifiedLiveDpsList.Values)
                {
                    list.Add((ILiveDataPoint)dp);
                }
                // Cleared after copying so each change is handed to the poller only once.
                _ModifiedLiveDpsList.Clear();
            }

            return list;
        }

        /// <summary>
        /// Removes all items from the subscription list and clears the
        /// remaining information
        /// </summary>
        public void ClearAll()
        {
            lock (_LockObj)
            {
                Items.Clear();
                _ModifiedLiveDpsList.Clear();
            }
        }
        #endregion

        #region Live data point update handling
        private void OnUpdateDataPoints(object sender,
            LiveDataPointsEventArgs e)
        {
            IEnumerable<ILiveDataPoint> dps;
            lock (_LockObj)
            {
                if (Items == null || _ModifiedLiveDpsList == null)
                {
                    return;
                }
                if (e.LiveDataPointStrings != null)
                {
                    List<string> dpIds = new List<string>(e.LiveDataPointStrings.Length);
                    foreach (string s in e.LiveDataPointStrings)
                    {
                        // The id is the text before the first tab; a string without a tab is used
                        // whole as the id.
                        string id = s.Split('\t')[0];
                        dpIds.Add(id);
                    }
                    // This query is deferred and only runs in the loop below, still inside the
                    // lock; ids not found in the collection are skipped.
                    dps = from kvp in LiveDataPointCollection.Items
                          where dpIds.Contains(kvp.Key)
                          select kvp.Value;
                }
                else if (e.LiveDataPoints != null)
                {
                    dps = e.LiveDataPoints;
                }
                else
                {
                    throw new Exception("No ILiveDataPoint-Carrier found!!!\nNo updates will be processed");
                }

                foreach (ILiveDataPoint dp in dps)
                {
                    // Updates for points this handler has not subscribed are ignored.
                    if (Items.ContainsKey(dp.ID))
                    {
                        if (!_TemporarilyIgnoredDataPoints.ContainsKey(dp.ID))
                        {
                            // Keyed by id, so a point changing several times between polls is
                            // reported once, with the latest instance, and keeps its first queued
                            // position.
                            _ModifiedLiveDpsList[dp.ID] = dp;
                        }
                    }
                }
            }
        }
        #endregion

        #region dispose
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls return here, so the nulled fields below are never touched again.
            if (disposed)
            {
                return;
            }
            if (disposing)
            {
                // ClearAll uses the lists, so it must run before they are set to null.
                this.ClearAll();

                if (LiveDataPointCollection != null)
                {
                    // Unsubscribing ends update delivery and releases the collection's reference
                    // to this handler.
                    LiveDataPointCollection.OnUpdateDataPoints -= OnUpdateDataPoints;
                }
                lock (_LockObj)
                {
                    _ModifiedLiveDpsList.Clear();
                    _ModifiedLiveDpsList = null;

                    Items.Clear();
                    Items = null;
                }

                LiveDataPointCollection = null; 
            }
            disposed = true;
        }
        #endregion
    }
}
