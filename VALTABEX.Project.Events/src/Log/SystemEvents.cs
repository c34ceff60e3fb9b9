using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Project.Events.Log;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Internal.Communication;
using System.Runtime.Serialization;

namespace VALTABEX.Project.Events.Log
{
    [Serializable]
    public class SystemEvents : EventCollection<ISystemEvent>, ISystemEvents
    {

        #region Constructors
        public SystemEvents() : base()
        {
            this._MulticastAddress = "225.5.5.21:80"; // update any other manually set values in subclasses, too
        }

        internal SystemEvents(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                // A missing or unreadable "_History" entry is logged as a warning rather than
                // thrown. _History then stays null until the History getter creates it.
                _History = (ISystemEventsHistory)FieldData.GetValue("_History", typeof(ISystemEventsHistory));
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
            }
        }

        #endregion

        #region Serialization
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Base fields are written first; the "_History" key must match the name read in the
            // deserializing constructor.
            base.GetObjectData(FieldData, Context);

            FieldData.AddValue("_History", _History);
        }
        #endregion

        #region IEventCollection implementation

        /// <summary>
        /// Only events from these sources get a log file entry in AddEvent.
        /// </summary>
        [NonSerialized()]
        private List<string> _LogbookSourceIDs = new List<string>(new string[] { "A667DC31-4BD9-46EE-9EC1-F02969C922E2", "2FC1B792-AD4F-44FE-8340-CEAD5A0F9365" }); // logbooks we write to

        [NonSerialized()]
        private ISystemEventsHistory _History;

        /// <summary>
        /// Gets the collection of historical log entries if keep active allows.
        /// </summary>
        public ISystemEventsHistory History
        {
            // History is created on first use. If creation throws, the message goes to debug
            // output and null is returned.
            get
            {
                try
                {
                    if (_History == null)
                        _History = ObjectFactory.CreateInstance<ISystemEventsHistory>(); // there is NO reason to create our own list here
                }
                catch (Exception Exc)
                {
                    Debug.WriteLine(Exc.Message);
                }

                return _History;
            }
        }

        #region OnAddEvent
        public event SystemEventsEvent OnAddEvent;
        public void RaiseOnAddEvent(ISystemEvent AddedEvent)
        {
            // The cache is changed only when it is kept and the event is not null, but listeners
            // are notified in every case, including with a null event.
            if (_MaintainClientCache && AddedEvent != null)
            {
                try
                {
                    _Items.Add(AddedEvent.ID, AddedEvent);
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnAddEvent != null)
                OnAddEvent(this, new SystemEventsEventArgs(AddedEvent));
        }
        #endregion

        #region OnDeleteEvent
        public event SystemEventsEvent OnDeleteEvent;
        public void RaiseOnDeleteEvent(ISystemEvent DeletedEvent)
        {
            if (_MaintainClientCache && DeletedEvent != null)
            {
                try
                {
                    if (_Items.ContainsKey(DeletedEvent.ID))
                        _Items.Remove(DeletedEvent.ID);
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnDeleteEvent != null)
                OnDeleteEvent(this, new SystemEventsEventArgs(DeletedEvent));
        }
        #endregion

        #region OnEditEvent
        public event SystemEventsEvent OnEditEvent;
        public void RaiseOnEditEvent(ISystemEvent EditedEvent)
        {
            if (_MaintainClientCache && EditedEvent != null)
            {
                try
                {
                    // The indexer throws KeyNotFoundException when the ID is not cached. That
                    // exception is stored in _LastException and listeners are still notified.
                    _Items[EditedEvent.ID].EditState = EditedEvent.EditState;
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnEditEvent != null)
                OnEditEvent(this, new SystemEventsEventArgs(EditedEvent));
        }
        #endregion

        #region OnGetEvent
        public event SystemEventsEvent OnGetEvent;
        public void RaiseOnGetEvent(ISystemEvent GotEvent)
        {
            if (_MaintainClientCache && GotEvent != null)
            {
                // This is an upsert: fetched events replace cached copies or are added. There is
                // no try block here, unlike the other Raise methods.
                if (_Items.ContainsKey(GotEvent.ID))
                { _Items[GotEvent.ID] = GotEvent; }
                else
                { _Items.Add(GotEvent.ID, GotEvent); }
            }

            if (OnGetEvent != null)
                OnGetEvent(this, new SystemEventsEventArgs(GotEvent));
        }
        #endregion

        #region OnGetEvents
        public event SystemEventsEvent OnGetEvents;
        public void RaiseOnGetEvents(ISystemEvent[] GotEvents)
        {
            if (_MaintainClientCache && GotEvents != null && GotEvents.Length > 0)
            {
                foreach (ISystemEvent Ev in GotEvents)
                {
                    try
                    {
                        // Each event is handled in its own try, so one bad entry does not stop the
                        // others from being cached.
                        if (_Items.ContainsKey(Ev.ID))
                        {
                            _Items[Ev.ID] = Ev;
                        }
                        else
                        {
                            _Items.Add(Ev.ID, Ev);
                        }
                    }
                    catch (Exception Exc)
                    {
                        _LastException = Exc;
                    }
                }
            }

            if (OnGetEvents != null)
                OnGetEvents(this, new SystemEventsEventArgs(GotEvents));
        }
        #endregion

        #region OnReleaseEvent
        public event SystemEventsEvent OnReleaseEvent;
        public void RaiseOnReleaseEvent(ISystemEvent ReleasedEvent)
        {
            if (_MaintainClientCache && ReleasedEvent != null)
            {
                try
                {
                    _Items[ReleasedEvent.ID].EditState = ReleasedEvent.EditState;
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnReleaseEvent != null)
                OnReleaseEvent(this, new SystemEventsEventArgs(ReleasedEvent));
        }
        #endregion

        #region OnUpdateEvent
        public event SystemEventsEvent OnUpdateEvent;
        public void RaiseOnUpdateEvent(ISystemEvent UpdatedEvent)
        {
            if (_MaintainClientCache && UpdatedEvent != null)
            {
                try
                {
                    // Update only replaces entries already in the cache; an unknown ID is not
                    // added.
                    if (_Items.ContainsKey(UpdatedEvent.ID))
                        _Items[UpdatedEvent.ID] = UpdatedEvent;
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnUpdateEvent != null)
                OnUpdateEvent(this, new SystemEventsEventArgs(UpdatedEvent));
        }
        #endregion

        #region OnClearEvents
        public event SystemEventsEvent OnClearEvents;
        public void RaiseOnClearEvents(ISystemEvent[] ClearedEvents)
        {
            if (_MaintainClientCache && ClearedEvents != null && ClearedEvents.Length > 0)
            {
                try
                {
                    // One try covers the whole loop, so an exception stops the remaining removals.
                    foreach (ISystemEvent Ev in ClearedEvents)
                        if (_Items.ContainsKey(Ev.ID))
                            _Items.Remove(Ev.ID);
                }
                catch (Exception Exc)
                {
                    _LastException = Exc;
                }
            }

            if (OnClearEvents != null)
                OnClearEvents(this, new SystemEventsEventArgs(ClearedEvents));
        }
        #endregion

        #region Event Handling Methods

        #region AddEvent
        /// <summary>
        /// Adds a info to the collection.
        /// </summary>
        /// <param name="NewEvent">The info to add to the collection.</param>
        /// <remarks>The info will receive a unique ID only if it currently has none.</remarks>
        /// <returns>The info instance that has been added. The unique ID is set.</returns>
        public ISystemEvent AddEvent(ISystemEvent NewEvent, string ClientID)
        {
            if (NewEvent == null)
            {
                _LastException = new Exception("The AddEvent method call contained invalid parameters: NewEvent null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The AddEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // Log file entries are written only for calls made under this instance's own ID,
                // only once _History exists (the field is checked, not the History property), and
                // only for events whose SourceID is in _LogbookSourceIDs.
                if (ClientID == this._ID && _History != null && _LogbookSourceIDs.Contains(NewEvent.SourceID))
                {
                    // The file entry needs the concrete SystemEventsHistory type; any other
                    // ISystemEventsHistory implementation gets no log file entry.
                    SystemEventsHistory HistoricalLog = _History as SystemEventsHistory;
                    if (HistoricalLog != null) // add type/source activity log
                    {
                        HistoricalLog.CreateLogFileEntry(NewEvent);
                    }
                }

                // if there's no WCF link, we need to add the event on this object directly
                if (_ServiceProxy is null)
                {
                    // this gets the database into a position to add automatically UNLESS the event is a noncommit event (log events)
                    if (!NewEvent.NoLogging)
                        History.AddEvent(NewEvent);
                    else // noncommit events are always added to the local cache
                        _Items.Add(NewEvent.ID,NewEvent);

                    // Listeners are notified before the broadcast, so local handlers see the event
                    // before remote clients do.
                    RaiseOnAddEvent(NewEvent);

                    // self-notify
                    if (ClientID == this._ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("AddEvent", NewEvent);

                    return NewEvent;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("AddEvent", new object[] { NewEvent, ClientID }); return null; }

            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // AddEvent

        /// <summary>
        /// Adds a program to the collection.
        /// </summary>
        /// <param name="NewProgram">The program to add to the collection.</param>
        /// <remarks>The program will receive a unique ID only if it currently has none.</remarks>
        /// <returns>The program instance that has been added. The unique ID is set.</returns>
        public ISystemEvent AddEvent(ISystemEvent NewEvent)
        {
            return this.AddEvent(NewEvent, this._ID);
        }
        #endregion

        #region GetEvent
        /// <summary>
        /// Gets the program the ID of which is given on the client cache.
        /// </summary>
        /// <param name="ID">The ID of the program to retrieve from the collection.</param>
        /// <returns>The program instance which has the unique ID given.</returns>
        public ISystemEvent GetEvent(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The GetEvent method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The GetEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // The local cache answers when there is no proxy, and also when the client cache
                // is kept. Only cache misses with no local cache go to the service.
                if (_ServiceProxy is null || _MaintainClientCache)
                {
                    ISystemEvent Result = (_Items.ContainsKey(ID) ? _Items[ID] : null);

                    // else signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnGetEvent(Result);

                    return Result;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("GetEvent", new object[] { ID, ClientID }, true); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // GetEvent

        /// <summary>
        /// Gets the program the ID of which is given on the client cache.
        /// </summary>
        /// <param name="ID">The ID of the program to retrieve from the collection.</param>
        /// <returns>The program instance which has the unique ID given.</returns>
        public ISystemEvent GetEvent(string ID)
        {
            return this.GetEvent(ID, this._ID);
        }
        #endregion

        #region GetEvents
        /// <summary>
        /// Gets all the infos on the user interface client.
        /// </summary>
        /// <returns>A collection of all the infos.</returns>
        public ISystemEvent[] GetEvents(string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The GetEvents method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy is null || _MaintainClientCache)
                {
                    // return all the file infos obtained from online client object
                    ISystemEvent[] Result = this.ItemArray;

                    // else signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnGetEvents(Result);

                    return Result;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("GetEvents", new object[] { ClientID }, true); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // GetEvents

        /// <summary>
        /// Gets all the infos on the user interface client.
        /// </summary>
        /// <returns>A collection of all the infos.</returns>
        public ISystemEvent[] GetEvents()
        {
            return this.GetEvents(this._ID);
        }
        #endregion

        #region EditEvent
        /// <summary>
        /// Locks the program for editing the properties of it.
        /// </summary>
        /// <param name="ID">The ID of the program to edit.</param>
        /// <param name="IntendedOperation">The intended operation for the lock (e.g. Edit, Delete, Release). This allows the system to free up the program later.</param>
        /// <returns>Null - if the program does not exists, program instance in edit mode - if the program was not already locked.</returns>
        public ISystemEvent EditEvent(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The EditEvent method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The EditEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // allowed at UI even if there's no WCF - direct service object
                if (_ServiceProxy is null)
                {
                    if (_Items.ContainsKey(ID))
                    {
                        ISystemEvent StoredEvent = _Items[ID];
                        // The lock is requested as Edit whatever IntendedOperation is. The
                        // intended operation is recorded only after the lock has been granted.
                        if (StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        {
                            // This is set only when the lock was granted; a refused request leaves
                            // the existing intention untouched.
                            StoredEvent.EditState.IntendedOperation = IntendedOperation;
                            // signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                            if (ClientID == _ID || _RaiseClientInfoEvents)
                                RaiseOnEditEvent(StoredEvent);
                            return StoredEvent;
                        }
                    }

                    // signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnEditEvent(null);

                    return null;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("EditEvent", new object[] { ID, IntendedOperation, ClientID }, true); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // EditEvent

        /// <summary>
        /// Locks the program for editing the properties of it.
        /// </summary>
        /// <param name="ID">The ID of the program to edit.</param>
        /// <returns>Null - if the program does not exists, program instance in edit mode - if the program was not already locked.</returns>
        public ISystemEvent EditEvent(string ID, EditOperationType IntendedOperation)
        {
            return this.EditEvent(ID, IntendedOperation, this._ID);
        }

        /// <summary>
        /// Locks the program for editing the properties of it.
        /// </summary>
        /// <param name="ID">The ID of the program to edit.</param>
        /// <returns>Null - if the program does not exists, program instance in edit mode - if the program was not already locked.</returns>
        public ISystemEvent EditEvent(string ID, string ClientID)
        {
            // Overloads without an operation record EditOperationType.None as the intention.
            return this.EditEvent(ID, EditOperationType.None, ClientID);
        }

        /// <summary>
        /// Locks the program for editing the properties of it and assumes Edit operation.
        /// </summary>
        /// <param name="ID">The ID of the program to edit.</param>
        /// <returns>Null - if the program does not exists, program instance in edit mode - if the program was not already locked.</returns>
        public ISystemEvent EditEvent(string ID)
        {
            return this.EditEvent(ID, EditOperationType.None, this._ID);
        }
        #endregion

        #region DeleteEvent
        /// <summary>
        /// Deletes the program pointed to by ID. The program has to be no editable state previously. 
        /// </summary>
        /// <param name="ID">The ID of the program to delete from database and collection.</param>
        public ISystemEvent DeleteEvent(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The DeleteEvent method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The DeleteEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy is null)
                {
                    if (_Items.ContainsKey(ID))
                    {
                        ISystemEvent StoredEvent = _Items[ID];
                        // assume edit state for the program first
                        if (StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Delete) || // start delete op soon
                            StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Edit, true)) // start edit to guarentee the state after this block!
                        {
                            // The item is removed before RaiseOnDeleteEvent, so that method's own
                            // cache removal finds nothing left to remove.
                            _Items.Remove(ID);
                            RaiseOnDeleteEvent(StoredEvent);

                            // self-notify
                            if (ClientID == this._ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("DeleteEvent", StoredEvent);

                            return StoredEvent;
                        }
                    }

                    // Unlike Edit, Get and Release, this null notification is raised for every
                    // client ID, not only for this instance or when _RaiseClientInfoEvents is set.
                    RaiseOnDeleteEvent(null);

                    return null; // program does not exist or cannot be deleted
                }
                else
                { _ServiceProxy.ForwardFunctionCall("DeleteEvent", new object[] { ID, ClientID }); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        }

        /// <summary>
        /// Deletes the program pointed to by ID. The program has to be no editable state previously. 
        /// </summary>
        /// <param name="ID">The ID of the program to delete from database and collection.</param>
        public ISystemEvent DeleteEvent(string ID)
        {
            return this.DeleteEvent(ID, this._ID);
        }
        #endregion
        
        #region UpdateProgram
        /// <summary>
        /// Updates a program in the collection to match the state of the program instance given.
        /// </summary>
        /// <param name="ModifiedEvent">A modified (or not) copy of the event pointed to by its ID.</param>
        public ISystemEvent UpdateEvent(ISystemEvent ModifiedEvent, string ClientID)
        {
            if (ModifiedEvent == null)
            {
                _LastException = new Exception("The UpdateEvent method call contained invalid parameters: ModifiedEvent null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The UpdateEvent method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // allowed at UI side even if there's no WCF - local service objects!
                if (_ServiceProxy is null)
                {
                    if (_Items.ContainsKey(ModifiedEvent.ID))
                    {
                        ISystemEvent StoredEvent = _Items[ModifiedEvent.ID];
                        if (StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.ApplyUpdate) || // try to save if requested
                            StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Edit, true))
                        {
                            // The stored lock state is carried over to the incoming copy, so the
                            // client holding the lock still holds it after the item is replaced.
                            ModifiedEvent.EditState = StoredEvent.EditState;
                            // The order is replace in the cache, record in history, notify
                            // listeners, then broadcast. Listeners therefore always see the
                            // updated cache.
                            _Items[StoredEvent.ID] = ModifiedEvent; // actually update the event in collection
                            // This goes through the History property, which creates the history
                            // on first use.
                            History.AddEvent(ModifiedEvent);
                            RaiseOnUpdateEvent(ModifiedEvent); // editing of properties were ending with the locking

                            // self-notify
                            if (ClientID == this._ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("UpdateEvent", ModifiedEvent);

                            return ModifiedEvent; // everything went well
                        }
                    }

                    RaiseOnUpdateEvent(null);
                    return null;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("UpdateEvent", new object[] { ModifiedEvent, ClientID }); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // UpdateEvent

        /// <summary>
        /// Updates a program in the collection to match the state of the program instance given.
        /// </summary>
        /// <param name="ModifiedEvent">A modified (or not) copy of the event pointed to by its ID.</param>
        public ISystemEvent UpdateEvent(ISystemEvent ModifiedEvent)
        {
            return this.UpdateEvent(ModifiedEvent, this._ID);
        }
        #endregion

        #region ReleaseProgram        
        /// <summary>
        /// Releases the program indicated by ID from all locking.
        /// </summary>
        /// <param name="ID">The ID of the program to release from edit mode.</param>
        /// <returns>Program retrieved from collection if possible, same with edit state released. Null if the an error occurred.</returns>
        public ISystemEvent ReleaseEvent(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                if (_ServiceProxy is null)
                {
                    if (_Items.ContainsKey(ID))
                    {
                        ISystemEvent StoredEvent = _Items[ID];
                        // Only a Release change that ApplyStateChange accepts returns the item; a
                        // refused release returns null, just like an unknown ID.
                        if (StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                        {
                            // signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                            if (ClientID == _ID || _RaiseClientInfoEvents)
                                RaiseOnReleaseEvent(StoredEvent);

                            return StoredEvent;
                        }
                    }

                    // signal the end of async op. If from client itself OR if settings specifically wants it (yes, default is no)
                    if (ClientID == _ID || _RaiseClientInfoEvents)
                        RaiseOnReleaseEvent(null);

                    // sanity
                    return null;
                }
                else
                { _ServiceProxy.ForwardFunctionCall("ReleaseEvent", new object[] { ID, ClientID }, true); return null; }
            }
            catch (Exception Exc)
            {
                _LastException = Exc;
                return null;
            }
        } // Release Program

        /// <summary>
        /// Releases the program indicated by ID from all locking.
        /// </summary>
        /// <param name="ID">The ID of the program to release from edit mode.</param>
        /// <returns>Program retrieved from collection if possible, same with edit state released. Null if the an error occurred.</returns>
        public ISystemEvent ReleaseEvent(string ID)
        {
            return this.ReleaseEvent(ID, this._ID);
        }
        #endregion

        #region ClearEvents
        /// <summary>
        /// Clears all the Infos in the given ClearanceBehaviour. 
        /// </summary>
        /// <param name="ClearanceBehaviour">Indicates whether the clearing should include Infos with some kind of lock.</param>
        /// <returns>The Infos that have been cleared.</returns>
        /// <remarks>Minimum clearance behaviour cleares unlocked Infos only! Use maximum clearance behaviour with caution!</remarks>
        public ISystemEvent[] ClearEvents(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The ClearEvents method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // allowed at UI side even if there's no WCF - local service objects!
                if (_ServiceProxy is null)
                {
                    // Entries are gathered first and removed afterwards, so a blocked clear can
                    // give back its locks without having changed _Items.
                    List<ISystemEvent> ClearedEvents = new List<ISystemEvent>();

                    foreach (ISystemEvent StoredEvent in _Items.Values)
                    {
                        // Every entry that gets cleared must first get an Edit lock for this
                        // client. Entries whose lock is refused are skipped, or they stop the
                        // whole clear, depending on ClearanceBehaviour.
                        if (StoredEvent.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        {
                            ClearedEvents.Add(StoredEvent);
                        }
                        else // cannot acquire an edit state to the event, the client tries to clear somebody else's edits
                        {
                            if (ClearanceBehaviour == ClearanceBehaviourType.Block_on_locked_entries)
                            {
                                // there are events locked by somebody else so we need to release the locks we've got so far and quit!
                                foreach (ISystemEvent FreeMe in ClearedEvents)
                                    FreeMe.EditState.ApplyStateChange(ClientID, EditOperationType.Release);

                                // don't clear anything, we failed.
                                ClearedEvents.Clear();
                                // With the list emptied, nothing is removed, and listeners and the
                                // return value get an empty array rather than null.
                                break; // exit foreach
                            }
                        }
                    }

                    // Removal happens after the scan, because changing _Items while enumerating
                    // _Values would throw.
                    foreach (ISystemEvent StoredEvent in ClearedEvents)
                    {
                        _Items.Remove(StoredEvent.ID);
                    }

                    // Each ToArray call makes its own array, so listeners, the broadcast and the
                    // caller never share one array instance.
                    RaiseOnClearEvents(ClearedEvents.ToArray());

                    // self-notify
                    if (ClientID == this._ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("ClearEvents", ClearedEvents.ToArray()); // try the service

                    return ClearedEvents.ToArray();
                }
                else
                { _ServiceProxy.ForwardFunctionCall("ClearEvents", new object[] { ClearanceBehaviour, ClientID }); return null; }
            }
            catch (Exception e)
            {
                _LastException = e;
                return null;
            }
        }

        /// <summary>
        /// Clears all the infos in the given ClearanceBehaviour.
        /// </summary>
        /// <param name="ClearanceBehaviour">Indicates whether the clearing should include infos with some kind of lock.</param>
        /// <returns>The infos that have been cleared</returns>
        /// <remarks>Minimum clearance behaviour cleares unlocked infos only! Use maximum clearance behaviour with caution!</remarks>
        public ISystemEvent[] ClearEvents(ClearanceBehaviourType ClearanceBehaviour)
        {
            return this.ClearEvents(ClearanceBehaviour, this._ID);
        }

        /// <summary>
        /// Clears all the Infos.
        /// </summary>
        /// <remarks>Ignores infos with some sort of lock!</remarks>
        /// <return>The infos that have been cleared</return>
        public ISystemEvent[] ClearEvents(string ClientID)
        {
            return this.ClearEvents(ClearanceBehaviourType.Block_on_locked_entries, ClientID);
        }

        /// <summary>
        /// Clears all the Infos.
        /// </summary>
        /// <remarks>Ignores Infos with some sort of lock!</remarks>
        /// <return>The Infos that have been cleared</return>
        public ISystemEvent[] ClearEvents()
        {
            return this.ClearEvents(ClearanceBehaviourType.Block_on_locked_entries, this._ID);
        }

        #endregion        

        #endregion

        #endregion
    }
}
