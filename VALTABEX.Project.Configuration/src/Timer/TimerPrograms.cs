using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Internal.DataHandling;

namespace VALTABEX.Project.Configuration.Timer
{
    /// <summary>
    /// An implementation of the ITimerPrograms interface.
    /// </summary>
    [Serializable]
    public class TimerPrograms : ConfigurationCollection<ITimerProgram>, ITimerPrograms
    {
        //-------------------------------------------------------------------------------
        // private fields

        #region

        //-------------------------------------------------------------------------------
        // events

        private TimerProgramsEvent _OnAddProgram;
        private TimerProgramsEvent _OnDeleteProgram;
        private TimerProgramsEvent _OnEditProgram;
        private TimerProgramsEvent _OnGetProgram;
        private TimerProgramsEvent _OnGetPrograms;
        private TimerProgramsEvent _OnReleaseProgram;
        private TimerProgramsEvent _OnUpdateProgram;
        private TimerProgramsEvent _OnClearPrograms;
 
        #endregion

        //-------------------------------------------------------------------------------
        // construction

        #region

        /// <summary>
        /// Standard constructor.
        /// </summary>
        public TimerPrograms()
            : base()
        {
            // Each new instance starts with this fixed multicast endpoint.
            _MulticastAddress = "225.5.5.13:80";
        }

        #endregion

        //-------------------------------------------------------------------------------
        // serialization
        
        #region

        /// <summary>
        /// Deserialization constructor, required by the ISerializable interface.
        /// </summary>
        /// <param name="FieldData">The SerializationInfo object provided by the framework.</param>
        /// <param name="Context">The StreamingContext object provided by the framework.</param>
        internal TimerPrograms(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
                // nothing special to do here
            }
            catch (Exception ThrownException)
            {
                // Deserialization problems are only logged as warnings. The object is still
                // constructed from the base data.
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", "
                    + ".NET exception raised: " + ThrownException.Message,
                    System.Diagnostics.EventLogEntryType.Warning);
            }
        }
        #endregion

        //-------------------------------------------------------------------------------
        // functionality
        
        #region
        #region ISerializable

        /// <summary>
        /// Fill the serialization info container.
        /// </summary>
        /// <param name="FieldData">Serialization info container, provided by the framework.</param>
        /// <param name="Context">Streaming context, provided by the framework.</param>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context) 
        {
            // invoke method of ConfigurationCollection
            base.GetObjectData(FieldData, Context);
        }

        #endregion
        #region ITimerPrograms

        #region OnAddProgram
        /// <summary>
        /// Raised when a timer program has been added to the timer program list.
        /// </summary>
        public event TimerProgramsEvent OnAddProgram
        {
            // Lock-free subscribe. Delegates are immutable, so combining builds a new instance.
            // The exchange only stores it if the field still holds the value this pass read. If
            // another thread subscribed or unsubscribed in between, the loop retries with the
            // newer value, so no handler is lost.
            add
            {
                // Snapshot of the current invocation list. It is the starting point for the first
                // compare-and-swap attempt.
                TimerProgramsEvent EventTemp = _OnAddProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    // CompareExchange returns the value the field held before the call. It equals
                    // CompareEvent only when this pass's combined delegate was actually stored.
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnAddProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            // Lock-free unsubscribe, using the same retry rule as add. Removing a handler that is
            // not subscribed leaves the list unchanged, and the loop then ends after one pass.
            remove
            {
                TimerProgramsEvent EventTemp = _OnAddProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    // Subtracting the last handler yields null, which leaves the event with no
                    // subscribers.
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnAddProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnAddProgram event.
        /// </summary>
        /// <param name="AddedProgram">The added timer program, or NULL if no timer program has been added.</param>
        public void RaiseOnAddProgram(ITimerProgram AddedProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && AddedProgram != null)
            {
                try
                {
                    // The cache is updated before the event is raised, so handlers already see the
                    // new entry. If Add throws, for example because the ID is already cached, the
                    // exception is only recorded and the event is still raised.
                    _Items.Add(AddedProgram.ID, AddedProgram);
                }
                catch (Exception ThrownException)
                {
                    // Cache failures never reach the caller. They are only kept in _LastException.
                    _LastException = ThrownException;
                }
            }

            // raise event
            TimerProgramsEvent EventMethods = _OnAddProgram;
            // The field was copied to a local first. A concurrent unsubscribe therefore cannot
            // turn it null between this check and the invocation.
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(AddedProgram));
        }
        #endregion
        #region OnDeleteProgram
        /// <summary>
        /// Raised when a timer program has been deleted from the timer program list.
        /// </summary>
        public event TimerProgramsEvent OnDeleteProgram
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnDeleteProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnDeleteProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnDeleteProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnDeleteProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnDeleteProgram event.
        /// </summary>
        /// <param name="DeletedProgram">The deleted timer program, or NULL if no timer program has been deleted.</param>
        public void RaiseOnDeleteProgram(ITimerProgram DeletedProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && DeletedProgram != null)
            {
                try
                {
                    // The ID check means a program that was never cached, or was already removed,
                    // is skipped without an error.
                    if (_Items.ContainsKey(DeletedProgram.ID))
                        _Items.Remove(DeletedProgram.ID);
                }
                catch (Exception ThrownException)
                {
                    _LastException = ThrownException;
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnDeleteProgram;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(DeletedProgram));
        }
        #endregion
        #region OnEditProgram
        /// <summary>
        /// Raised when a timer program's edit state has been changed.
        /// </summary>
        public event TimerProgramsEvent OnEditProgram
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnEditProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnEditProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnEditProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnEditProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnEditProgram event.
        /// </summary>
        /// <param name="EditedProgram">The edited timer program, or NULL if no timer program has been edited.</param>
        public void RaiseOnEditProgram(ITimerProgram EditedProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && EditedProgram != null)
            {
                try
                {
                    // Only the edit state is copied onto the cached instance; the rest of the
                    // cached program stays as it was. The indexer throws when the ID is not
                    // cached, and that is recorded in _LastException.
                    _Items[EditedProgram.ID].EditState = EditedProgram.EditState;
                }
                catch (Exception ThrownException)
                {
                    _LastException = ThrownException;
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnEditProgram;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(EditedProgram));
        }
        #endregion
        #region OnGetProgram
        /// <summary>
        /// Raised when a timer program has been read from the timer program list.
        /// </summary>
        public event TimerProgramsEvent OnGetProgram
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnGetProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnGetProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnGetProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnGetProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnGetProgram event.
        /// </summary>
        /// <param name="GotProgram">The read timer program, or NULL if no timer program has been read.</param>
        public void RaiseOnGetProgram(ITimerProgram GotProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && GotProgram != null)
            {
                // Unlike the other raise methods, there is no try block here. Any exception thrown
                // while updating the cache propagates to the caller.
                if (_Items.ContainsKey(GotProgram.ID))
                {
                    // An existing entry is replaced by the received instance, not merged with it.
                    _Items[GotProgram.ID] = GotProgram;
                }
                else
                {
                    _Items.Add(GotProgram.ID, GotProgram);
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnGetProgram;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(GotProgram));
        }
        #endregion
        #region OnGetPrograms
        /// <summary>
        /// Raised when all timer programs have been read from the timer program list.
        /// </summary>
        public event TimerProgramsEvent OnGetPrograms
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnGetPrograms;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnGetPrograms, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnGetPrograms;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnGetPrograms, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnGetPrograms event.
        /// </summary>
        /// <param name="GotPrograms">The read timer programs, or NULL if no timer programs have been read.</param>
        public void RaiseOnGetPrograms(ITimerProgram[] GotPrograms)
        {
            // first update the local client cache
            if (_MaintainClientCache && GotPrograms != null && GotPrograms.Length > 0)
            {
                // Each program gets its own try block, so one failing entry, such as a null
                // element, does not stop the rest from being cached.
                foreach (ITimerProgram GotProgram in GotPrograms)
                {
                    try
                    {
                        if (_Items.ContainsKey(GotProgram.ID))
                        {
                            _Items[GotProgram.ID] = GotProgram;
                        }
                        else
                        {
                            _Items.Add(GotProgram.ID, GotProgram);
                        }
                    }
                    catch (Exception ThrownException)
                    {
                        _LastException = ThrownException;
                    }
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnGetPrograms;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(GotPrograms));
        }
        #endregion
        #region OnReleaseProgram
        /// <summary>
        /// Raised when a timer program's edit state has been released.
        /// </summary>
        public event TimerProgramsEvent OnReleaseProgram
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnReleaseProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnReleaseProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnReleaseProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnReleaseProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnReleaseProgram event.
        /// </summary>
        /// <param name="ReleasedProgram">The released timer program, or NULL if no timer program has been released.</param>
        public void RaiseOnReleaseProgram(ITimerProgram ReleasedProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && ReleasedProgram != null)
            {
                try
                {
                    // Same rule as for editing: only EditState is copied, and a program that is
                    // not cached causes a recorded exception rather than a thrown one.
                    _Items[ReleasedProgram.ID].EditState = ReleasedProgram.EditState;
                }
                catch (Exception ThrownException)
                {
                    _LastException = ThrownException;
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnReleaseProgram;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(ReleasedProgram));
        }
        #endregion
        #region OnUpdateProgram
        /// <summary>
        /// Raised when a timer program has been edited in the timer program list.
        /// </summary>
        public event TimerProgramsEvent OnUpdateProgram
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnUpdateProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnUpdateProgram, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnUpdateProgram;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnUpdateProgram, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnUpdateProgram event.
        /// </summary>
        /// <param name="UpdatedProgram">The updated timer program, or NULL if no timer program has been updated.</param>
        public void RaiseOnUpdateProgram(ITimerProgram UpdatedProgram)
        {
            // first update the local client cache
            if (_MaintainClientCache && UpdatedProgram != null)
            {
                try
                {
                    // An update is only applied to programs that are already cached. An unknown ID
                    // is ignored, so it is never added to the cache through this path.
                    if (_Items.ContainsKey(UpdatedProgram.ID))
                        _Items[UpdatedProgram.ID] = UpdatedProgram;
                }
                catch (Exception ThrownException)
                {
                    _LastException = ThrownException;
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnUpdateProgram;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(UpdatedProgram));
        }
        #endregion
        #region OnClearPrograms
        /// <summary>
        /// Raised when the timer program list has been cleared.
        /// </summary>
        public event TimerProgramsEvent OnClearPrograms
        {
            add
            {
                TimerProgramsEvent EventTemp = _OnClearPrograms;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnClearPrograms, CompareEvent + value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
            remove
            {
                TimerProgramsEvent EventTemp = _OnClearPrograms;
                TimerProgramsEvent CompareEvent;

                do
                {
                    CompareEvent = EventTemp;
                    EventTemp = System.Threading.Interlocked.CompareExchange(ref _OnClearPrograms, CompareEvent - value, CompareEvent);
                } while (EventTemp != CompareEvent);
            }
        }

        /// <summary>
        /// Raise the OnClearPrograms event.
        /// </summary>
        /// <param name="ClearedPrograms">The cleared timer programs.</param>
        public void RaiseOnClearPrograms(ITimerProgram[] ClearedPrograms)
        {
            // first update the local client cache
            if (_MaintainClientCache && ClearedPrograms != null && ClearedPrograms.Length > 0)
            {
                try
                {
                    // A single try block covers the whole loop. If one removal fails, the programs
                    // after it stay in the cache.
                    foreach (ITimerProgram ClearedProgram in ClearedPrograms)
                    {
                        if (_Items.ContainsKey(ClearedProgram.ID))
                            _Items.Remove(ClearedProgram.ID);
                    }
                }
                catch (Exception ThrownException)
                {
                    _LastException = ThrownException;
                }
            }

            // then raise event
            TimerProgramsEvent EventMethods = _OnClearPrograms;
            if (EventMethods != null)
                EventMethods(this, new TimerProgramsEventArgs(ClearedPrograms));
        }
        #endregion
        #region AddProgram()
        /// <summary>
        /// Add a new program to the timer program list.
        /// </summary>
        /// <param name="NewProgram">The program to add. Its ID must be unique, it is an error to add programs with
        /// the same ID.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The added timer program, or NULL if it was not successful.</returns>
        public ITimerProgram AddProgram(ITimerProgram NewProgram, string ClientID)
        {
            // validate inputs
            if (NewProgram == null)
            {
                // Validation failures return null and record the reason in _LastException instead
                // of throwing. Callers have to check that field to learn why the call failed.
                _LastException = new Exception("The AddProgram method call contained invalid parameters: NewProgram null reference.");
                return null;
            }
            // Only the empty string is rejected by this check.
            if (ClientID == "")
            {
                _LastException = new Exception("The AddProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            // A null _ServiceProxy marks the service side, which owns the authoritative list. On a
            // client, the call is only forwarded to the service.
            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        // Rights are only checked when an access manager is present. Without one,
                        // every client may write.
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            // A denied add always raises the event with null, regardless of which
                            // client made the call.
                            RaiseOnAddProgram(null);
                            return null;
                        }
                    }

                    // The program is inserted before it is persisted. If the insert throws, for
                    // example on a duplicate ID, nothing is saved and no event is raised.
                    _Items.Add(NewProgram.ID, NewProgram);
                    if (_ConfigurationFolder != null)
                        _ConfigurationFolder.Save(NewProgram);
                    RaiseOnAddProgram(NewProgram);
                    RaiseOnCollectionChange();
                    // The result is broadcast only for calls made with this instance's own ID.
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("AddProgram", NewProgram);
                    return NewProgram;
                }
                else // executed on client application
                {
                    // On a client the method always returns null. The outcome reaches the client
                    // later, through the broadcast result and the raised events.
                    _ServiceProxy.ForwardFunctionCall("AddProgram", new object[] { NewProgram, ClientID });
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Add a new program to the timer program list.
        /// </summary>
        /// <param name="NewProgram">The program to add. Its ID must be unique, it is an error to add programs with
        /// the same ID.</param>
        /// <returns>The added timer program, or NULL if it was not successful.</returns>
        public ITimerProgram AddProgram(ITimerProgram NewProgram)
        {
            // This overload acts on behalf of this instance, using its own ID.
            return AddProgram(NewProgram, _ID);
        }
        #endregion
        #region GetProgram()
        /// <summary>
        /// Request the information about a timer program.
        /// </summary>
        /// <param name="ID">The ID of the requested timer program.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The timer program, or NULL if it was not successful.</returns>
        public ITimerProgram GetProgram(string ID, string ClientID)
        {
            // validate inputs
            if (ID == "")
            {
                _LastException = new Exception("The GetProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The GetProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            // A client that maintains its own cache answers reads locally. It does not forward
            // them to the service.
            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Reading))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                            // For reads, events fire only for local callers, or when client info
                            // events are enabled.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProgram(null);
                            return null;
                        }
                    }

                    // An unknown ID returns null, which is not treated as an error: _LastException
                    // is left unchanged.
                    ITimerProgram program = _Items.ContainsKey(ID) ? _Items[ID] : null;
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProgram(program);
                    return program;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("GetProgram", new object[] { ID, ClientID }, true);
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Request the information about a timer program.
        /// </summary>
        /// <param name="ID">The ID of the requested timer program.</param>
        /// <returns>The timer program, or NULL if it was not successful.</returns>
        public ITimerProgram GetProgram(string ID)
        {
            return GetProgram(ID, _ID);
        }
        #endregion
        #region GetPrograms()
        /// <summary>
        /// Request all timer programs.
        /// </summary>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The array of available timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] GetPrograms(string ClientID)
        {
            // validate inputs
            if (ClientID == "")
            {
                _LastException = new Exception("The GetPrograms method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Reading))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetPrograms(null);
                            return null;
                        }
                    }

                    // ItemArray is what gets returned and passed to the event. It is not the
                    // underlying collection.
                    ITimerProgram[] programs = ItemArray;
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetPrograms(programs);
                    return programs;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("GetPrograms", new object[] { ClientID }, true);
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Request all timer programs.
        /// </summary>
        /// <returns>The array of available timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] GetPrograms()
        {
            return GetPrograms(_ID);
        }
        #endregion
        #region EditProgram()
        /// <summary>
        /// Initiate the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to edit.</param>
        /// <param name="IntendedOperation">The operation the edit state is requested for.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The edited timer program, or NULL if it was not successful.</returns>
        public ITimerProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            // validate inputs
            if (ID == "")
            {
                _LastException = new Exception("The EditProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The EditProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProgram(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ID))
                    {
                        ITimerProgram program = _Items[ID];
                        // Taking the edit state is requested as a Read operation. The intended
                        // operation is stored only after that request succeeds, so a failed
                        // request leaves the program's IntendedOperation unchanged.
                        if (program.EditState.ApplyStateChange(ClientID, EditOperationType.Read))
                        {
                            program.EditState.IntendedOperation = IntendedOperation;
                            // Acquiring the edit state neither persists anything nor raises a
                            // collection change, because the program's contents do not change.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProgram(program);
                            return program;
                        }
                    }
                    // This is reached both for an unknown ID and for an edit state that could not
                    // be taken. The two cases cannot be told apart from the result.
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProgram(null);
                    return null;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("EditProgram", new object[] { ID, IntendedOperation, ClientID }, true);
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Initiate the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to edit.</param>
        /// <param name="IntendedOperation">The operation the edit state is requested for.</param>
        /// <returns>The edited timer program, or NULL if it was not successful.</returns>
        public ITimerProgram EditProgram(string ID, EditOperationType IntendedOperation)
        {
            return EditProgram(ID, IntendedOperation, _ID);
        }

        /// <summary>
        /// Initiate the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to edit.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The edited timer program, or NULL if it was not successful.</returns>
        public ITimerProgram EditProgram(string ID, string ClientID)
        {
            // Defaults the intended operation to None.
            return EditProgram(ID, EditOperationType.None, ClientID);
        }

        /// <summary>
        /// Initiate the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to edit.</param>
        /// <returns>The edited timer program, or NULL if it was not successful.</returns>
        public ITimerProgram EditProgram(string ID)
        {
            return EditProgram(ID, EditOperationType.None, _ID);
        }
        #endregion
        #region DeleteProgram()
        /// <summary>
        /// Delete a timer program from the timer program list.
        /// </summary>
        /// <param name="ID">The ID of the timer program to delete.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The deleted timer program, or NULL if it was not successful.</returns>
        public ITimerProgram DeleteProgram(string ID, string ClientID)
        {
            // validate inputs
            if (ID == "")
            {
                _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            RaiseOnDeleteProgram(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ID))
                    {
                        ITimerProgram program = _Items[ID];
                        // A program is only deleted when its edit state accepts a Delete from this
                        // client.
                        if (program.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                        {
                            // The program is removed from memory first, then from persistent
                            // storage. The event and the collection change are raised only after
                            // both steps.
                            _Items.Remove(ID);
                            if (_ConfigurationFolder != null)
                                _ConfigurationFolder.Delete(ID);
                            RaiseOnDeleteProgram(program);
                            RaiseOnCollectionChange();
                            if (ClientID == _ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("DeleteProgram", program);
                            return program;
                        }
                    }
                    // A denied state change and an unknown ID both end here and raise the event
                    // with null.
                    RaiseOnDeleteProgram(null);
                    return null;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("DeleteProgram", new object[] { ID, ClientID });
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Delete a timer program from the timer program list.
        /// </summary>
        /// <param name="ID">The ID of the timer program to delete.</param>
        /// <returns>The deleted timer program, or NULL if it was not successful.</returns>
        public ITimerProgram DeleteProgram(string ID)
        {
            return DeleteProgram(ID, _ID);
        }
        #endregion
        #region UpdateProgram()
        /// <summary>
        /// Update a timer program in the timer program list.
        /// </summary>
        /// <param name="ModifiedProgram">The modified timer program.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The updated timer program, or NULL if it was not successful.</returns>
        public ITimerProgram UpdateProgram(ITimerProgram ModifiedProgram, string ClientID)
        {
            // validate inputs
            if (ModifiedProgram == null)
            {
                _LastException = new Exception("The UpdateProgram method call contained invalid parameters: ModifiedProgram null reference.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The UpdateProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            RaiseOnUpdateProgram(null);
                            return null;
                        }
                    }

                    // The modified program is matched to the stored one by ID. An unknown ID fails
                    // without adding the program.
                    if (_Items.ContainsKey(ModifiedProgram.ID))
                    {
                        ITimerProgram program = _Items[ModifiedProgram.ID];
                        if (program.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                        {
                            // The stored edit state is carried over to the incoming instance,
                            // which replaces the stored one. Any edit state sent along with
                            // ModifiedProgram is discarded.
                            ModifiedProgram.EditState = program.EditState;
                            _Items[program.ID] = ModifiedProgram;
                            if (_ConfigurationFolder != null)
                                _ConfigurationFolder.Save(ModifiedProgram);
                            RaiseOnUpdateProgram(ModifiedProgram);
                            RaiseOnCollectionChange();
                            if (ClientID == _ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("UpdateProgram", ModifiedProgram);
                            return ModifiedProgram;
                        }
                    }
                    RaiseOnUpdateProgram(null);
                    return null;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("UpdateProgram", new object[] { ModifiedProgram, ClientID });
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Update a timer program in the timer program list.
        /// </summary>
        /// <param name="ModifiedProgram">The modified timer program.</param>
        /// <returns>The updated timer program, or NULL if it was not successful.</returns>
        public ITimerProgram UpdateProgram(ITimerProgram ModifiedProgram)
        {
            return UpdateProgram(ModifiedProgram, _ID);
        }
        #endregion
        #region ReleaseProgram()
        /// <summary>
        /// Release the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to release.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The released timer program, or NULL if it was not successful.</returns>
        public ITimerProgram ReleaseProgram(string ID, string ClientID)
        {
            // validate inputs
            if (ID == "")
            {
                _LastException = new Exception("The ReleaseProgram method call contained invalid parameters: ID must not be empty.");
                return null;
            }
            if (ClientID == "")
            {
                _LastException = new Exception("The ReleaseProgram method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProgram(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ID))
                    {
                        ITimerProgram program = _Items[ID];
                        // A successful release changes only the edit state. Nothing is persisted
                        // and no collection change is raised.
                        if (program.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                        {
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProgram(program);
                            return program;
                        }
                    }
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProgram(null);
                    return null;
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("ReleaseProgram", new object[] { ID, ClientID }, true);
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }

        /// <summary>
        /// Release the edit state on a timer program.
        /// </summary>
        /// <param name="ID">The ID of the timer program to release.</param>
        /// <returns>The released timer program, or NULL if it was not successful.</returns>
        public ITimerProgram ReleaseProgram(string ID)
        {
            return ReleaseProgram(ID, _ID);
        }
        #endregion
        #region ClearPrograms()
        /// <summary>
        /// Clear all timer programs from the timer program list.
        /// </summary>
        /// <param name="ClearanceBehaviour">The clearance behaviour, which specifies whether the program clearance should be denied if any timer program is in use.</param>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The array of deleted timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            // validate inputs
            if (ClientID == "")
            {
                _LastException = new Exception("The ClearPrograms method call contained invalid parameters: ClientID must not be empty.");
                return null;
            }

            try
            {
                // distinguish between client and service behaviour
                if (_ServiceProxy == null) // executed on service application
                {
                    // check access rights
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<ITimerProgram>(this, ClientID, AccessPermissionType.Writing))
                        {
                            _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                            RaiseOnClearPrograms(null);
                            return null;
                        }
                    }

                    // This first pass only takes the edit state on each program. Removal happens
                    // in a separate loop so the collection is not modified while it is being
                    // enumerated.
                    List<ITimerProgram> deleted = new List<ITimerProgram>();
                    foreach (ITimerProgram program in _Items.Values)
                    {
                        // A program that another client holds fails this request. With any
                        // behaviour other than DeleteAll, that program is simply skipped and stays
                        // in the list.
                        if (program.EditState.ApplyStateChange(ClientID, EditOperationType.Read))
                        {
                            deleted.Add(program);
                        }
                        else if (ClearanceBehaviour == ClearanceBehaviourType.DeleteAll)
                        {
                            // With DeleteAll, a single program that cannot be taken cancels the
                            // whole clearance. Every program already taken is released again, so
                            // nothing is deleted. Example: programs A, B and C, with B held by
                            // another client. DeleteAll takes A, fails on B, releases A and
                            // deletes nothing. Any other behaviour deletes A and C and leaves B.
                            foreach (ITimerProgram revertProgram in deleted)
                                revertProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                            deleted.Clear();
                            break;
                        }
                    }
                    foreach (ITimerProgram program in deleted)
                    {
                        _Items.Remove(program.ID);
                        if (_ConfigurationFolder != null)
                            _ConfigurationFolder.Delete(program.ID);
                    }
                    // A cancelled clearance still raises the event, with an empty array. The cache
                    // update is skipped for an empty array.
                    RaiseOnClearPrograms(deleted.ToArray());
                    if (deleted.Count > 0)
                        RaiseOnCollectionChange();
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("ClearPrograms", deleted.ToArray());
                    // Each ToArray call builds a separate array, so the event, the broadcast and
                    // the caller each get their own copy.
                    return deleted.ToArray();
                }
                else // executed on client application
                {
                    _ServiceProxy.ForwardFunctionCall("ClearPrograms", new object[] { ClearanceBehaviour, ClientID });
                    return null;
                }
            }
            catch (Exception ThrownException)
            {
                _LastException = ThrownException;
                return null;
            }
        }       

        /// <summary>
        /// Clear all timer programs from the timer program list.
        /// </summary>
        /// <param name="ClearanceBehaviour">The clearance behaviour, which specifies whether the program clearance should be denied if any timer program is in use.</param>
        /// <returns>The array of deleted timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearPrograms(ClearanceBehaviour, _ID);
        }

        /// <summary>
        /// Clear all timer programs from the timer program list.
        /// </summary>
        /// <param name="ClientID">The ID of the requesting client.</param>
        /// <returns>The array of deleted timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] ClearPrograms(string ClientID)
        {
            // This overload uses DeleteAll, so a single program held by another client cancels the
            // whole clearance.
            return ClearPrograms(ClearanceBehaviourType.DeleteAll, ClientID);
        }

        /// <summary>
        /// Clear all timer programs from the timer program list.
        /// </summary>
        /// <returns>The array of deleted timer programs, or NULL if it was not successful.</returns>
        public ITimerProgram[] ClearPrograms()
        {
            return ClearPrograms(ClearanceBehaviourType.DeleteAll, _ID);
        }
        #endregion
        #endregion
        #endregion
    }
}
