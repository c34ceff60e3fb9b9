/*
 * Keeps a keyed store of live data points and raises an event for each add, get, update, delete
 * and clear. Most operations run locally against _Items when _ServiceProxy is null. They then
 * raise the matching event and, for most of them, broadcast the result through _ServiceStub when
 * the caller's ClientID is this instance's _ID. When a proxy is set, they instead forward the call
 * by name and return null. The RaiseOn... methods also mirror results into _Items when
 * _MaintainClientCache is set. Points held inside container points are found through
 * GetContainedDataPoint and cached. Text rows, whose first column is the point ID, drive bulk adds
 * and updates either inline or through a queue drained by a single thread-pool worker.
 */
using VALTABEX.Interface;
using VALTABEX.Interface.Internal;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;

namespace VALTABEX.Project.Data.Live
{
    /// <summary>
    /// A DataCollection of ILiveDataPoint that adds a lazily created history, a pager, a
    /// contained-point cache and two queues for row updates. Failures in the public operations are
    /// not thrown: they are stored in _LastException and the method returns null or an empty array.
    /// A caller therefore has to inspect _LastException to tell a failure apart from an empty
    /// result.
    /// </summary>
    [Serializable]
    public class LiveDataPoints : DataCollection<ILiveDataPoint>, ILiveDataPoints
    {
        /// <summary>
        /// Written and read under the key "_History" by GetObjectData and the deserialization
        /// constructor. It is created on first access by the History getter when it is still null.
        /// </summary>
        private ILiveDataPointsHistory _History;
        /// <summary>
        /// Builds the runtime state used by the update paths: the row-batch queue and its lock, the
        /// worker flag at 0 (no worker running), and an empty contained-point cache. It also sets
        /// up the timed event queue, which is handed RaiseOnUpdateDataPoints as its callback.
        /// </summary>
        public LiveDataPoints()
            : base()
        {
            _PagedItems = new DataPager<ILiveDataPoint>();
            _UpdateItemsQueue = new Queue<string[]>();
            _QueueLock = new Object();
            updateWorkerRunning = 0;

            _ContainedDataPointCache = new ConcurrentDictionary<string, ILiveDataPoint>();

            _MulticastAddress = "225.5.5.16:80";

            _UpdateEventQueue = new TimedQueue<string>(RaiseOnUpdateDataPoints, TimedQueue<ILiveDataPoint>.MinimumInterval);

            this.SerializeItems = false;
        }
        /// <summary>
        /// Deserialization constructor. Queues, lock, worker flag and contained-point cache are not
        /// read from FieldData; they are rebuilt here just as in the default constructor. If
        /// creating the event queue or reading "_History" throws, the error is logged as a warning
        /// and _History stays null, so the History getter creates a fresh one later.
        /// </summary>
        internal LiveDataPoints(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context, false)
        {
            _PagedItems = new DataPager<ILiveDataPoint>();
            _UpdateItemsQueue = new Queue<string[]>();
            _QueueLock = new Object();
            updateWorkerRunning = 0;

            _ContainedDataPointCache = new ConcurrentDictionary<string, ILiveDataPoint>();

            try
            {
                _UpdateEventQueue = new TimedQueue<string>(RaiseOnUpdateDataPoints, TimedQueue<ILiveDataPoint>.MinimumInterval);

                _History = (ILiveDataPointsHistory)FieldData.GetValue("_History", typeof(ILiveDataPointsHistory));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Writes the base collection data first and then "_History". This is the same key that the
        /// deserialization constructor reads back, so renaming one side means renaming the other.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);

            FieldData.AddValue("_History", _History);
        }

        /// <summary>
        /// Creates the history through ObjectFactory on the first read and keeps it. If creation
        /// throws, the message only goes to debug output and null is returned; the next read tries
        /// again because _History is still null.
        /// </summary>
        public ILiveDataPointsHistory History
        {
            get
            {
                try
                {
                    if (_History == null)
                    {
                        _History = ObjectFactory.CreateInstance<ILiveDataPointsHistory>();
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e.Message);
                }

                return _History;
            }
        }
        /// <summary>
        /// Created empty by both constructors and exposed as PagedItems; nothing in this class
        /// fills it.
        /// </summary>
        private IDataPager<ILiveDataPoint> _PagedItems;

        public IDataPager<ILiveDataPoint> PagedItems { get { return _PagedItems; } }

        #region Add Events

        public event LiveDataPointsEvent OnAddDataPoint;
        /// <summary>
        /// Mirrors a single added point into _Items when the client cache is kept, then notifies
        /// subscribers. A failure while adding is kept in _LastException and does not stop the
        /// event. The handler list is copied to a local first, so a handler removed on another
        /// thread between the null check and the call cannot cause a null invocation.
        /// </summary>
        public void RaiseOnAddDataPoint(ILiveDataPoint AddedDataPoint)
        {
            if (_MaintainClientCache)
            {
                if (AddedDataPoint != null)
                {
                    try
                    {
                        _Items.Add(AddedDataPoint.ID, AddedDataPoint);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnAddDataPoint;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(AddedDataPoint));
        }
        public event LiveDataPointsEvent OnAddDataPoints;
        /// <summary>
        /// Plural add: IDs already in _Items are skipped rather than overwritten. The loop shares
        /// one try, so an exception (for example a null element) stops it partway and leaves the
        /// earlier points added. The event still receives the whole array as passed in.
        /// </summary>
        public void RaiseOnAddDataPoints(ILiveDataPoint[] AddedDataPoints)
        {
            if (_MaintainClientCache)
            {
                if (AddedDataPoints != null && AddedDataPoints.Length > 0)
                {
                    try
                    {
                        foreach (ILiveDataPoint DataPoint in AddedDataPoints)
                            if (!_Items.ContainsKey(DataPoint.ID))
                                _Items.Add(DataPoint.ID, DataPoint);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnAddDataPoints;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(AddedDataPoints));
        }

        #endregion

        #region Delete Events

        public event LiveDataPointsEvent OnDeleteDataPoint;
        /// <summary>
        /// Removes the point from _Items only if its ID is present, then fires the event. The
        /// argument may be null: DeleteDataPoint passes null for an unknown ID, and in that case
        /// only the event is raised.
        /// </summary>
        public void RaiseOnDeleteDataPoint(ILiveDataPoint DeletedDataPoint)
        {
            if (_MaintainClientCache)
            {
                if (DeletedDataPoint != null)
                {
                    try
                    {
                        if (_Items.ContainsKey(DeletedDataPoint.ID))
                            _Items.Remove(DeletedDataPoint.ID);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnDeleteDataPoint;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(DeletedDataPoint));
        }
        public event LiveDataPointsEvent OnDeleteDataPoints;
        /// <summary>
        /// Removes each listed ID that is present; absent IDs are ignored. An exception part way
        /// leaves earlier removals done, and the event still fires with the full array.
        /// </summary>
        public void RaiseOnDeleteDataPoints(ILiveDataPoint[] DeletedDataPoints)
        {
            if (_MaintainClientCache)
            {
                if (DeletedDataPoints != null && DeletedDataPoints.Length > 0)
                {
                    try
                    {
                        foreach (ILiveDataPoint DataPoint in DeletedDataPoints)
                            if (_Items.ContainsKey(DataPoint.ID))
                                _Items.Remove(DataPoint.ID);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnDeleteDataPoints;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(DeletedDataPoints));
        }

        #endregion

        #region Get Events

        public event LiveDataPointsEvent OnGetDataPoint;
        /// <summary>
        /// Upserts the point into _Items: an existing ID is overwritten and a new one is added.
        /// This method has no try block, so a failure propagates to the caller and the event is not
        /// raised. When GetDataPoint resolved a contained point, that point is stored here in
        /// _Items under its own ID while caching is on.
        /// </summary>
        public void RaiseOnGetDataPoint(ILiveDataPoint GotDataPoint)
        {
            if (_MaintainClientCache)
            {
                if (GotDataPoint != null)
                {
                    if (_Items.ContainsKey(GotDataPoint.ID))
                    {
                        _Items[GotDataPoint.ID] = GotDataPoint;
                    }
                    else
                    {
                        _Items.Add(GotDataPoint.ID, GotDataPoint);
                    }
                }
            }

            LiveDataPointsEvent Event = OnGetDataPoint;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(GotDataPoint));
        }

        public event LiveDataPointsEvent OnGetDataPoints;
        /// <summary>
        /// Same upsert as the singular version, but the try sits inside the loop. A failing element
        /// is recorded in _LastException and the remaining elements are still stored.
        /// </summary>
        public void RaiseOnGetDataPoints(ILiveDataPoint[] GotDataPoints)
        {
            if (_MaintainClientCache)
            {
                if (GotDataPoints != null && GotDataPoints.Length > 0)
                {
                    foreach (ILiveDataPoint DataPoint in GotDataPoints)
                    {
                        try
                        {
                            if (_Items.ContainsKey(DataPoint.ID))
                            {
                                _Items[DataPoint.ID] = DataPoint;
                            }
                            else
                            {
                                _Items.Add(DataPoint.ID, DataPoint);
                            }
                        }
                        catch (Exception e)
                        {
                            _LastException = e;
                        }
                    }
                }
            }

            LiveDataPointsEvent Event = OnGetDataPoints;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(GotDataPoints));
        }

        #endregion

        #region Update Events

        public event LiveDataPointsEvent OnUpdateDataPoint;
        /// <summary>
        /// A point already in _Items is replaced by the new object. A point not in _Items is never
        /// added here; only a contained point, if one resolves, is refreshed in place. The event
        /// always fires with the argument, which is null when UpdateDataPoint did not find the ID.
        /// </summary>
        public void RaiseOnUpdateDataPoint(ILiveDataPoint UpdatedDataPoint)
        {
            if (_MaintainClientCache)
            {
                if (UpdatedDataPoint != null)
                {
                    try
                    {
                        if (_Items.ContainsKey(UpdatedDataPoint.ID))
                        {
                            _Items[UpdatedDataPoint.ID] = UpdatedDataPoint;
                        }
                        else
                        {
                            // The container keeps its contained point, which takes over the
                            // updated point's value, time stamp and state.
                            ILiveDataPoint ContainedDataPoint = GetContainedDataPoint(UpdatedDataPoint.ID);

                            if (ContainedDataPoint != null)
                            {
                                // The update travels as the point's data string, so the contained
                                // point keeps its identity. The "\t" passed here must be the
                                // column separator that LiveDataPoint.DataStringFormat produces,
                                // or the row will not split into its fields.
                                ContainedDataPoint.UpdateItemFromDataString(UpdatedDataPoint.ToString(LiveDataPoint.DataStringFormat), "\t");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnUpdateDataPoint;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(UpdatedDataPoint));
        }

        public event LiveDataPointsEvent OnUpdateDataPoints;
        /// <summary>
        /// Plural form of the object update. A single try wraps the whole loop, so an exception on
        /// one element skips the rest of the array, while the event still fires with all of them.
        /// </summary>
        public void RaiseOnUpdateDataPoints(ILiveDataPoint[] UpdatedDataPoints)
        {
            if (_MaintainClientCache)
            {
                if (UpdatedDataPoints != null && UpdatedDataPoints.Length > 0)
                {
                    try
                    {
                        foreach (ILiveDataPoint DataPoint in UpdatedDataPoints)
                        {
                            if (_Items.ContainsKey(DataPoint.ID))
                            {
                                _Items[DataPoint.ID] = DataPoint;
                            }
                            else
                            {
                                ILiveDataPoint ContainedDataPoint = GetContainedDataPoint(DataPoint.ID);

                                if (ContainedDataPoint != null)
                                {
                                    ContainedDataPoint.UpdateItemFromDataString(DataPoint.ToString(LiveDataPoint.DataStringFormat), "\t");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnUpdateDataPoints;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(UpdatedDataPoints));
        }

        public event LiveDataPointsEvent OnUpdateDataPointRequest;
        /// <summary>
        /// Only notifies subscribers. The store is not touched, so a handler must carry out the
        /// requested change, for example by calling UpdateDataPoint.
        /// </summary>
        public void RaiseOnUpdateDataPointRequest(ILiveDataPoint DataPointCarrier)
        {
            LiveDataPointsEvent Event = OnUpdateDataPointRequest;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(DataPointCarrier));
        }
        /// <summary>
        /// Row-based update: the ID is the first tab-separated field of each row. Unlike the object
        /// overloads, a top-level point is updated in place from the row instead of being replaced.
        /// Rows whose ID resolves to neither a top-level nor a contained point are skipped.
        /// </summary>
        public void RaiseOnUpdateDataPoints(string[] UpdatedDataPointStrings)
        {
            if (_MaintainClientCache)
            {
                if (UpdatedDataPointStrings != null && UpdatedDataPointStrings.Length > 0)
                {
                    try
                    {
                        foreach (string DataPointString in UpdatedDataPointStrings)
                        {
                            // String.Split always returns at least one element, so pieces[0]
                            // exists even for an empty row. An empty row is then looked up under
                            // the empty ID. A null row throws, and the catch ends the loop.
                            var pieces = DataPointString.Split(new[] { "\t" }, StringSplitOptions.None);
                            if (_Items.ContainsKey(pieces[0]))
                            {
                                _Items[pieces[0]].UpdateItemFromDataString(DataPointString, "\t");
                            }
                            else
                            {
                                ILiveDataPoint ContainedDataPoint = GetContainedDataPoint(pieces[0]);

                                if (ContainedDataPoint != null)
                                {
                                    ContainedDataPoint.UpdateItemFromDataString(DataPointString, "\t");
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnUpdateDataPoints;
            if (Event != null)
            {
                Event(this, new LiveDataPointsEventArgs(UpdatedDataPointStrings));
            }
            // This broadcast does not depend on the caller or on _MaintainClientCache. Every call
            // of this overload sends its rows to the service stub when one is set, even if no
            // handler is attached.
            if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateDataPoints", UpdatedDataPointStrings);
        }

        #endregion

        #region Clear Events

        public event LiveDataPointsEvent OnClearDataPoints;
        /// <summary>
        /// Removes the listed IDs that are still present. When called from ClearDataPoints the
        /// store has already been emptied, so in that case only the event has an effect.
        /// </summary>
        public void RaiseOnClearDataPoints(ILiveDataPoint[] ClearedDataPoints)
        {
            if (_MaintainClientCache)
            {
                if (ClearedDataPoints != null && ClearedDataPoints.Length > 0)
                {
                    try
                    {
                        foreach (ILiveDataPoint DataPoint in ClearedDataPoints)
                            if (_Items.ContainsKey(DataPoint.ID))
                                _Items.Remove(DataPoint.ID);
                    }
                    catch (Exception e)
                    {
                        _LastException = e;
                    }
                }
            }

            LiveDataPointsEvent Event = OnClearDataPoints;
            if (Event != null) Event(this, new LiveDataPointsEventArgs(ClearedDataPoints));
        }

        #endregion

        #region Function: AddDataPoint

        /// <summary>
        /// Rejects a null point and an empty ClientID. A null ClientID is not equal to "" and
        /// passes the check. Locally, the point is added, the event fires, and the result is
        /// broadcast only for calls from this instance's own ID. Calls that arrived from another
        /// client are therefore not re-broadcast. With a proxy, the call is forwarded and null is
        /// returned at once.
        /// </summary>
        public ILiveDataPoint AddDataPoint(ILiveDataPoint NewDataPoint, string ClientID)
        {
            if (NewDataPoint == null)
            {
                _LastException = new System.Exception("The AddDataPoint method call contained invalid parameters: NewDataPoint null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The AddDataPoint method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    _Items.Add(NewDataPoint.ID, NewDataPoint);
                    RaiseOnAddDataPoint(NewDataPoint);
                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddDataPoint", NewDataPoint);

                    return NewDataPoint;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("AddDataPoint", new object[] { NewDataPoint, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        /// <summary>
        /// Uses this instance's _ID as ClientID, which marks the call as local and enables the
        /// broadcast in the local path.
        /// </summary>
        public ILiveDataPoint AddDataPoint(ILiveDataPoint NewDataPoint)
        {
            return AddDataPoint(NewDataPoint, _ID);
        }

        #endregion
        #region Function: GetDataPoint

        /// <summary>
        /// Served from local data when there is no proxy or when the client cache is kept. It looks
        /// in _Items first and then among contained points. The get event fires for this instance's
        /// own calls, or for every call when _RaiseClientInfoEvents is set. Otherwise the call is
        /// forwarded with an extra true argument and null is returned.
        /// </summary>
        public ILiveDataPoint GetDataPoint(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new System.Exception("The GetDataPoint method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The GetDataPoint method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    ILiveDataPoint GotDataPoint = _Items.ContainsKey(ID) ? _Items[ID] : null;

                    if (GotDataPoint == null)
                    {
                        GotDataPoint = GetContainedDataPoint(ID);
                    }

                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDataPoint(GotDataPoint);

                    return GotDataPoint;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("GetDataPoint", new object[] { ID, ClientID }, true);
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint GetDataPoint(string ID)
        {
            return GetDataPoint(ID, _ID);
        }

        /// <summary>
        /// Returns the ItemArray snapshot from local data under the same proxy and cache rule as
        /// GetDataPoint. The get event, raised under the same ClientID rule, receives that same
        /// array.
        /// </summary>
        public ILiveDataPoint[] GetDataPoints(string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new System.Exception("The GetDataPoints method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    ILiveDataPoint[] DataPoints = ItemArray;

                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDataPoints(DataPoints);

                    return DataPoints;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("GetDataPoints", new object[] { ClientID }, true);
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint[] GetDataPoints()
        {
            return GetDataPoints(_ID);
        }

        /// <summary>
        /// Delivers pages only through events and broadcasts, and always returns null. With 25
        /// points and PageSize 10, three pages of 10, 10 and 5 points are raised and broadcast in
        /// order. With no points, nothing is raised at all. The broadcast of each page does not
        /// depend on ClientID.
        /// </summary>
        public ILiveDataPoint[] GetDataPoints(int PageSize, string ClientID)
        {
            if (PageSize <= 0)
            {
                _LastException = new System.Exception("The GetDataPoints method call contained invalid parameters: PageSize must be greater than zero.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The GetDataPoints method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)//we don't have to check for MaintainClientCache because by maintaining a page size we are already maintaining a client cache
                {
                    var DataPoints = ItemArray;
                    // The double division keeps the fraction for rounding up: 25/10.0 = 2.5, which
                    // rounds up to 3. Integer division would give 2 and drop the last five points.
                    var GroupCount = (int)Math.Ceiling(((double)DataPoints.Length / (double)PageSize));
                    for (int i = 0; i < GroupCount; i++)
                    {
                        ILiveDataPoint[] PartialItems = DataPoints.Skip(i * PageSize)
                                                                  .Take(PageSize)
                                                                  .ToArray<ILiveDataPoint>();
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDataPoints(PartialItems);

                        if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResult("GetDataPoints", PartialItems);

                    }

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("GetDataPoints", new object[] { PageSize, ClientID }, true);
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint[] GetDataPoints(int PageSize)
        {
            return GetDataPoints(PageSize, _ID);
        }

        #endregion
        #region Function: DeleteDataPoint

        /// <summary>
        /// Removes one point by ID and returns it. The removed point is passed to the event and,
        /// for local calls, to the broadcast.
        /// </summary>
        public ILiveDataPoint DeleteDataPoint(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new System.Exception("The DeleteDataPoint method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The DeleteDataPoint method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    // An unknown ID falls through and raises the event with null. Only a
                    // request from this instance's own ID is broadcast.
                    if (_Items.ContainsKey(ID))
                    {
                        ILiveDataPoint ToReturn = _Items[ID];
                        _Items.Remove(ID);
                        RaiseOnDeleteDataPoint(ToReturn);
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteDataPoint", ToReturn);

                        return ToReturn;
                    }
                    RaiseOnDeleteDataPoint(null);
                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("DeleteDataPoint", new object[] { ID, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint DeleteDataPoint(string ID)
        {
            return DeleteDataPoint(ID, _ID);
        }

        #endregion
        #region Function: DeleteDataPoints

        /// <summary>
        /// Missing IDs are skipped without any error. An ID listed twice is removed once, because
        /// the second lookup no longer finds it. The event, the broadcast and the return value each
        /// get their own array copy of only the points actually removed, which may be an empty
        /// array.
        /// </summary>
        public ILiveDataPoint[] DeleteDataPoints(string[] IDs, string ClientID)
        {
            if (IDs == null || IDs.Length == 0)
            {
                _LastException = new System.Exception("The DeleteDataPoints method call contained invalid parameters: IDs array must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The DeleteDataPoints method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    var DeletedDataPoints = new List<ILiveDataPoint>();

                    foreach (string ID in IDs)
                        if (_Items.ContainsKey(ID))
                        {
                            var ToRemove = _Items[ID];
                            _Items.Remove(ID);
                            DeletedDataPoints.Add(ToRemove);
                        }

                    RaiseOnDeleteDataPoints(DeletedDataPoints.ToArray());
                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteDataPoints", DeletedDataPoints.ToArray());

                    return DeletedDataPoints.ToArray();
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("DeleteDataPoints", new object[] { IDs, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint[] DeleteDataPoints(string[] IDs)
        {
            return DeleteDataPoints(IDs, _ID);
        }

        #endregion
        #region Function: UpdateDataPoint

        /// <summary>
        /// Replaces the whole stored object under the same ID; no fields are merged. An unknown ID
        /// raises the event with null and returns null without setting _LastException. Contained
        /// points cannot be updated through this method.
        /// </summary>
        public ILiveDataPoint UpdateDataPoint(ILiveDataPoint ModifiedDataPoint, string ClientID)
        {
            if (ModifiedDataPoint == null)
            {
                _LastException = new System.Exception("The UpdateDataPoint method call contained invalid parameters: ModifiedDataPoint null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The UpdateDataPoint method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            try
            {
                if (_ServiceProxy == null)
                {
                    if (_Items.ContainsKey(ModifiedDataPoint.ID))
                    {
                        ILiveDataPoint OldDataPoint = _Items[ModifiedDataPoint.ID];
                        // OldDataPoint was found under ModifiedDataPoint.ID, so this writes to the
                        // same key the lookup used.
                        _Items[OldDataPoint.ID] = ModifiedDataPoint;
                        RaiseOnUpdateDataPoint(ModifiedDataPoint);
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateDataPoint", ModifiedDataPoint);

                        return ModifiedDataPoint;
                    }
                    RaiseOnUpdateDataPoint(null);
                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("UpdateDataPoint", new object[] { ModifiedDataPoint, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint UpdateDataPoint(ILiveDataPoint ModifiedDataPoint)
        {
            return UpdateDataPoint(ModifiedDataPoint, _ID);
        }

        #endregion
        #region Function: UpdateDataPointRequest

        /// <summary>
        /// Raises the request event locally or forwards the request. The request itself changes
        /// nothing in the store.
        /// </summary>
        public void UpdateDataPointRequest(ILiveDataPoint DataPointCarrier, string ClientID)
        {
            if (DataPointCarrier == null)
            {
                _LastException = new System.Exception("The UpdateDataPointRequest method call contained invalid parameters: DataPointCarrier null reference.");
                return;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The UpdateDataPointRequest method call contained invalid parameters: ClientID must not be empty.");
                return;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    RaiseOnUpdateDataPointRequest(DataPointCarrier);
                    return;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("UpdateDataPointRequest", new object[] { DataPointCarrier, ClientID });
                    return;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return;
            }
        }
        public void UpdateDataPointRequest(ILiveDataPoint DataPointCarrier)
        {
            UpdateDataPointRequest(DataPointCarrier, _ID);
        }

        #endregion
        #region Function: UpdateDataPoints

        /// <summary>
        /// IDs not in _Items are skipped, and only the replaced points are reported, returned and
        /// broadcast. This broadcast uses the queued variant of the stub call. A null element
        /// throws inside the loop; the catch then returns null, leaving earlier replacements in
        /// place without any event.
        /// </summary>
        public ILiveDataPoint[] UpdateDataPoints(ILiveDataPoint[] ModifiedDataPoints, string ClientID)
        {
            if (ModifiedDataPoints == null || ModifiedDataPoints.Length == 0)
            {
                _LastException = new System.Exception("The UpdateDataPoints method call contained invalid parameters: ModifiedDataPoints array must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new System.Exception("The UpdateDataPoints method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    var UpdatedDataPoints = new List<ILiveDataPoint>();

                    foreach (var ModifiedDataPoint in ModifiedDataPoints)
                        if (_Items.ContainsKey(ModifiedDataPoint.ID))
                        {
                            ILiveDataPoint OldDataPoint = _Items[ModifiedDataPoint.ID];
                            _Items[OldDataPoint.ID] = ModifiedDataPoint;
                            UpdatedDataPoints.Add(ModifiedDataPoint);
                        }

                    RaiseOnUpdateDataPoints(UpdatedDataPoints.ToArray());
                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResultQueued("UpdateDataPoints", UpdatedDataPoints.ToArray());

                    return UpdatedDataPoints.ToArray();
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("UpdateDataPoints", new object[] { ModifiedDataPoints, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }
        public ILiveDataPoint[] UpdateDataPoints(ILiveDataPoint[] ModifiedDataPoints)
        {
            return UpdateDataPoints(ModifiedDataPoints, _ID);
        }

        #endregion
        #region Function: ClearDataPoints

        /// <summary>
        /// Takes a snapshot of all points and then empties both _Items and the contained-point
        /// cache. The snapshot is raised, broadcast for local calls, and returned.
        /// ClearanceBehaviour is passed on when the call is forwarded.
        /// </summary>
        public ILiveDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new System.Exception("The ClearDataPoints method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy == null)
                {
                    ILiveDataPoint[] ToReturn = new ILiveDataPoint[] { };
                    ToReturn = ItemArray;
                    _Items.Clear();
                    // A new dictionary is assigned so that contained points of the removed
                    // containers are no longer returned by GetContainedDataPoint.
                    _ContainedDataPointCache = new ConcurrentDictionary<string, ILiveDataPoint>();
                    RaiseOnClearDataPoints(ToReturn);
                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("ClearDataPoints", ToReturn);

                    return ToReturn;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("ClearDataPoints", new object[] { ClearanceBehaviour, ClientID });
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }

        public ILiveDataPoint[] ClearDataPoints(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearDataPoints(ClearanceBehaviour, _ID);
        }

        /// <summary>
        /// Defaults to a full clearance for the given client.
        /// </summary>
        public ILiveDataPoint[] ClearDataPoints(string ClientID)
        {
            return ClearDataPoints(ClearanceBehaviourType.Full, ClientID);
        }
        /// <summary>
        /// Full clearance on behalf of this instance.
        /// </summary>
        public ILiveDataPoint[] ClearDataPoints()
        {
            return ClearDataPoints(ClearanceBehaviourType.Full, _ID);
        }

        #endregion

        /// <summary>
        /// Linear scan over the top-level points in _Items; contained points are not searched and
        /// the call is never forwarded. It returns the first match in enumeration order. A negative
        /// index returns null straight away.
        /// </summary>
        public ILiveDataPoint FindByLegacyIndex(int LegacyIndex)
        {
            if (LegacyIndex < 0) return null;

            foreach (ILiveDataPoint DataPoint in _Items.Values)
            {
                if (DataPoint.LegacyIndex == LegacyIndex)
                    return DataPoint;
            }

            return null;
        }

        /// <summary>
        /// Linear scan like FindByLegacyIndex; an empty tag returns null at once. A null tag is not
        /// rejected and matches the first point whose OPCTag is null.
        /// </summary>
        public ILiveDataPoint FindByOPCTag(string OPCTag)
        {
            if (OPCTag == "") return null;

            foreach (ILiveDataPoint DataPoint in _Items.Values)
            {
                if (DataPoint.OPCTag == OPCTag)
                    return DataPoint;
            }

            return null;
        }

        #region Data Codec

        /// <summary>
        /// Parses each row into a new point through ObjectFactory and adds every row that parses,
        /// skipping rows that yield null. NextIndex starts at the current count and grows only on
        /// success. With 5 existing points and rows A (parses), B (null) and C (parses), A gets 5
        /// and C gets 6. Added points are returned formatted with FormatString. Event and broadcast
        /// use the name "AddDataPoints" regardless of caller.
        /// </summary>
        public string[] AddItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString)
        {
            // An empty separator returns an empty array before anything is touched. A null
            // separator is not caught by this check.
            if (ColumnSeparator == "") return new string[] { };

            int NextIndex = _Items.Count;

            List<ILiveDataPoint> AddedItems = new List<ILiveDataPoint>();

            try
            {
                if (_ServiceProxy == null)
                {
                    for (int i = 0; i < Data.Length; i++)
                    {
                        ILiveDataPoint DataPoint = ObjectFactory.CreateLiveDataPointFromString(Data[i], ColumnSeparator, NextIndex);

                        if (DataPoint != null)
                        {
                            NextIndex++;
                            _Items.Add(DataPoint.ID, DataPoint);
                            AddedItems.Add(DataPoint);
                        }
                    }

                    RaiseOnAddDataPoints(AddedItems.ToArray());

                    if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddDataPoints", AddedItems.ToArray());
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("AddItemsFromDataStrings", new object[] { Data, ColumnSeparator, FormatString });
                }
            }
            catch (Exception e)
            {
                _LastException = e;
            }

            // Formats whatever reached AddedItems. After an exception this includes the points
            // added before it, which stay in _Items without an event. On the forwarding path the
            // list stays empty, so the result is an empty array.
            string[] Formatted = new string[AddedItems.Count];

            for (int i = 0; i < Formatted.Length; i++)
                Formatted[i] = AddedItems[i].ToString(FormatString);

            return Formatted;
        }
        /// <summary>
        /// Calls the synchronous method on the caller's thread and discards its formatted result.
        /// </summary>
        public void AddItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString)
        {
            AddItemsFromDataStrings(Data, ColumnSeparator, FormatString);
        }

        /// <summary>
        /// Applies rows in place only when RealUpdate is true. Each row updates the point whose ID
        /// is its first column, either a top-level point or a contained point. Each update yields
        /// an event string, which is pushed onto _UpdateEventQueue. The points touched are returned
        /// formatted with FormatString. The broadcast at the end runs even when RealUpdate is
        /// false.
        /// </summary>
        public string[] UpdateItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory)
        {
            if (ColumnSeparator == "") return new string[] { };

            List<ILiveDataPoint> UpdatedItems = new List<ILiveDataPoint>();

            try
            {
                if (_ServiceProxy == null)
                {
                    if (RealUpdate)
                    {
                        foreach (var DataString in Data)
                        {
                            var pieces = DataString.Split(new[] { ColumnSeparator }, StringSplitOptions.None);
                            if (_Items.ContainsKey(pieces[0]))
                            {
                                var dp = _Items[pieces[0]];
                                // UpdateItemFromDataString returns the event string for this
                                // update, which goes into the timed queue rather than being raised
                                // here.
                                string Event = dp.UpdateItemFromDataString(DataString, ColumnSeparator);
                                UpdatedItems.Add(_Items[pieces[0]]);
                                _UpdateEventQueue.EnqueueWithLock(Event);
                            }
                            else
                            {
                                var ContainedDataPoint = GetContainedDataPoint(pieces[0]);

                                if (ContainedDataPoint != null)
                                {
                                    var Event = ContainedDataPoint.UpdateItemFromDataString(DataString, ColumnSeparator);
                                    // This goes through the public GetDataPoint, so each
                                    // contained-row update also raises OnGetDataPoint for the
                                    // parent, or for null when there is no parent. If the
                                    // contained point is the parent's DefaultItem, the parent is
                                    // updated from the same row. The parent's event string then
                                    // replaces the contained one, and the parent is what gets
                                    // reported.
                                    var ParentDataPoint = GetDataPoint(pieces[0].RemoveLastSegment('|'));
                                    if (ParentDataPoint != null && ParentDataPoint.DefaultItem != null && ParentDataPoint.DefaultItem.ID == ContainedDataPoint.ID)
                                    {
                                        Event = ParentDataPoint.UpdateItemFromDataString(DataString, ColumnSeparator);// also raise update event on the parent container/data type
                                        UpdatedItems.Add(ParentDataPoint);
                                    }
                                    else
                                    {
                                        UpdatedItems.Add(ContainedDataPoint);
                                    }
                                    _UpdateEventQueue.EnqueueWithLock(Event);

                                }
                            }
                        }
                        //use enqueuewithlock or dirty event string objects may get created. 
                    }
                    // Sends the event strings that _UpdateEventQueue.ToArray returns at this
                    // moment, not only the ones this call added.
                    if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResultQueued("UpdateDataPoints", _UpdateEventQueue.ToArray());
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("UpdateItemsFromDataStrings", new object[] { Data, ColumnSeparator, FormatString, RealUpdate, AddToHistory });
                }
            }
            catch (Exception e)
            {
                _LastException = e;
            }

            string[] Formatted = new string[UpdatedItems.Count];

            for (int i = 0; i < Formatted.Length; i++)
                Formatted[i] = UpdatedItems[i].ToString(FormatString);

            return Formatted;
        }
        public void UpdateItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory)
        {
            UpdateItemsFromDataStrings(Data, ColumnSeparator, FormatString, RealUpdate, AddToHistory);
        }

        /// <summary>
        /// Served locally when there is no proxy or when the client cache is kept. A null or empty
        /// IDs array selects every point, and unknown IDs are skipped. OnGetDataPoints is raised
        /// for the result regardless of caller. When forwarded, nothing is retrieved here and an
        /// empty array is returned.
        /// </summary>
        public string[] GetItemsAsDataStrings(string[] IDs, string FormatString)
        {
            List<ILiveDataPoint> RetrievedItems = new List<ILiveDataPoint>();

            try
            {
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    if (IDs != null && IDs.Length > 0)
                    {
                        for (int i = 0; i < IDs.Length; i++)
                            if (_Items.ContainsKey(IDs[i])) RetrievedItems.Add(Items[IDs[i]]);
                    }
                    else
                    {
                        foreach (ILiveDataPoint DataPoint in ItemArray)
                            RetrievedItems.Add(DataPoint);
                    }

                    RaiseOnGetDataPoints(RetrievedItems.ToArray());
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall("GetItemsAsDataStrings", new object[] { IDs, FormatString }, true);
                }
            }
            catch (Exception e)
            {
                _LastException = e;
            }

            string[] Formatted = new string[RetrievedItems.Count];

            for (int i = 0; i < Formatted.Length; i++)
                Formatted[i] = RetrievedItems[i].ToString(FormatString);

            return Formatted;
        }
        /// <summary>
        /// Runs the synchronous lookup on the caller's thread and discards the strings; only the
        /// get event carries the result.
        /// </summary>
        public void GetItemsAsDataStringsAsync(string[] IDs, string FormatString)
        {
            GetItemsAsDataStrings(IDs, FormatString);
        }

        #endregion
        #region Data Handling

        #region Add Items From Data String 

        /// <summary>
        /// Defaults to tab-separated columns and CRLF-separated lines.
        /// </summary>
        public ILiveDataPoint[] AddItemsFromDataString(string Data)
        {
            return AddItemsFromDataString(Data, "\t", "\r\n");
        }
        /// <summary>
        /// RemoveEmptyEntries drops blank lines, such as the one after a trailing CRLF, so they
        /// never reach the row parser.
        /// </summary>
        public ILiveDataPoint[] AddItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator)
        {
            var DataStrings = Data.Split(new string[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);

            // The rows are added and come back as their IDs, which give the added points.
            DataStrings = AddItemsFromDataStrings(DataStrings, ColumnSeparator, "{ID}");

            // Each returned ID is looked up in _Items. When the add was forwarded, no IDs come
            // back and the result is an empty array.
            return DataStrings.Select(ID => _Items[ID]).ToArray();
        }

        #endregion
        #region Get Items As Data String

        /// <summary>
        /// The empty ID array selects all points, and their formatted rows are joined with
        /// LineSeparator.
        /// </summary>
        public string GetItemsAsDataString(string FormatString, string LineSeparator)
        {
            var FormattedResult = GetItemsAsDataStrings(new string[] { }, FormatString);

            return string.Join(LineSeparator, FormattedResult);
        }

        public string[] GetItemsAsDataStrings(string FormatString)
        {
            return GetItemsAsDataStrings(new string[] { }, FormatString);
        }

        #endregion
        #region Update Items From Data String

        /// <summary>
        /// Splits the text into rows and applies them as a real update that formats each touched
        /// point as its ID. The IDs are then mapped back to points. An ID can belong to a contained
        /// point, hence the fallback to GetContainedDataPoint. When a parent's DefaultItem was
        /// updated, the parent itself is returned.
        /// </summary>
        public ILiveDataPoint[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
        {
            var UpdateStrings = Data.Split(new string[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);

            return UpdateItemsFromDataStrings(UpdateStrings, ColumnSeparator, "{ID}", true, true).Select(ID => _Items.ContainsKey(ID) ? _Items[ID] : GetContainedDataPoint(ID)).ToArray();
        }
        public ILiveDataPoint[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
        {
            return UpdateItemsFromDataString(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
        }
        public ILiveDataPoint[] UpdateItemsFromDataString(string Data)
        {
            return UpdateItemsFromDataString(Data, "\t", "\r\n", true, _ID);
        }

        #endregion
        #region Update Items From Data String (Asynchronous)

        /// <summary>
        /// Holds one array of rows per asynchronous call, in arrival order, and is read and written
        /// only under _QueueLock.
        /// </summary>
        private readonly Queue<string[]> _UpdateItemsQueue;
        /// <summary>
        /// Collects event strings from the update paths and hands them to the
        /// RaiseOnUpdateDataPoints callback it was built with. EnqueueWithLock is used by every
        /// writer here.
        /// </summary>
        private readonly TimedQueue<string> _UpdateEventQueue;

        private readonly object _QueueLock;

        /// <summary>
        /// 0 means no worker is running and 1 means one is. It is switched only with
        /// Interlocked.Exchange, so at most one worker is started at a time.
        /// </summary>
        private int updateWorkerRunning;
        /// <summary>
        /// Drains _UpdateItemsQueue batch by batch. Each dequeue and each emptiness check happen
        /// under the lock, while the rows themselves are processed outside it. State is the
        /// ColumnSeparator of the call that started this worker, so batches queued while it runs
        /// are split with that same separator. Unlike the synchronous path, there is no proxy
        /// check, no result list and no broadcast.
        /// </summary>
        private void updateItemsQueueWorker(object State)
        {
            var Separator = State as string;
            string[] UpdateStrings;
            try
            {
                bool MoreItemsToProcess;
                do
                {
                    lock (_QueueLock)
                        UpdateStrings = _UpdateItemsQueue.Dequeue();
                    foreach (var DataString in UpdateStrings)
                    {
                        var pieces = DataString.Split(new[] { Separator }, StringSplitOptions.None);

                        if (_Items.ContainsKey(pieces[0]))
                        {
                            var dp = _Items[pieces[0]];
                            var Event = dp.UpdateItemFromDataString(DataString, Separator);
                            _UpdateEventQueue.EnqueueWithLock(Event);
                        }
                        else
                        {
                            var ContainedDataPoint = GetContainedDataPoint(pieces[0]);

                            if (ContainedDataPoint != null)
                            {
                                var Event = ContainedDataPoint.UpdateItemFromDataString(DataString, Separator);
                                // If a proxy is set and no client cache is kept, GetDataPoint
                                // forwards the call and returns null here. In that case only the
                                // contained point's event string is queued.
                                var ParentDataPoint = GetDataPoint(pieces[0].RemoveLastSegment('|'));
                                if (ParentDataPoint != null && ParentDataPoint.DefaultItem != null && ParentDataPoint.DefaultItem.ID == ContainedDataPoint.ID)
                                {
                                    Event = ParentDataPoint.UpdateItemFromDataString(DataString, Separator);// also raise update event on the parent container/data type
                                }
                                _UpdateEventQueue.EnqueueWithLock(Event);
                            }
                        }
                    }
                    lock (_QueueLock)
                        MoreItemsToProcess = _UpdateItemsQueue.Count > 0;//do we have more queued items to process?
                } while (MoreItemsToProcess == true);
            }
            catch (Exception e)
            {
                // An exception abandons the current batch and ends the loop. Batches still in the
                // queue stay there until a later call starts a new worker.
                _LastException = e;
            }
            // The flag is cleared after both normal and failed runs, so the next asynchronous call
            // can start a worker again.
            Interlocked.Exchange(ref updateWorkerRunning, 0);
        }
        /// <summary>
        /// Queues the rows and returns without waiting. Interlocked.Exchange returns the old flag
        /// value. If it was 0, this call set it to 1 and starts the worker. If it was 1, the
        /// running worker picks up the new batch in its next pass. Results reach subscribers only
        /// through _UpdateEventQueue.
        /// </summary>
        public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
        {
            var UpdateStrings = Data.Split(new string[] { LineSeparator }, StringSplitOptions.RemoveEmptyEntries);
            lock (_QueueLock)
                _UpdateItemsQueue.Enqueue(UpdateStrings);

            //only kick off a thread if there's not already one waiting to pick up new items
            if (0 == Interlocked.Exchange(ref updateWorkerRunning, 1))
                ThreadPool.QueueUserWorkItem(updateItemsQueueWorker, ColumnSeparator);

        }
        public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
        {
            UpdateItemsFromDataStringAsync(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
        }
        /// <summary>
        /// Tab-separated columns, CRLF lines, on behalf of this instance.
        /// </summary>
        public void UpdateItemsFromDataStringAsync(string Data)
        {
            UpdateItemsFromDataStringAsync(Data, "\t", "\r\n", true, _ID);
        }



        #endregion

        #endregion


        #region Helpers

        /// <summary>
        /// Lazily filters the top-level points down to containers each time it is enumerated, so
        /// later changes to Items are seen.
        /// </summary>
        public IEnumerable<IContainerLiveDataPoint> GetContainerDataPoints()
        {
            return from dp in Items.Values where dp is IContainerLiveDataPoint select dp as IContainerLiveDataPoint;
        }
        /// <summary>
        /// Linear search through the containers; the first with a matching ID wins, and null is
        /// returned if none matches.
        /// </summary>
        public IContainerLiveDataPoint GetContainerDataPoint(string ID)
        {
            return GetContainerDataPoints().Where(dp => dp.ID == ID).FirstOrDefault();
        }

        /// <summary>
        /// Maps a contained point's full ID to the point that its container returned. It is not
        /// serialized, so the deserialization constructor creates it empty. ClearDataPoints is the
        /// only place in this class that resets it.
        /// </summary>
        [NonSerialized]
        private ConcurrentDictionary<string, ILiveDataPoint> _ContainedDataPointCache;
        /// <summary>
        /// A cache hit is returned directly. Otherwise the container is looked up under
        /// ID.RemoveLastSegment('|') and asked for the item. Only hits are stored, so an ID with no
        /// container or no item is looked up again on every call and returns null.
        /// </summary>
        public ILiveDataPoint GetContainedDataPoint(string ID)
        {
            ILiveDataPoint GotDataPoint = null;

            if (_ContainedDataPointCache.ContainsKey(ID))
            {
                GotDataPoint = _ContainedDataPointCache[ID];
            }
            else
            {
                IContainerLiveDataPoint Container = GetContainerDataPoint(ID.RemoveLastSegment('|'));
                if (Container != null)
                {
                    GotDataPoint = Container.GetContainedItem(ID);

                    if (GotDataPoint != null)
                    {
                        _ContainedDataPointCache[ID] = GotDataPoint;
                    }
                }
            }

            return GotDataPoint;
        }
        #endregion
    }
}
