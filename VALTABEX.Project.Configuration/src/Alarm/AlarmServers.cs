using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Alarm
{
    /// <summary>
    /// Represents a collection of alarm servers.
    /// </summary>
    [Serializable]
    public class AlarmServers :
        ConfigurationCollection<IAlarmServer>,
        IAlarmServers
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmServers"/> class.
        /// </summary>
        public AlarmServers() : base()
        {
            _MulticastAddress = "225.5.5.6:80";
        }

        /// <summary>
        ///     Initializes a new instance of the class with serialized
        /// data.
        /// </summary>
        /// <param name="FieldData">The <see cref="SerializationInfo"/> object containing the data.</param>
        /// <param name="Context">The <see cref="StreamingContext"/> object.</param>
        internal AlarmServers(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry(
                    "Error while deserializing object of type " +
                    GetType().FullName + ", .NET exception raised: " +
                    e.Message,
                    System.Diagnostics.EventLogEntryType.Warning
                );
            }
        }

        /// <summary>
        /// See <see cref="IBCONObject.GetObjectData"/>.
        /// </summary>
        /// <param name="FieldData">
        ///     See
        ///     <see cref="IBCONObject.GetObjectData"/>.
        /// </param>
        /// <param name="Context">See <see cref="IBCONObject.GetObjectData"/>.</param>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Adds nothing beyond the base data, so serialization is fully defined by the base
            // collection.
            base.GetObjectData(FieldData, Context);
        }


        //-----------------------------------------------------------------------------
        #region Required Local Event Implementations: Tunnel, Proxy & Stub Enabled
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Occurs when <see cref="RaiseOnAddServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnAddServer;
        /// <summary>
        /// Raises the <see cref="OnAddServer"/> event.
        /// </summary>
        /// <param name="AddedServer">
        /// The server that was added to the collection.
        /// </param>
        public void RaiseOnAddServer(IAlarmServer AddedServer)
        {
            // Add the modified object to the client cache.
            if (_MaintainClientCache && AddedServer != null)
            {
                // Any failure, such as an ID already in the cache, is kept in _LastException, so
                // the event below is still raised.
                try { _Items.Add(AddedServer.ID, AddedServer); }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnAddServer != null)
                OnAddServer(this, new AlarmServersEventArgs(AddedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnDeleteServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnDeleteServer;
        /// <summary>
        /// Raises the <see cref="OnDeleteServer"/> event.
        /// </summary>
        /// <param name="DeletedServer">
        /// The server that was deleted from the underlying data store.
        /// </param>
        public void RaiseOnDeleteServer(IAlarmServer DeletedServer)
        {
            // Update client cache.
            if (_MaintainClientCache && DeletedServer != null)
            {
                try
                {
                    if (_Items.ContainsKey(DeletedServer.ID))
                        _Items.Remove(DeletedServer.ID);
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnDeleteServer != null)
                OnDeleteServer(this, new AlarmServersEventArgs(DeletedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnEditServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnEditServer;
        /// <summary>
        /// Raises the <see cref="OnEditServer"/> event.
        /// </summary>
        /// <param name="EditedServer">
        /// The server that was selected for editing.
        /// </param>
        public void RaiseOnEditServer(IAlarmServer EditedServer)
        {
            // Registrate the edit accordingly if client holds cache.
            if (_MaintainClientCache && EditedServer != null)
            {
                try
                {
                    // Only the edit state is copied into the cached instance, so the other cached
                    // fields stay as they were. An ID missing from the cache fails here and is
                    // recorded, not thrown.
                    _Items[EditedServer.ID].EditState = EditedServer.EditState;
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnEditServer != null)
                OnEditServer(this, new AlarmServersEventArgs(EditedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnGetServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnGetServer;
        /// <summary>
        /// Raises the <see cref="OnGetServer"/> event.
        /// </summary>
        /// <param name="GotServer">
        /// The server that was received.
        /// </param>
        public void RaiseOnGetServer(IAlarmServer GotServer)
        {
            // Update client cache.
            if (_MaintainClientCache && GotServer != null)
            {
                // NOTE: User is req'd permission and we got no error from get function, so
                //       item is parisable and clearable. If it exists for the parameter ID
                //       we just update it - that's no problem since it's just a single
                //       instance. If it doesn't exist on the cache we add it.
                if (_Items.ContainsKey(GotServer.ID))
                {
                    // The whole cached instance is replaced, not merged, so the cache holds
                    // whatever object was last received for this ID.
                    _Items[GotServer.ID] = GotServer;
                }
                else
                {
                    _Items.Add(GotServer.ID, GotServer);
                }
            }
            // Do raise the event to interested sinks.
            if (OnGetServer != null)
                OnGetServer(this, new AlarmServersEventArgs(GotServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnGetServers"/> is called.
        /// </summary>
        public event AlarmServersEvent OnGetServers;
        /// <summary>
        /// Raises the <see cref="OnGetServers"/> event.
        /// </summary>
        /// <param name="GotServers">
        /// The servers that were received.
        /// </param>
        public void RaiseOnGetServers(IAlarmServer[] GotServers)
        {
            // Update client cache.
            if (_MaintainClientCache && GotServers != null && GotServers.Length > 0)
            {
                // NOTE: User is req'd permission and we got no error from get function, so
                //       item is parisable and clearable. If it exists for the parameter ID
                //       we just update it - that's no problem since it's just a single
                //       instance. If it doesn't exist on the cache we add it.
                foreach (IAlarmServer iServer in GotServers)
                {
                    // The try sits inside the loop, so one failing item, including a null entry,
                    // does not stop caching the rest.
                    try
                    {
                        if (_Items.ContainsKey(iServer.ID))
                        {
                            _Items[iServer.ID] = iServer;
                        }
                        else
                        {
                            _Items.Add(iServer.ID, iServer);
                        }
                    }
                    catch (Exception e) { _LastException = e; }
                }
            }
            // Do raise the event to interested sinks.
            if (OnGetServers != null)
                OnGetServers(this, new AlarmServersEventArgs(GotServers));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnReleaseServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnReleaseServer;
        /// <summary>
        /// Raises the <see cref="OnReleaseServer"/> event.
        /// </summary>
        /// <param name="ReleasedServer">
        /// The server that was released from local editing.
        /// </param>
        public void RaiseOnReleaseServer(IAlarmServer ReleasedServer)
        {
            // Registrate the release accordingly if client holds cache.
            if (_MaintainClientCache && ReleasedServer != null)
            {
                try
                {
                    // Only the edit state is copied, as in RaiseOnEditServer. An uncached ID is
                    // recorded as the last exception.
                    _Items[ReleasedServer.ID].EditState = ReleasedServer.EditState;
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnReleaseServer != null)
                OnReleaseServer(this, new AlarmServersEventArgs(ReleasedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnUpdateServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnUpdateServer;
        /// <summary>
        /// Raises the <see cref="OnUpdateServer"/> event.
        /// </summary>
        /// <param name="UpdatedServer">
        /// The server that was modified in the underlying data store.
        /// </param>
        public void RaiseOnUpdateServer(IAlarmServer UpdatedServer)
        {
            // Update client cache.
            if (_MaintainClientCache && UpdatedServer != null)
            {
                try
                {
                    // An update never adds to the cache. A server not cached yet stays uncached.
                    if (_Items.ContainsKey(UpdatedServer.ID))
                        _Items[UpdatedServer.ID] = UpdatedServer;
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnUpdateServer != null)
                OnUpdateServer(this, new AlarmServersEventArgs(UpdatedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnClearServers"/> is called.
        /// </summary>
        public event AlarmServersEvent OnClearServers;
        /// <summary>
        /// Raises the <see cref="OnClearServers"/> event.
        /// </summary>
        /// <param name="ClearedServers">
        /// The servers that were deleted from the underlying data store.
        /// </param>
        public void RaiseOnClearServers(IAlarmServer[] ClearedServers)
        {
            // Update client cache.
            if (_MaintainClientCache && ClearedServers != null && ClearedServers.Length > 0)
            {
                // Here the try wraps the whole loop, so a failing item stops removal of the items
                // after it. The event is still raised.
                try
                {
                    // Remove each server.
                    foreach (IAlarmServer iServer in ClearedServers)
                    {
                        if (_Items.ContainsKey(iServer.ID))
                            _Items.Remove(iServer.ID);
                    }
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnClearServers != null)
                OnClearServers(this, new AlarmServersEventArgs(ClearedServers));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnInitializeServer"/> is called.
        /// </summary>
        public event AlarmServersEvent OnInitializeServer;
        /// <summary>
        /// Raises the <see cref="OnInitializeServer"/> event.
        /// </summary>
        /// <param name="InitializedServer">
        /// The server that was initialized.
        /// </param>
        public void RaiseOnInitializeServer(IAlarmServer InitializedServer)
        {
            // Register the state change if client holds cache.
            if (_MaintainClientCache && InitializedServer != null)
            {
                try
                {
                    // Initialization adds the server to the cache when it is missing, unlike an
                    // update.
                    if (_Items.ContainsKey(InitializedServer.ID))
                    {
                        _Items[InitializedServer.ID] = InitializedServer;
                    }
                    else
                    {
                        _Items.Add(InitializedServer.ID, InitializedServer);
                    }
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnInitializeServer != null)
                OnInitializeServer(this, new AlarmServersEventArgs(InitializedServer));
        }

        /// <summary>
        /// Occurs when <see cref="RaiseOnSetServerState"/> is called.
        /// </summary>
        public event AlarmServersEvent OnSetServerState;
        /// <summary>
        /// Raises the <see cref="OnSetServerState"/> event.
        /// </summary>
        /// <param name="StateChangedServer">
        /// The server whose state has changed.
        /// </param>
        public void RaiseOnSetServerState(IAlarmServer StateChangedServer)
        {
            // Register the state change if client holds cache.
            if (_MaintainClientCache && StateChangedServer != null)
            {
                try
                {
                    if (_Items.ContainsKey(StateChangedServer.ID))
                    {
                        _Items[StateChangedServer.ID] = StateChangedServer;
                    }
                    else
                    {
                        _Items.Add(StateChangedServer.ID, StateChangedServer);
                    }
                }
                catch (Exception e) { _LastException = e; }
            }
            // Do raise the event to interested sinks.
            if (OnSetServerState != null)
                OnSetServerState(this, new AlarmServersEventArgs(StateChangedServer));
        }

        #endregion
        //-----------------------------------------------------------------------------
        #region Local Service Implementations: Tunnel, Proxy & Stub Enabled
        //-----------------------------------------------------------------------------
        /// <summary>
        /// Adds or registers a server in the collection.
        /// </summary>
        /// <param name="NewServer">
        /// The server that shall be registered in the client-server model.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The added server on success or null on failure.
        /// </returns>
        public IAlarmServer AddServer(IAlarmServer NewServer, string ClientID)
        {
            if (NewServer == null)
            {
                _LastException = new Exception(
                    "The AddServer method call contained invalid parameters: " +
                    "NewServer null reference."
                );
                return null;
            }

            // Only the empty string is rejected here. A null ClientID passes this check.
            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The AddServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            // Work is done locally only when no proxy is set. With a proxy, the call is handed on
            // and null is returned, because no result is known at this point.
            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            // A denied write still raises the event with null, so listeners learn
                            // that the add failed.
                            RaiseOnAddServer(null);
                            return null;
                        }
                    }

                    // The item enters the collection before it is saved. If Save throws, the item
                    // stays in the collection, but the catch returns null.
                    _Items.Add(NewServer.ID, NewServer);

                    // PERSISTENCE INTEGRATION
                    // ..............................................
                    if (_ConfigurationFolder != null)
                        _ConfigurationFolder.Save(NewServer);

                    // CASCADE LOCAL EVENTS ACCORDINGLY
                    // ..............................................
                    RaiseOnAddServer(NewServer);
                    // The specific event is raised before the general collection-change event.
                    // Listeners of both see the item already in place.
                    RaiseOnCollectionChange();

                    // BROADCAST EVENT
                    // We don't broadcast bulk operations, server already broadcast
                    // .................................................
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("AddServer", NewServer);

                    return NewServer;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "AddServer",
                        new object[]
                        {
                            NewServer,
                            ClientID
                        }
                    );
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
        /// Adds or registers a server in the collection.
        /// </summary>
        /// <param name="NewServer">
        /// The server that shall be registered in the client-server model.
        /// </param>
        /// <returns>
        /// The added server on success or null on failure.
        /// </returns>
        public IAlarmServer AddServer(IAlarmServer NewServer)
        {
            // Calls without a client ID act as this instance itself. Only then do broadcast and
            // local events always apply.
            return AddServer(NewServer, _ID);
        }

        /// <summary>
        /// Gets a server from the collection according to the provided ID.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be retrieved.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The server with the ID provided on success or null on failure.
        /// </returns>
        public IAlarmServer GetServer(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception(
                    "The GetServer method call contained invalid parameters: " +
                    "ID must not be empty."
                );
                return null;
            }

            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The GetServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // EXECUTE IN TUNNEL IF CLIENT CACHING IS DISABLED
                // Note that we always execute if this is master object bound to a database.
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Read))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "reading access."
                            );

                            // only raise if requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetServer(null);
                            return null;
                        }
                    }

                    // A missing ID yields null without setting _LastException, so a caller cannot
                    // tell "not found" from a failure by the return value alone.
                    IAlarmServer Result = _Items.ContainsKey(ID) ? _Items[ID] : null;

                    // Cascade local event accordingly only if requestor has authority
                    // to receive info or should receive it because server is in friendly mode.
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetServer(Result);

                    return Result;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "GetServer",
                        new object[]
                        {
                            ID,
                            ClientID
                        },
                        true
                    );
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
        /// Gets a server from the collection according to the provided ID.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be retrieved.
        /// </param>
        /// <returns>
        /// The server with the ID provided on success or null on failure.
        /// </returns>
        public IAlarmServer GetServer(string ID)
        {
            return GetServer(ID, _ID);
        }

        /// <summary>
        /// Gets all servers in the collection.
        /// </summary>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// An array of servers in the collection on success or null on failure.
        /// </returns>
        public IAlarmServer[] GetServers(string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The GetServers method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // EXECUTE IN TUNNEL IF CLIENT CACHING IS DISABLED
                // Note that we always execute if this is master object bound to a database.
                if (_ServiceProxy == null || _MaintainClientCache)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Read))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "reading access."
                            );

                            // only raise if requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetServers(null);
                            return null;
                        }
                    }

                    IAlarmServer[] Result = ItemArray;

                    // Cascade local event accordingly only if requestor has authority
                    // to receive info or should receive it because server is in friendly mode.
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetServers(Result);

                    return Result;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "GetServers",
                        new object[]
                        {
                            ClientID
                        },
                        true
                    );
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
        /// Gets all servers in the collection.
        /// </summary>
        /// <returns>
        /// An array of servers in the collection on success or null on failure.
        /// </returns>
        public IAlarmServer[] GetServers()
        {
            return GetServers(_ID);
        }

        /// <summary>
        /// Marks a server in the collection for editing by a client.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be marked for editing.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <param name="IntendedOperation">
        /// The edit operation that the client intends to perform.
        /// </param>
        /// <returns>
        /// The server that was marked for editing or null on failure.
        /// </returns>
        public IAlarmServer EditServer(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception(
                    "The EditServer method call contained invalid parameters: " +
                    "ID must not be empty."
                );
                return null;
            }

            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The EditServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            // only raise if requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditServer(null);
                            return null;
                        }
                    }

                    // An unknown ID, or a server locked by another client, ends at the null event
                    // and return below.
                    if (_Items.ContainsKey(ID))
                    {
                        IAlarmServer Result = _Items[ID];

                        // Only edit if resource is not yet edited by any other client
                        if (Result.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        {
                            // The intended operation is recorded only after the lock is obtained,
                            // so a refused edit leaves the existing intent untouched.
                            Result.EditState.IntendedOperation = IntendedOperation;

                            // Cascade local event accordingly only if
                            // requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditServer(Result);

                            // Return requested object
                            return Result;
                        }
                    }

                    // Cascade local event accordingly only if
                    // requestor has authority to receive info.
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditServer(null);

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "EditServer",
                        new object[]
                        {
                            ID,
                            IntendedOperation,
                            ClientID
                        },
                        true
                    );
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
        /// Marks a server in the collection for editing by a client.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be marked for editing.
        /// </param>
        /// <param name="IntendedOperation">
        /// The edit operation that the client intends to perform.
        /// </param>
        /// <returns>
        /// The server that was marked for editing or null on failure.
        /// </returns>
        public IAlarmServer EditServer(string ID, EditOperationType IntendedOperation)
        {
            return EditServer(ID, IntendedOperation, _ID);
        }
        /// <summary>
        /// Marks a server in the collection for editing by a client.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be marked for editing.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The server that was marked for editing or null on failure.
        /// </returns>
        public IAlarmServer EditServer(string ID, string ClientID)
        {
            // Editing without a stated intent records Undefined as the intended operation.
            return EditServer(ID, EditOperationType.Undefined, ClientID);
        }
        /// <summary>
        /// Marks a server in the collection for editing by a client.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be marked for editing.
        /// </param>
        /// <returns>
        /// The server that was marked for editing or null on failure.
        /// </returns>
        public IAlarmServer EditServer(string ID)
        {
            return EditServer(ID, EditOperationType.Undefined, _ID);
        }

        /// <summary>
        /// Deletes a server from the collection.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be deleted.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The server that was deleted on success or null on failure.
        /// </returns>
        public IAlarmServer DeleteServer(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception(
                    "The DeleteServer method call contained invalid parameters: " +
                    "ID must not be empty."
                );
                return null;
            }

            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The DeleteServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            RaiseOnDeleteServer(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ID))
                    {
                        IAlarmServer Result = _Items[ID];

                        // Only delete if this resource is not currently edited.
                        if (Result.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                        {
                            // The item leaves the collection before its stored copy is deleted. If
                            // Delete throws, it is already gone from memory.
                            _Items.Remove(ID);

                            // PERSISTENCE INTEGRATION
                            // ..............................................
                            if (_ConfigurationFolder != null)
                                _ConfigurationFolder.Delete(ID);

                            // CASCADE LOCAL EVENTS ACCORDINGLY
                            // ..............................................
                            RaiseOnDeleteServer(Result);
                            // The delete event fires before the collection-change event, matching
                            // the order used by AddServer.
                            RaiseOnCollectionChange();

                            // BROADCAST EVENT
                            // We don't broadcast bulk operations, server already broadcast
                            // .................................................
                            if (ClientID == _ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("DeleteServer", Result);

                            return Result;
                        }
                    }

                    RaiseOnDeleteServer(null);

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "DeleteServer",
                        new object[]
                        {
                            ID,
                            ClientID
                        }
                    );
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
        /// Deletes a server from the collection.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be deleted.
        /// </param>
        /// <returns>
        /// The server that was deleted on success or null on failure.
        /// </returns>
        public IAlarmServer DeleteServer(string ID)
        {
            return DeleteServer(ID, _ID);
        }

        /// <summary>
        /// Updates a server in the collection.
        /// </summary>
        /// <param name="ModifiedServer">
        /// The server that shall be updated.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The server that was updated on success or null on failure.
        /// </returns>
        public IAlarmServer UpdateServer(IAlarmServer ModifiedServer, string ClientID)
        {
            if (ModifiedServer == null)
            {
                _LastException = new Exception(
                    "The UpdateServer method call contained invalid parameters: " +
                    "ModifiedServer null reference."
                );
                return null;
            }

            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The UpdateServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            RaiseOnUpdateServer(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ModifiedServer.ID))
                    {
                        IAlarmServer Result = _Items[ModifiedServer.ID];

                        // Only modify if this resource is not edited by any other client
                        if (Result.EditState.ApplyStateChange(ClientID, EditOperationType.Modify))
                        {
                            // The replacement object takes over the cached edit state, so the lock
                            // just applied for Modify carries over. Any EditState the caller put
                            // on ModifiedServer is discarded.
                            ModifiedServer.EditState = Result.EditState;
                            // Result.ID is the same key as ModifiedServer.ID, because Result was
                            // looked up by that ID.
                            _Items[Result.ID] = ModifiedServer;

                            // PERSISTENCE INTEGRATION
                            // ..............................................
                            if (_ConfigurationFolder != null)
                                _ConfigurationFolder.Save(ModifiedServer);

                            // CASCADE LOCAL EVENTS ACCORDINGLY
                            // ..............................................
                            RaiseOnUpdateServer(ModifiedServer);
                            RaiseOnCollectionChange();

                            // BROADCAST EVENT
                            // We don't broadcast bulk operations, server already broadcast
                            // .................................................
                            if (ClientID == _ID && _ServiceStub != null)
                                _ServiceStub.BroadcastFunctionResult("UpdateServer", ModifiedServer);

                            return ModifiedServer;
                        }
                    }

                    RaiseOnUpdateServer(null);

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "UpdateServer",
                        new object[]
                        {
                            ModifiedServer,
                            ClientID
                        }
                    );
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
        /// Updates a server in the collection.
        /// </summary>
        /// <param name="ModifiedServer">
        /// The server that shall be updated.
        /// </param>
        /// <returns>
        /// The server that was updated on success or null on failure.
        /// </returns>
        public IAlarmServer UpdateServer(IAlarmServer ModifiedServer)
        {
            return UpdateServer(ModifiedServer, _ID);
        }

        /// <summary>
        /// Releases a server in the collection from a local edit lock.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be released from a local edit lock.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The server that was released on success or null on failure.
        /// </returns>
        public IAlarmServer ReleaseServer(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception(
                    "The ReleaseServer method call contained invalid parameters: " +
                    "ID must not be empty."
                );
                return null;
            }

            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The ReleaseServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            // only raise if requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseServer(null);
                            return null;
                        }
                    }

                    if (_Items.ContainsKey(ID))
                    {
                        // Releasing goes through ApplyStateChange, so a lock held by another
                        // client is not released by this call.
                        IAlarmServer Result = _Items[ID];

                        // Only release if this resource is not currently edited.
                        if (Result.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                        {
                            // Cascade local event accordingly only if
                            // requestor has authority to receive info.
                            if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseServer(Result);

                            return Result;
                        }
                    }

                    // Cascade local event accordingly only if
                    // requestor has authority to receive info.
                    if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseServer(null);

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "ReleaseServer",
                        new object[]
                        {
                            ID,
                            ClientID
                        },
                        true
                    );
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
        /// Releases a server in the collection from a local edit lock.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be released from a local edit lock.
        /// </param>
        /// <returns>
        /// The server that was released on success or null on failure.
        /// </returns>
        public IAlarmServer ReleaseServer(string ID)
        {
            return ReleaseServer(ID, _ID);
        }

        /// <summary>
        /// Clears all servers from the collection.
        /// </summary>
        /// <param name="ClearanceBehaviour">
        /// The clearance behaviour determining how the client shall proceed when
        /// clearing the collection if one or more servers are currently edited.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// An array of the servers hat were cleared on success or null on failure.
        /// </returns>
        public IAlarmServer[] ClearServers(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The ClearServers method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            RaiseOnClearServers(null);
                            return null;
                        }
                    }

                    // Clearing runs in two passes. First every server is locked with an Edit state
                    // change. Only then are the locked ones removed, so removal never happens
                    // while the collection is being enumerated.
                    List<IAlarmServer> DeleteList = new List<IAlarmServer>();
                    foreach (IAlarmServer iServer in _Items.Values)
                    {
                        // A server counts as deletable only if this client can take the edit lock
                        // on it. A lock held by another client makes ApplyStateChange return
                        // false.
                        if (iServer.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        {
                            DeleteList.Add(iServer);
                        }
                        else if (ClearanceBehaviour == ClearanceBehaviourType.AbortClearanceOnEditState)
                        {
                            // With AbortClearanceOnEditState, the first server locked by someone
                            // else undoes every lock taken so far, and nothing is deleted.
                            // Example: with servers A, B and C, where B is held by another client,
                            // abort returns an empty array. Any other behaviour skips B and
                            // removes A and C.
                            foreach (IAlarmServer iItem in DeleteList)
                            {
                                iItem.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                            }
                            DeleteList.Clear();
                            break;
                        }
                    }

                    // Now doing the removal.
                    foreach (IAlarmServer iServer in DeleteList)
                    {
                        _Items.Remove(iServer.ID);

                        // PERSISTENCE INTEGRATION
                        // ..............................................
                        if (_ConfigurationFolder != null)
                            _ConfigurationFolder.Delete(iServer.ID);
                    }

                    // Cascade local event accordingly.
                    RaiseOnClearServers(DeleteList.ToArray());
                    if (DeleteList.Count > 0) RaiseOnCollectionChange();

                    // BROADCAST EVENT
                    // We don't broadcast bulk operations, server already broadcast
                    // .................................................
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("ClearServers", DeleteList.ToArray());

                    // An aborted or empty clearance returns an empty array, not null. Null only
                    // signals invalid parameters, denied access, a forwarded call or an exception.
                    return DeleteList.ToArray();
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "ClearServers",
                        new object[]
                        {
                            ClearanceBehaviour,
                            ClientID
                        }
                    );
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
        /// Clears all servers from the collection.
        /// </summary>
        /// <param name="ClearanceBehaviour">
        /// The clearance behaviour determining how the client shall proceed when
        /// clearing the collection if one or more servers are currently edited.
        /// </param>
        /// <returns>
        /// An array of the servers hat were cleared on success or null on failure.
        /// </returns>
        public IAlarmServer[] ClearServers(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearServers(ClearanceBehaviour, _ID);
        }
        /// <summary>
        /// Clears all servers from the collection.
        /// </summary>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// An array of the servers hat were cleared on success or null on failure.
        /// </returns>
        public IAlarmServer[] ClearServers(string ClientID)
        {
            // Overloads without a behaviour abort on the first server edited by someone else.
            return ClearServers(ClearanceBehaviourType.AbortClearanceOnEditState, ClientID);
        }
        /// <summary>
        /// Clears all servers from the collection.
        /// </summary>
        /// <returns>
        /// An array of the servers hat were cleared on success or null on failure.
        /// </returns>
        public IAlarmServer[] ClearServers()
        {
            return ClearServers(ClearanceBehaviourType.AbortClearanceOnEditState, _ID);
        }

        /// <summary>
        /// Initializes a server in the collection
        /// and returns the initialized server.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be initialized.
        /// </param>
        /// <param name="HostingProject">
        /// The project hosting the server.
        /// </param>
        /// <param name="LANLocation">
        /// The LAN location to use, for instance 'localhost'.
        /// </param>
        /// <param name="LANPort">
        /// The LAN port to use.
        /// </param>
        /// <param name="WANLocation">
        /// The WAN location to use, for instance 'mydomain.example'.
        /// </param>
        /// <param name="WANPort">
        /// The WAN port to use.
        /// </param>
        /// <param name="MaximumClientCount">
        /// Maximum number of clients that shall be allowed to connect to the server.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The instance of the <see cref="IAlarmServer"/> that was initialized.
        /// </returns>
        public IAlarmServer InitializeServer(
            string ID,
            IBCONProject HostingProject,
            string LANLocation,
            int LANPort,
            string WANLocation,
            int WANPort,
            int MaximumClientCount,
            string ClientID
        )
        {
            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The InitializeServer method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            RaiseOnInitializeServer(null);
                            return null;
                        }
                    }

                    IAlarmServer myServer = null;
                    // An empty ID picks the first item from GetItems() when any exist. It creates
                    // a new server only when the collection is empty.
                    if (ID == "" && _Items.Count > 0)
                    {
                        myServer = GetItems()[0];
                    }
                    else if (_Items.ContainsKey(ID))
                    {
                        myServer = _Items[ID];
                    }
                    else
                    {
                        // The new server is stored under the ID that AlarmServer itself assigns,
                        // so the requested ID is not the key.
                        myServer = new AlarmServer();
                        _Items.Add(myServer.ID, myServer);
                    }
                    myServer.HostingProject = HostingProject;
                    // An empty location or a port of 0 leaves the current value in place.
                    // MaximumClientCount is always overwritten, including with 0.
                    if (!String.IsNullOrEmpty(LANLocation)) myServer.LANLocation = LANLocation;
                    if (LANPort != 0) myServer.LANPort = LANPort;
                    if (!String.IsNullOrEmpty(WANLocation)) myServer.WANLocation = WANLocation;
                    if (WANPort != 0) myServer.WANPort = WANPort;
                    myServer.MaximumClientCount = MaximumClientCount;


                    // CASCADE LOCAL EVENTS ACCORDINGLY
                    // ..............................................
                    RaiseOnInitializeServer(myServer);

                    // BROADCAST EVENT
                    // We don't broadcast bulk operations, server already broadcast
                    // .................................................
                    if (ClientID == _ID && _ServiceStub != null)
                        _ServiceStub.BroadcastFunctionResult("InitializeServer", myServer);

                    return myServer;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "InitializeServer",
                        new object[]
                        {
                            ID, HostingProject, LANLocation, LANPort, WANLocation, WANPort, MaximumClientCount, ClientID
                        }
                    );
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
        /// Initializes a server in the collection
        /// and returns the initialized server.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be initialized.
        /// </param>
        /// <param name="HostingProject">
        /// The project hosting the server.
        /// </param>
        /// <param name="LANLocation">
        /// The LAN location to use, for instance 'localhost'.
        /// </param>
        /// <param name="LANPort">
        /// The LAN port to use.
        /// </param>
        /// <param name="WANLocation">
        /// The WAN location to use, for instance 'mydomain.example'.
        /// </param>
        /// <param name="WANPort">
        /// The WAN port to use.
        /// </param>
        /// <param name="MaximumClientCount">
        /// Maximum number of clients that shall be allowed to connect to the server.
        /// </param>
        /// <returns>
        /// The instance of the <see cref="IAlarmServer"/> that was initialized.
        /// </returns>
        public IAlarmServer InitializeServer(
            string ID,
            IBCONProject HostingProject,
            string LANLocation,
            int LANPort,
            string WANLocation,
            int WANPort,
            int MaximumClientCount
        )
        {
            return InitializeServer(ID, HostingProject, LANLocation, LANPort, WANLocation, WANPort, MaximumClientCount, _ID);
        }

        /// <summary>
        /// Sets the server state of a <see cref="AlarmServer"/> instance, identified
        /// by the called parameter <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be set in the specified state.
        /// </param>
        /// <param name="ServerState">
        /// The value of type <see cref="ServerStateType"/> that determins the new server state.
        /// </param>
        /// <param name="Context">
        /// The VALTABEX formatted configuration context to use giving additional server information.
        /// </param>
        /// <param name="ClientID">
        /// The ID of the requesting client.
        /// </param>
        /// <returns>
        /// The instance of the <see cref="IAlarmServer"/> whose state has changed.
        /// </returns>
        public IAlarmServer SetServerState(
            string ID,
            ServerStateType ServerState,
            string Context,
            string ClientID
        )
        {
            if (ClientID == "")
            {
                _LastException = new Exception(
                    "The SetServerState method call contained invalid parameters: " +
                    "ClientID must not be empty."
                );
                return null;
            }

            try
            {
                // FORWARD THIS FUNCTION CALL IF MARKED
                // ..........................................................
                if (_ServiceProxy == null)
                {
                    // ACCESS MANAGEMENT INTEGRATION
                    // ..............................................
                    if (_AccessManager != null)
                    {
                        if (!_AccessManager.ValidateAccess<IAlarmServer>(this, ClientID, AccessPermissionType.Write))
                        {
                            _LastException = new Exception(
                                "The requesting client/operator does not " +
                                "have sufficient rights to execute a " +
                                "writing access."
                            );
                            RaiseOnInitializeServer(null);
                            return null;
                        }
                    }

                    // State changes only run for this instance's own ID. A request from any other
                    // client falls through to the null event below, even when the server exists.
                    if (ClientID == _ID && _Items.ContainsKey(ID))
                    {
                        // The cached item must be the concrete AlarmServer, because Start and Stop
                        // are called on that type. If the cast yields null, the next line throws,
                        // and the catch block rethrows it.
                        AlarmServer myServer = _Items[ID] as AlarmServer;

                        // Only if the state shall be changes.
                        if (myServer.ServerState != ServerState)
                        {
                            // Only Started and Stopped lead to an action. Any other requested
                            // state, or a server already in the requested state, still raises the
                            // event and broadcasts the unchanged server.
                            switch (ServerState)
                            {
                                case ServerStateType.Started:
                                    myServer.Start(Context);
                                    break;
                                case ServerStateType.Stopped:
                                    myServer.Stop();
                                    break;
                            }
                        }

                        // CASCADE LOCAL EVENTS ACCORDINGLY
                        // ..............................................
                        RaiseOnSetServerState(myServer);

                        // BROADCAST EVENT
                        // .................................................
                        if (_ServiceStub != null)
                            _ServiceStub.BroadcastFunctionResult("SetServerState", myServer);

                        return myServer;
                    }

                    RaiseOnSetServerState(null);

                    return null;
                }
                else
                {
                    _ServiceProxy.ForwardFunctionCall(
                        "SetServerState",
                        new object[]
                        {
                            ID, ServerState, Context, ClientID
                        }
                    );
                    return null;
                }
            }
            catch (Exception e)
            {
                _LastException = e;
                // This method rethrows after recording the exception, unlike the other service
                // methods, which return null. Callers of SetServerState must be ready to catch.
                throw e;
            }
        }
        /// <summary>
        /// Sets the server state of a <see cref="AlarmServer"/> instance, identified
        /// by the called parameter <paramref name="ID"/>.
        /// </summary>
        /// <param name="ID">
        /// The ID of the server that shall be set in the specified state.
        /// </param>
        /// <param name="ServerState">
        /// The value of type <see cref="ServerStateType"/> that determins the new server state.
        /// </param>
        /// <param name="Context">
        /// The VALTABEX formatted configuration context to use giving additional server information.
        /// </param>
        /// <returns>
        /// The instance of the <see cref="IAlarmServer"/> whose state has changed.
        /// </returns>
        public IAlarmServer SetServerState(
            string ID,
            ServerStateType ServerState,
            string Context
        )
        {
            return SetServerState(ID, ServerState, Context, _ID);
        }
        #endregion
        //-----------------------------------------------------------------------------
    }
}
