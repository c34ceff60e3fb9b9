/*
 * Keeps a collection of alarms keyed by ID in the inherited _Items and offers add, get, edit,
 * update, release, delete and clear operations on it, each with an overload that fills in this
 * instance's own _ID as the client. When _ServiceProxy is set, a call is forwarded by method name
 * and returns null or an empty array. Otherwise it runs locally: EditState.ApplyStateChange gates
 * the change, _Items and History are updated, the matching event is raised, and a _ServiceStub
 * broadcast follows when one is attached. The Raise methods also refresh _Items when
 * _MaintainClientCache is set, and with the cache on, Get calls read _Items even with a proxy.
 * Most failures are caught into _LastException rather than thrown.
 */
namespace VALTABEX.Project.Events.Alarm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    using VALTABEX.Interface;
    using VALTABEX.Interface.Project;
    using VALTABEX.Interface.Project.Events.Alarm;
    using VALTABEX.Interface.Static;
    using VALTABEX.Interface.Internal.Communication;
    using VALTABEX.Interface.Project.Events;

    /// <summary>
    /// Serialized as the base collection plus the _History field. The four TimedQueues are not
    /// written; the deserializing constructor builds them again.
    /// </summary>
    [Serializable]
    public class DataAlarms : EventCollection<IDataAlarm>, IDataAlarms
    {
        #region Constructors

        #region Default
        /// <summary>
        /// Each TimedQueue is built with the Raise method it drives. For the update queue, the
        /// string[] overload of RaiseOnUpdateAlarms is the one that fits a string queue.
        /// </summary>
        public DataAlarms() // Default
        {
            // Only this constructor assigns _MulticastAddress; the deserializing constructor does
            // not set it here.
            _MulticastAddress = "225.5.5.19:80";
            _UpdateEventQueue = new TimedQueue<string>(RaiseOnUpdateAlarms);
            _AddAlarmsRequestQueue = new TimedQueue<string>(RaiseOnAddAlarmsRequest);
            _UpdateAlarmsRequestQueue = new TimedQueue<string>(RaiseOnUpdateAlarmsRequest);
            _DeleteAlarmsRequestQueue = new TimedQueue<string>(RaiseOnDeleteAlarmsRequest);
        }
        #endregion

        #region Deserializing
        /// <summary>
        /// The queues are built before _History is read, so a failed read still leaves working
        /// queues. The failure is logged as a warning and _History stays null, which the History
        /// getter then fills on first use.
        /// </summary>
        internal DataAlarms(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                _UpdateEventQueue = new TimedQueue<string>(RaiseOnUpdateAlarms);
                _AddAlarmsRequestQueue = new TimedQueue<string>(RaiseOnAddAlarmsRequest);
                _UpdateAlarmsRequestQueue = new TimedQueue<string>(RaiseOnUpdateAlarmsRequest);
                _DeleteAlarmsRequestQueue = new TimedQueue<string>(RaiseOnDeleteAlarmsRequest);

                // The key "_History" must match the one GetObjectData writes.
                _History = (IDataAlarmsHistory)FieldData.GetValue("_History", typeof(IDataAlarmsHistory));
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type "
                    + GetType().FullName + ", .NET exception raised: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }
        #endregion

        #endregion

        #region Serialization

        #region ISerializable implementation
        /// <summary>
        /// Hides the base GetObjectData with new, writes the base data first, then adds _History.
        /// The field is written rather than the lazy property, so a history that was never created
        /// is stored as null.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_History", _History);
        }
        #endregion

        #endregion

        /// <summary>
        /// Holds add-request string arrays when no proxy is set. The queue's callback,
        /// RaiseOnAddAlarmsRequest, is what raises OnAddAlarmsRequest for them.
        /// </summary>
        private readonly TimedQueue<string> _AddAlarmsRequestQueue;
        public event DataAlarmsEvent OnAddAlarmsRequest;
        /// <summary>
        /// The handler is copied to a local before the null check, so an unsubscribe between the
        /// check and the call cannot leave a null delegate to invoke. The other Raise methods
        /// follow the same pattern.
        /// </summary>
        public void RaiseOnAddAlarmsRequest(string[] Data) { DataAlarmsEvent del = OnAddAlarmsRequest; if (del != null) del(this, new DataAlarmsEventArgs(Data)); }

        private readonly TimedQueue<string> _UpdateAlarmsRequestQueue;
        public event DataAlarmsEvent OnUpdateAlarmsRequest;
        public void RaiseOnUpdateAlarmsRequest(string[] Data) { DataAlarmsEvent del = OnUpdateAlarmsRequest; if (del != null) del(this, new DataAlarmsEventArgs(Data)); }

        private readonly TimedQueue<string> _DeleteAlarmsRequestQueue;
        public event DataAlarmsEvent OnDeleteAlarmsRequest;
        public void RaiseOnDeleteAlarmsRequest(string[] Data) { DataAlarmsEvent del = OnDeleteAlarmsRequest; if (del != null) del(this, new DataAlarmsEventArgs(Data)); }

        /// <summary>
        /// With a proxy, the raw string array is forwarded as "AddAlarmsRequest". Without one, it
        /// goes into the add queue, and nothing here raises the event directly. Any exception is
        /// kept in _LastException rather than thrown.
        /// </summary>
        public void AddAlarmsRequest(string[] Data)
        {
            try
            {
                if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("AddAlarmsRequest", new object[] { Data });
                else _AddAlarmsRequestQueue.EnqueueWithLock(Data); 
            }
            catch (Exception ex) { _LastException = ex; }
        }

        /// <summary>
        /// Same routing as AddAlarmsRequest: forwarded through the proxy, or queued for
        /// RaiseOnUpdateAlarmsRequest.
        /// </summary>
        public void UpdateAlarmsRequest(string[] Data)
        {
            try
            {
                if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("UpdateAlarmsRequest", new object[] { Data });
                else _UpdateAlarmsRequestQueue.EnqueueWithLock(Data);
            }
            catch (Exception ex) { _LastException = ex; }
        }

        /// <summary>
        /// Same routing as AddAlarmsRequest: forwarded through the proxy, or queued for
        /// RaiseOnDeleteAlarmsRequest.
        /// </summary>
        public void DeleteAlarmsRequest(string[] Data)
        {
            try
            {
                if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("DeleteAlarmsRequest", new object[] { Data });
                else _DeleteAlarmsRequestQueue.EnqueueWithLock(Data);
            }
            catch (Exception ex) { _LastException = ex; }
        }

        #region IDataAlarms Members

        /// <summary>
        /// Backing field for History. It can be null after deserialization or before first use.
        /// </summary>
        private IDataAlarmsHistory _History;
        public IDataAlarmsHistory History
        {
            // Created through ObjectFactory on first read. If creation throws, the message goes to
            // debug output, null is returned, and the next read tries again.
            get 
            {
                try
                {
                    if (_History == null) _History = ObjectFactory.CreateInstance<IDataAlarmsHistory>();
                }
                catch (Exception ex) { System.Diagnostics.Debug.WriteLine(ex.Message); }
                return _History; 
            }
        }

        public event DataAlarmsEvent OnAddAlarm;
        /// <summary>
        /// With the client cache on, the alarm is added under its ID. Any failure of that add is
        /// kept in _LastException, and the event is still raised.
        /// </summary>
        public void RaiseOnAddAlarm(IDataAlarm AddedAlarm)
        {
            if (_MaintainClientCache && AddedAlarm != null)
            {
                try
                {
                    _Items.Add(AddedAlarm.ID, AddedAlarm);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnAddAlarm; if (del != null) del(this, new DataAlarmsEventArgs(AddedAlarm));
        }

        public event DataAlarmsEvent OnAddAlarms;
        /// <summary>
        /// IDs already in _Items are skipped. The try wraps the whole loop, so one failing item
        /// stops the remaining ones from being cached; the event is still raised with the full
        /// array.
        /// </summary>
        public void RaiseOnAddAlarms(IDataAlarm[] AddedAlarms)
        {
            if (_MaintainClientCache && AddedAlarms != null && AddedAlarms.Length > 0)
            {
                try
                {
                    foreach (IDataAlarm Alarm in AddedAlarms) if (!_Items.ContainsKey(Alarm.ID)) _Items.Add(Alarm.ID, Alarm);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnAddAlarms; if (del != null) del(this, new DataAlarmsEventArgs(AddedAlarms));
        }

        public event DataAlarmsEvent OnDeleteAlarm;
        /// <summary>
        /// The cache entry is removed only if present. The event is raised even for a null alarm,
        /// which DeleteAlarm passes when nothing was deleted.
        /// </summary>
        public void RaiseOnDeleteAlarm(IDataAlarm DeletedAlarm)
        {
            if (_MaintainClientCache && DeletedAlarm != null)
            {
                try
                {
                    if (_Items.ContainsKey(DeletedAlarm.ID)) _Items.Remove(DeletedAlarm.ID);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnDeleteAlarm; if (del != null) del(this, new DataAlarmsEventArgs(DeletedAlarm));
        }

        public event DataAlarmsEvent OnDeleteAlarms;
        /// <summary>
        /// Same as RaiseOnDeleteAlarm for each alarm. One try covers the whole loop, so a failing
        /// item ends the loop early.
        /// </summary>
        public void RaiseOnDeleteAlarms(IDataAlarm[] DeletedAlarms)
        {
            if (_MaintainClientCache && DeletedAlarms != null && DeletedAlarms.Length > 0)
            {
                try
                {
                    foreach (IDataAlarm Alarm in DeletedAlarms) if (_Items.ContainsKey(Alarm.ID)) _Items.Remove(Alarm.ID);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnDeleteAlarms; if (del != null) del(this, new DataAlarmsEventArgs(DeletedAlarms));
        }

        public event DataAlarmsEvent OnEditAlarm;
        /// <summary>
        /// Only the EditState is copied onto the cached object; the cached object itself is not
        /// replaced. No ContainsKey check is made, so a failed lookup goes to _LastException.
        /// </summary>
        public void RaiseOnEditAlarm(IDataAlarm EditedAlarm)
        {
            if (_MaintainClientCache && EditedAlarm != null)
            {
                try
                {
                    _Items[EditedAlarm.ID].EditState = EditedAlarm.EditState;
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnEditAlarm; if (del != null) del(this, new DataAlarmsEventArgs(EditedAlarm));
        }

        public event DataAlarmsEvent OnGetAlarm;
        /// <summary>
        /// Upsert: an existing ID gets the new object, an unknown one is added. There is no try
        /// here, so exceptions reach the caller; GetAlarm's catch turns them into a null result.
        /// </summary>
        public void RaiseOnGetAlarm(IDataAlarm GotAlarm)
        {
            if (_MaintainClientCache && GotAlarm != null)
            {
                if (_Items.ContainsKey(GotAlarm.ID)) _Items[GotAlarm.ID] = GotAlarm;
                else _Items.Add(GotAlarm.ID, GotAlarm);
            }

            DataAlarmsEvent del = OnGetAlarm; if (del != null) del(this, new DataAlarmsEventArgs(GotAlarm));
        }

        public event DataAlarmsEvent OnGetAlarms;
        /// <summary>
        /// Upserts each alarm like RaiseOnGetAlarm. Here the try is per item, so one bad alarm does
        /// not stop the others, and _LastException keeps the last failure.
        /// </summary>
        public void RaiseOnGetAlarms(IDataAlarm[] GotAlarms)
        {
            if (_MaintainClientCache && GotAlarms != null && GotAlarms.Length > 0)
            {
                foreach (IDataAlarm Alarm in GotAlarms)
                {
                    try
                    {
                        if (_Items.ContainsKey(Alarm.ID)) _Items[Alarm.ID] = Alarm;
                        else _Items.Add(Alarm.ID, Alarm);
                    }
                    catch (Exception ex) { _LastException = ex; }
                }
            }

            DataAlarmsEvent del = OnGetAlarms; if (del != null) del(this, new DataAlarmsEventArgs(GotAlarms));
        }

        public event DataAlarmsEvent OnReleaseAlarm;
        /// <summary>
        /// Like RaiseOnEditAlarm, only the EditState of the cached alarm is refreshed.
        /// </summary>
        public void RaiseOnReleaseAlarm(IDataAlarm ReleasedAlarm)
        {
            if (_MaintainClientCache && ReleasedAlarm != null)
            {
                try
                {
                    _Items[ReleasedAlarm.ID].EditState = ReleasedAlarm.EditState;
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnReleaseAlarm; if (del != null) del(this, new DataAlarmsEventArgs(ReleasedAlarm));
        }

        public event DataAlarmsEvent OnUpdateAlarm;
        /// <summary>
        /// The cached object is updated in place through UpdateFromTemplate rather than replaced.
        /// This needs the cached item to be a DataAlarm; a failed cast lands in _LastException. IDs
        /// not in _Items are ignored.
        /// </summary>
        public void RaiseOnUpdateAlarm(IDataAlarm UpdatedAlarm)
        {
            if (_MaintainClientCache && UpdatedAlarm != null)
            {
                try
                {
                    if (_Items.ContainsKey(UpdatedAlarm.ID)) ((DataAlarm)_Items[UpdatedAlarm.ID]).UpdateFromTemplate(UpdatedAlarm);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnUpdateAlarm; if (del != null) del(this, new DataAlarmsEventArgs(UpdatedAlarm));
        }

        private readonly TimedQueue<string> _UpdateEventQueue;
        public event DataAlarmsEvent OnUpdateAlarms;
        /// <summary>
        /// Object form: each cached alarm with a matching ID is updated in place from its template,
        /// and unknown IDs are skipped.
        /// </summary>
        public void RaiseOnUpdateAlarms(IDataAlarm[] UpdatedAlarms)
        {
            if (_MaintainClientCache && UpdatedAlarms != null && UpdatedAlarms.Length > 0)
            {
                try
                {
                    foreach (IDataAlarm Alarm in UpdatedAlarms) if (_Items.ContainsKey(Alarm.ID)) ((DataAlarm)_Items[Alarm.ID]).UpdateFromTemplate(Alarm);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnUpdateAlarms; if (del != null) del(this, new DataAlarmsEventArgs(UpdatedAlarms));
        }

        /// <summary>
        /// String form: each entry is split on a tab, and its first column is used as the ID key.
        /// For example, "A17\t..." looks up "A17" and passes the whole line back to that alarm's
        /// UpdateItemFromDataString.
        /// </summary>
        public void RaiseOnUpdateAlarms(string[] UpdatedAlarmStrings)
        {
            if (_MaintainClientCache && UpdatedAlarmStrings != null && UpdatedAlarmStrings.Length > 0)
            {
                try
                {
                    foreach (string RawStr in UpdatedAlarmStrings)
                    {
                        // An entry with no tab splits into one element, the whole string, so an
                        // ID-only entry still finds its alarm. The separator here is fixed to a
                        // tab, whatever separator produced the lines.
                        string[] __lineSplit = RawStr.Split(new string[] { "\t" }, StringSplitOptions.None);
                        if (_Items.ContainsKey(__lineSplit[0])) _Items[__lineSplit[0]].UpdateItemFromDataString(RawStr, "\t");
                    }
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnUpdateAlarms; if (del != null) del(this, new DataAlarmsEventArgs(UpdatedAlarmStrings));
        }

        #region IDataAlarms Member

        public event DataAlarmsEvent OnClearAlarms;
        /// <summary>
        /// Removes each cleared alarm's ID from the cache, then raises OnClearAlarms with the array
        /// as given.
        /// </summary>
        public void RaiseOnClearAlarms(IDataAlarm[] ClearedAlarms)
        {
            if (_MaintainClientCache && ClearedAlarms != null && ClearedAlarms.Length > 0)
            {
                try
                {
                    foreach (IDataAlarm Alarm in ClearedAlarms) if (_Items.ContainsKey(Alarm.ID)) _Items.Remove(Alarm.ID);
                }
                catch (Exception ex) { _LastException = ex; }
            }

            DataAlarmsEvent del = OnClearAlarms; if (del != null) del(this, new DataAlarmsEventArgs(ClearedAlarms));

        }

        #endregion

        #region IDataAlarms Member

        /// <summary>
        /// Only an empty ClientID is rejected; a null ClientID does not equal "" and passes.
        /// Rejections set _LastException and return null.
        /// </summary>
        public IDataAlarm AddAlarm(IDataAlarm NewAlarm, string ClientID)
        {
            if (NewAlarm == null)
            {
                _LastException = new Exception("The AddAlarm method call contained invalid parameters: NewAlarm null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The AddAlarm method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    // The proxy path falls through to the return null below, so a forwarded add
                    // never hands back the alarm.
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("AddAlarm", new object[] { NewAlarm, ClientID });
                    else
                    {
                        // If this add throws, History, the event and the broadcast are all
                        // skipped, and the catch returns null.
                        _Items.Add(NewAlarm.ID, NewAlarm);
                        History.AddAlarm(NewAlarm);
                        RaiseOnAddAlarm(NewAlarm);
                        // The result is broadcast only when the caller is this instance's own _ID
                        // and a stub is attached.
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddAlarm", NewAlarm);
                        return NewAlarm;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        /// <summary>
        /// Uses this instance's _ID as the client, which also lets the local path broadcast.
        /// </summary>
        public IDataAlarm AddAlarm(IDataAlarm NewAlarm)
        {
            return AddAlarm(NewAlarm, _ID);
        }

        /// <summary>
        /// Unlike the other operations, invalid input here returns null without setting
        /// _LastException, and the catch also leaves it unset.
        /// </summary>
        public IDataAlarm GetAlarm(string ID, string ClientID)
        {
            if (ID == "")
            {
                return null;
            }
            else if (ClientID == "")
            {
                return null;
            }
            else
            {
                try
                {
                    // A forwarded get, with the extra true argument, returns null at once; its
                    // result is not returned from this call.
                    if (_ServiceProxy != null && !_MaintainClientCache)
                    {
                        _ServiceProxy.ForwardFunctionCall("GetAlarm", new object[] { ID, ClientID }, true);
                        return null;
                    }
                    else
                    {
                        // With the cache on, or with no proxy, the answer comes from _Items. A
                        // missing ID gives null, and that null is also what the event carries.
                        IDataAlarm __Result = _Items.ContainsKey(ID) ? _Items[ID] : null;
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetAlarm(__Result);
                        return __Result;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public IDataAlarm GetAlarm(string ID)
        {
            return GetAlarm(ID, _ID);
        }

        /// <summary>
        /// Same rules as GetAlarm, but for the whole collection.
        /// </summary>
        public IDataAlarm[] GetAlarms(string ClientID)
        {
            if (ClientID == "")
            {
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null && !_MaintainClientCache)
                    {
                        _ServiceProxy.ForwardFunctionCall("GetAlarms", new object[] { ClientID }, true);
                        return null;
                    }
                    else
                    {
                        // ItemArray comes from the base collection. The event is raised only for
                        // this instance's own ClientID or when _RaiseClientInfoEvents is set.
                        IDataAlarm[] __Result = ItemArray;
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetAlarms(__Result);
                        return __Result;
                    }
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public IDataAlarm[] GetAlarms()
        {
            return GetAlarms(_ID);
        }

        /// <summary>
        /// Takes an alarm for editing for ClientID. The grant depends on EditState.ApplyStateChange
        /// accepting Edit_NoChanges for that client, and only then is IntendedOperation recorded.
        /// </summary>
        public IDataAlarm EditAlarm(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The EditAlarm method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The EditAlarm method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    // The forwarded call falls through to the return null after the else.
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("EditAlarm", new object[] { ID, IntendedOperation, ClientID }, true);
                    else
                    {
                        if (_Items.ContainsKey(ID)) 
                        {
                            IDataAlarm Alarm = _Items[ID];

                            // If ApplyStateChange refuses, the alarm is left unchanged and the
                            // code drops to the null result below.
                            if (Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_NoChanges))
                            {
                                Alarm.EditState.IntendedOperation = IntendedOperation;
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditAlarm(Alarm);
                                return Alarm;
                            }
                        }

                        // An unknown ID or a refused state change both raise OnEditAlarm with
                        // null, under the same client condition as a success.
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditAlarm(null);
                        return null;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm EditAlarm(string ID, EditOperationType IntendedOperation)
        {
            return EditAlarm(ID, IntendedOperation, _ID);
        }

        /// <summary>
        /// default(EditOperationType) is the enum's zero value, passed as the intended operation.
        /// </summary>
        public IDataAlarm EditAlarm(string ID, string ClientID)
        {
            return EditAlarm(ID, default(EditOperationType), ClientID);
        }

        public IDataAlarm EditAlarm(string ID)
        {
            return EditAlarm(ID, default(EditOperationType), _ID);
        }

        /// <summary>
        /// Removes one alarm if its edit state allows it for ClientID. Empty arguments set
        /// _LastException and return null.
        /// </summary>
        public IDataAlarm DeleteAlarm(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The DeleteAlarm method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The DeleteAlarm method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("DeleteAlarm", new object[] { ID, ClientID });
                    else
                    {
                        if (_Items.ContainsKey(ID))
                        {
                            IDataAlarm Alarm = _Items[ID];

                            // Edit_Delete is tried first. Only if it is refused is Edit_NoChanges
                            // tried with the extra true argument, because || stops at the first
                            // success.
                            if (Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_Delete)
                                || Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_NoChanges, true))
                            {
                                    _Items.Remove(ID);
                                    RaiseOnDeleteAlarm(Alarm);
                                    if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteAlarm", Alarm);
                                    return Alarm;
                            }   
                        }
                        // Unlike edit and release, this null event is raised whatever the
                        // ClientID.
                        RaiseOnDeleteAlarm(null);
                        return null;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm DeleteAlarm(string ID)
        {
            return DeleteAlarm(ID, _ID);
        }
        /// <summary>
        /// A null or empty IDs array is rejected before any proxy or local work.
        /// </summary>
        public IDataAlarm[] DeleteAlarms(string[] IDs, string ClientID)
        {
            if (IDs == null || IDs.Length == 0)
            {
                _LastException = new Exception("The DeleteAlarms method call contained invalid parameters: IDs array must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The DeleteAlarms method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("DeleteAlarms", new object[] { IDs, ClientID });
                    else
                    {
                        List<IDataAlarm> DeletedAlarms = new List<IDataAlarm>();

                        // Each ID is judged on its own with the same edit-state test as
                        // DeleteAlarm. Unknown or refused IDs are skipped, so the result can be
                        // shorter than IDs, or empty.
                        foreach (string ID in IDs)
                        {
                            if (_Items.ContainsKey(ID))
                            {
                                IDataAlarm Alarm = _Items[ID];

                                if (Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_Delete)
                                    || Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_NoChanges, true))
                                {
                                    _Items.Remove(ID);
                                    DeletedAlarms.Add(Alarm);
                                }
                            }
                        }

                        // The event and the broadcast run even when nothing was deleted, carrying
                        // an empty array.
                        RaiseOnDeleteAlarms(DeletedAlarms.ToArray());
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteAlarms", DeletedAlarms.ToArray());
                        return DeletedAlarms.ToArray();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm[] DeleteAlarms(string[] IDs)
        {
            return DeleteAlarms(IDs, _ID);
        }

        /// <summary>
        /// Replaces the stored alarm object with ModifiedAlarm when its edit state allows
        /// Edit_Update, or else Edit_NoChanges with the extra true argument.
        /// </summary>
        public IDataAlarm UpdateAlarm(IDataAlarm ModifiedAlarm, string ClientID)
        {
            if (ModifiedAlarm == null)
            {
                _LastException = new Exception("The UpdateAlarm method call contained invalid parameters: ModifiedAlarm null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The UpdateAlarm method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("UpdateAlarm", new object[] { ModifiedAlarm, ClientID });
                    else
                    {
                        if (_Items.ContainsKey(ModifiedAlarm.ID))
                        {
                            IDataAlarm OldAlarm = _Items[ModifiedAlarm.ID];

                            if (OldAlarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_Update)
                                || OldAlarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_NoChanges, true))
                            {
                                ModifiedAlarm.EditState = OldAlarm.EditState; // Note that other kind of propagation of edit state not allowed
                                // The old object is dropped from the collection. The new one,
                                // already carrying the old EditState, is what History and the
                                // event receive.
                                _Items[OldAlarm.ID] = ModifiedAlarm;
                                History.AddAlarm(ModifiedAlarm);
                                RaiseOnUpdateAlarm(ModifiedAlarm);
                                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateAlarm", ModifiedAlarm);
                                return ModifiedAlarm;
                            }
                        }

                        RaiseOnUpdateAlarm(null);
                        return null;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm UpdateAlarm(IDataAlarm ModifiedAlarm)
        {
            return UpdateAlarm(ModifiedAlarm, _ID);
        }

        /// <summary>
        /// Unlike UpdateAlarm, no edit-state test is made and nothing is added to History. Each
        /// known ID is replaced outright, and unknown IDs are dropped.
        /// </summary>
        public IDataAlarm[] UpdateAlarms(IDataAlarm[] ModifiedAlarms, string ClientID)
        {
            if (ModifiedAlarms == null || ModifiedAlarms.Length == 0)
            {
                _LastException = new Exception("The UpdateAlarms method call contained invalid parameters: ModifiedAlarms array must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The UpdateAlarms method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("UpdateAlarms", new object[] { ModifiedAlarms, ClientID });
                    else
                    {
                        List<IDataAlarm> Alarms = new List<IDataAlarm>();

                        foreach (IDataAlarm Alarm in ModifiedAlarms)
                        {
                            if (_Items.ContainsKey(Alarm.ID))
                            {
                                IDataAlarm OldAlarm = _Items[Alarm.ID];
                                _Items[OldAlarm.ID] = Alarm;
                                Alarms.Add(Alarm);
                            }
                        }

                        RaiseOnUpdateAlarms(Alarms.ToArray());
                        // This path broadcasts through BroadcastFunctionResultQueued rather than
                        // the direct BroadcastFunctionResult used by the single-alarm operations.
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResultQueued("UpdateAlarms", Alarms.ToArray());
                        return Alarms.ToArray();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm[] UpdateAlarms(IDataAlarm[] ModifiedAlarms)
        {
            return UpdateAlarms(ModifiedAlarms, _ID);
        }

        /// <summary>
        /// Gives up a client's hold on an alarm. Success requires EditState.ApplyStateChange to
        /// accept Edit_Release for ClientID.
        /// </summary>
        public IDataAlarm ReleaseAlarm(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The ReleaseAlarm method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The ReleaseAlarm method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("ReleaseAlarm", new object[] { ID, ClientID }, true);
                    else
                    {
                        if (_Items.ContainsKey(ID))
                        {
                            IDataAlarm Alarm = _Items[ID];
                            // A refused release, like an unknown ID, ends in the null event and
                            // the null result below.
                            if (Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_Release))
                            {
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseAlarm(Alarm);
                                return Alarm;
                            }
                        }
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseAlarm(null);
                        return null;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm ReleaseAlarm(string ID)
        {
            return ReleaseAlarm(ID, _ID);
        }

        /// <summary>
        /// Removes every alarm whose edit state accepts Edit_NoChanges for ClientID.
        /// GetFiltered_EnforceFromAllClients makes this all or nothing. For example, with A, B and
        /// C where B refuses: under that behaviour, A is released and nothing is removed; under
        /// another behaviour, A and C are removed.
        /// </summary>
        public IDataAlarm[] ClearAlarms(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The ClearAlarms method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }
            else
            {
                try
                {
                    if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("ClearAlarms", new object[] { ClearanceBehaviour, ClientID });
                    else
                    {
                        List<IDataAlarm> Alarms = new List<IDataAlarm>();

                        // Alarms are visited in the order of _Items.Values, so which alarms were
                        // taken before a refusal depends on that order.
                        foreach (IDataAlarm Alarm in _Items.Values)
                        {
                            if (Alarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_NoChanges))
                            {
                                Alarms.Add(Alarm);
                            }
                            else
                            {
                                // On the first refusal, the alarms taken so far are released, the
                                // list is emptied and the walk stops. The later alarms are not
                                // visited.
                                if (ClearanceBehaviour == ClearanceBehaviourType.GetFiltered_EnforceFromAllClients)
                                {
                                    foreach (IDataAlarm IterAlarm in Alarms)
                                    {
                                        IterAlarm.EditState.ApplyStateChange(ClientID, EditOperationType.Edit_Release);
                                    }
                                    Alarms.Clear();

                                    break;
                                }
                            }
                        }

                        // Removal runs in a second loop rather than while enumerating
                        // _Items.Values, since a collection changed during enumeration would break
                        // the walk.
                        foreach (IDataAlarm Alarm in Alarms)
                        {
                            _Items.Remove(Alarm.ID);
                        }

                        RaiseOnClearAlarms(Alarms.ToArray());
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("ClearAlarms", Alarms.ToArray());
                        return Alarms.ToArray();
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    _LastException = ex;
                    return null;
                }
            }
        }

        public IDataAlarm[] ClearAlarms(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearAlarms(ClearanceBehaviour, _ID);
        }

        /// <summary>
        /// Both shorter overloads choose the all-or-nothing GetFiltered_EnforceFromAllClients
        /// behaviour.
        /// </summary>
        public IDataAlarm[] ClearAlarms(string ClientID)
        {
            return ClearAlarms(ClearanceBehaviourType.GetFiltered_EnforceFromAllClients, ClientID);
        }

        public IDataAlarm[] ClearAlarms()
        {
            return ClearAlarms(ClearanceBehaviourType.GetFiltered_EnforceFromAllClients, _ID);
        }

        #endregion

        #region IDataStringHandlerMulti Member


        /// <summary>
        /// Parses each line into an alarm, adds it to _Items and History, and returns the added
        /// alarms formatted with FormatString. An empty separator returns an empty array at once.
        /// </summary>
        public string[] AddItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString)
        {
            if (ColumnSeparator == "") return new string[0];

            List<IDataAlarm> Alarms = new List<IDataAlarm>();

            try
            {
                if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("AddItemsFromDataStrings", new object[] { Data, ColumnSeparator, FormatString });
                else
                {                    
                    // A null Data throws inside the try and ends with an empty result. Lines for
                    // which CreateAlarmEventFromString returns null are skipped.
                    for (int i = 0; i < Data.Length; i++)
                    {
                        IDataAlarm Alarm = ObjectFactory.CreateAlarmEventFromString(Data[i], ColumnSeparator);
                        if (Alarm != null)
                        {
                            _Items.Add(Alarm.ID, Alarm);
                            History.AddAlarm(Alarm);
                            Alarms.Add(Alarm);
                        }
                    }

                    RaiseOnAddAlarms(Alarms.ToArray());
                    // There is no ClientID here, so the broadcast runs whenever a stub is
                    // attached.
                    if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddAlarms", Alarms.ToArray());
                }
            }
            catch (Exception ex)
            {
                _LastException = ex;
            }

            // Built outside the try, so if a later line throws, the alarms added before it are
            // still formatted and returned, even though no event was raised for them.
            string[] __Result = new string[Alarms.Count];
            for (int i = 0; i < __Result.Length; i++) __Result[i] = Alarms[i].ToString(FormatString);
            return __Result;
        }

        /// <summary>
        /// Runs the same work synchronously on the calling thread and discards the result.
        /// </summary>
        public void AddItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString)
        {
            AddItemsFromDataStrings(Data, ColumnSeparator, FormatString);
        }

        /// <summary>
        /// Updates existing alarms from data lines when RealUpdate is set. It returns the handled
        /// alarms formatted with FormatString, and an empty array for the proxy path.
        /// </summary>
        public string[] UpdateItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory)
        {
            if (ColumnSeparator == "") return new string[0];

            List<IDataAlarm> __HandledAlarms = new List<IDataAlarm>(Data.Length);

            try
            {
                if (_ServiceProxy != null) _ServiceProxy.ForwardFunctionCall("UpdateItemsFromDataStrings", new object[] { Data, ColumnSeparator, FormatString, RealUpdate, AddToHistory });
                else
                {
                    List<string> __UpdatedAlarms = new List<string>(Data.Length);
                    List<string> __DeletedAlarms = new List<string>();

                    // With RealUpdate false, no line is parsed. Only the broadcast below runs,
                    // with an empty list, and the result is empty.
                    if (RealUpdate)
                    {
                        foreach (string RawStr in Data)
                        {
                            // The first column is the lookup key. Lines whose ID is not in _Items
                            // are skipped entirely and do not count as handled.
                            string[] __lineSplit = RawStr.Split(new string[] { ColumnSeparator }, StringSplitOptions.None);

                            if (_Items.ContainsKey(__lineSplit[0]))
                            {
                                IDataAlarm Alarm = _Items[__lineSplit[0]];
                                string UpdatedID = Alarm.UpdateItemFromDataString(RawStr, ColumnSeparator);
                                // The state is checked after the update is applied, so an alarm
                                // that the update itself moved to State_Gone is queued for
                                // deletion.
                                if (Alarm.State == AlarmStateType.State_Gone) __DeletedAlarms.Add(Alarm.ID);
                                if (AddToHistory && UpdatedID != __lineSplit[0]) History.AddAlarm(Alarm);
                                // The update returns the alarm's data line when it changed the
                                // alarm, else the ID alone. So the history only gets changed
                                // alarms, and only if AddToHistory is set.
                                __HandledAlarms.Add(_Items[__lineSplit[0]]);
                                __UpdatedAlarms.Add(UpdatedID);
                            }
                        }

                        // The string overload of RaiseOnUpdateAlarms is given these data lines
                        // (the ID alone for an unchanged alarm). When the client cache is kept, it
                        // splits each entry on a tab and refreshes the cached item of its first
                        // column from it.
                        RaiseOnUpdateAlarms(__UpdatedAlarms.ToArray());

                        // Runs the full DeleteAlarms path with this instance's _ID, including its
                        // edit-state test. Gone alarms that the test refuses stay in the
                        // collection.
                        DeleteAlarms(__DeletedAlarms.ToArray());
                    }
                    // Runs whether or not RealUpdate was set, and broadcasts the data lines rather
                    // than alarm objects.
                    if (_ServiceStub != null) _ServiceStub.BroadcastFunctionResultQueued("UpdateAlarms", __UpdatedAlarms.ToArray());
                }
            }
            catch (Exception ex)
            {
                _LastException = ex;
            }

            // The list holds references, so alarms deleted above are still formatted into the
            // result.
            string[] __Result = new string[__HandledAlarms.Count];
            for (int i = 0; i < __Result.Length; i++) __Result[i] = __HandledAlarms[i].ToString(FormatString);
            return __Result;
        }

        public void UpdateItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory)
        {
            UpdateItemsFromDataStrings(Data, ColumnSeparator, FormatString, RealUpdate, AddToHistory);
        }

        /// <summary>
        /// Looks up the requested IDs, or every alarm when IDs is null or empty, and returns them
        /// formatted. The proxy path without a cache returns an empty array.
        /// </summary>
        public string[] GetItemsAsDataStrings(string[] IDs, string FormatString) // empty array gets all data
        {
            List<IDataAlarm> __Alarms = new List<IDataAlarm>();

            try
            {
                if (_ServiceProxy != null && !_MaintainClientCache) _ServiceProxy.ForwardFunctionCall("GetItemsAsDataStrings", new object[] { IDs, FormatString }, true);
                else
                {
                    // Unknown IDs are skipped silently, so the result may be shorter than IDs.
                    if (IDs != null && IDs.Length > 0)
                    {
                        for (int i = 0; i < IDs.Length; i++)
                        {
                            if (_Items.ContainsKey(IDs[i])) __Alarms.Add(Items[IDs[i]]);
                        }
                    }
                    else
                    {
                        foreach (IDataAlarm Alarm in ItemArray) __Alarms.Add(Alarm);
                    }

                    // Raised for every local request; there is no ClientID filter here.
                    RaiseOnGetAlarms(__Alarms.ToArray());
                }
            }
            catch (Exception ex)
            {
                _LastException = ex;
            }

            // Formatting happens after the try, so alarms gathered before any failure are still
            // returned.
            string[] __Result = new string[__Alarms.Count];
            for (int i = 0; i < __Result.Length; i++) __Result[i] = __Alarms[i].ToString(FormatString);

            return __Result;
        }

        public void GetItemsAsDataStringsAsync(string[] IDs, string FormatString)
        {
            GetItemsAsDataStrings(IDs, FormatString);
        }

        #endregion

        #region IDataStringHandlerMulti Member

        /// <summary>
        /// Joins the formatted lines of all alarms. For example, alarms "a" and "b" with "\r\n"
        /// give "a\r\nb", and an empty collection gives "".
        /// </summary>
        public string GetItemsAsDataString(string FormatString, string LineSeparator)
        {
            string[] data = GetItemsAsDataStrings(new string[]{}, FormatString);
            return string.Join(LineSeparator, data);
        }

        #endregion

        #region IDataStringHandlerMulti Member


        public string[] GetItemsAsDataStrings(string FormatString)
        {
            return GetItemsAsDataStrings(new string[] { }, FormatString);
        }

        #endregion

        #region IDataStringHandlerMulti<IDataAlarm> Member

        /// <summary>
        /// Uses a tab between columns and CRLF between lines.
        /// </summary>
        public IDataAlarm[] AddItemsFromDataString(string Data)
        {
            return AddItemsFromDataString(Data, "\t", "\r\n");
        }

        public IDataAlarm[] AddItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator)
        {
            // The added alarms are looked up by the IDs that the string form returns.
            string[] data = Data.Split(new string[]{LineSeparator}, StringSplitOptions.RemoveEmptyEntries);
            // The Where step keeps only returned strings that are keys of _Items. On the proxy
            // path, AddItemsFromDataStrings returns nothing, so the result is empty.
            return AddItemsFromDataStrings(data, ColumnSeparator, "{ID}").Where(_Items.ContainsKey).Select(ID => _Items[ID]).ToArray();
        }

        /// <summary>
        /// Uses tab and CRLF separators with this instance's _ID.
        /// </summary>
        public IDataAlarm[] UpdateItemsFromDataString(string Data)
        {
            return UpdateItemsFromDataString(Data, "\t", "\r\n", true, _ID);
        }

        public IDataAlarm[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
        {
            return UpdateItemsFromDataString(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
        }

        public IDataAlarm[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
        {
            // As the Async form below; returns the updated alarms that are still in the collection
            // (alarms gone are removed by the update).
            string[] data = Data.Split(new string[]{LineSeparator}, StringSplitOptions.RemoveEmptyEntries);
            // Both RealUpdate and AddToHistory are set, so changed alarms also go into History.
            return UpdateItemsFromDataStrings(data, ColumnSeparator, "{ID}", true, true).Where(_Items.ContainsKey).Select(ID => _Items[ID]).ToArray();
        }

        /// <summary>
        /// Uses the same defaults as the synchronous UpdateItemsFromDataString.
        /// </summary>
        public void UpdateItemsFromDataStringAsync(string Data)
        {
            UpdateItemsFromDataStringAsync(Data, "\t", "\r\n", true, _ID);
        }

        public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection)
        {
            UpdateItemsFromDataStringAsync(Data, ColumnSeparator, LineSeparator, AdjustCollection, _ID);
        }

        public void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID)
        {
            string[] data = Data.Split(new string[]{LineSeparator}, StringSplitOptions.RemoveEmptyEntries);
            // Runs synchronously with an empty format string and discards the formatted result.
            UpdateItemsFromDataStrings(data, ColumnSeparator, string.Empty, true, true);
        }

        #endregion

        #endregion
    }
}
