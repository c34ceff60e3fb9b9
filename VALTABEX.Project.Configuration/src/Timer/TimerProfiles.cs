/*
 * Keeps a collection of timer profiles keyed by ID and lets clients add, read, lock for editing,
 * update, release, delete and clear them. Each operation method either runs locally when
 * _ServiceProxy is null, or hands the call to _ServiceProxy.ForwardFunctionCall and returns null
 * at once; reads also run locally while _MaintainClientCache is set. A local run validates
 * arguments and, when _AccessManager is set, checks the caller's rights. It then changes _Items
 * and the profile's EditState, persists through _ConfigurationFolder, raises the matching event
 * and, for calls made under this instance's own _ID, broadcasts the result through _ServiceStub.
 * The Raise methods also update _Items when _MaintainClientCache is set, before notifying
 * subscribers. The operation methods report failure by returning null and storing the exception in
 * _LastException, not by throwing.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Timer;
using System.Runtime.Serialization;

namespace VALTABEX.Project.Configuration.Timer
{
    /// <summary>
    /// Serialized state is handled by the base class's GetObjectData and deserialization
    /// constructor, which this class only forwards to.
    /// </summary>
    [Serializable]
    public class TimerProfiles : ConfigurationCollection<ITimerProfile>, ITimerProfiles
    {
        /// <summary>
        /// Only sets the default _MulticastAddress, a host:port string; every other field keeps
        /// whatever the base constructor gives it.
        /// </summary>
        public TimerProfiles()
        {
            _MulticastAddress = "225.5.5.12:80";
        }
        /// <summary>
        /// Deserialization constructor; restoring the collection is left to the base constructor.
        /// </summary>
        internal TimerProfiles(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try { }
            catch (Exception e) { DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning); }
        }
        /// <summary>
        /// Adds no fields of its own to FieldData; if this class gains serialized state, it must be
        /// written here and read back in the constructor above.
        /// </summary>
        public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
        }
        #region TimerProfiles event handling
        /// <summary>
        /// Each event below is paired with a Raise method that first updates the local _Items cache
        /// when _MaintainClientCache is true, then notifies subscribers. A null profile argument
        /// means the operation failed, so the cache is left alone but the event still fires with a
        /// null payload.
        /// </summary>
        public new event TimerProfilesEvent OnAddProfile;
        public void RaiseOnAddProfile(ITimerProfile AddedProfile)
        {
            // Cache failures are stored in _LastException instead of thrown, so the event below
            // still fires.
            if (_MaintainClientCache && AddedProfile != null)
            {
                try { _Items.Add(AddedProfile.ID, AddedProfile); }
                catch (Exception e) { _LastException = e; }
            }
            // Copying the delegate to a local first means a subscriber removing itself between the
            // null check and the call cannot cause a null invocation; the same pattern is used by
            // every Raise method.
            TimerProfilesEvent OnAddProfile = this.OnAddProfile;
            if (OnAddProfile != null) OnAddProfile(this, new TimerProfilesEventArgs(AddedProfile));
        }

        public new event TimerProfilesEvent OnDeleteProfile;
        public void RaiseOnDeleteProfile(ITimerProfile DeletedProfile)
        {
            if (_MaintainClientCache && DeletedProfile != null)
            {
                // Removes only if cached, so a delete for a profile this client never loaded
                // leaves the cache untouched.
                try { if (_Items.ContainsKey(DeletedProfile.ID)) _Items.Remove(DeletedProfile.ID); }
                catch (Exception e) { _LastException = e; }
            }
            TimerProfilesEvent OnDeleteProfile = this.OnDeleteProfile;
            if (OnDeleteProfile != null) OnDeleteProfile(this, new TimerProfilesEventArgs(DeletedProfile));
        }

        public new event TimerProfilesEvent OnEditProfile;
        public void RaiseOnEditProfile(ITimerProfile EditedProfile)
        {
            if (_MaintainClientCache && EditedProfile != null)
            {
                // Only the EditState is copied onto the cached instance; its other values stay as
                // they were.
                try { _Items[EditedProfile.ID].EditState = EditedProfile.EditState; }
                catch (Exception e) { _LastException = e; }
            }
            TimerProfilesEvent OnEditProfile = this.OnEditProfile;
            if (OnEditProfile != null) OnEditProfile(this, new TimerProfilesEventArgs(EditedProfile));
        }

        public new event TimerProfilesEvent OnGetProfile;
        public void RaiseOnGetProfile(ITimerProfile GotProfile)
        {
            if (_MaintainClientCache && GotProfile != null)
            {
                // Upsert: a known ID gets the newly received instance in place of the old one, and
                // an unknown ID is added.
                if (_Items.ContainsKey(GotProfile.ID))
                {
                    _Items[GotProfile.ID] = GotProfile;
                }
                else
                {
                    _Items.Add(GotProfile.ID, GotProfile);
                }
            }
            TimerProfilesEvent OnGetProfile = this.OnGetProfile;
            if (OnGetProfile != null) OnGetProfile(this, new TimerProfilesEventArgs(GotProfile));
        }

        public new event TimerProfilesEvent OnGetProfiles;
        public void RaiseOnGetProfiles(ITimerProfile[] GotProfiles)
        {
            // A null or empty array skips the cache but still raises the event.
            if (_MaintainClientCache && GotProfiles != null && GotProfiles.Length > 0)
            {
                foreach (ITimerProfile Profile in GotProfiles)
                {
                    // Each entry has its own try, so a bad entry such as a null element, whose ID
                    // read throws, is recorded in _LastException and the remaining entries are
                    // still cached.
                    try
                    {
                        if (_Items.ContainsKey(Profile.ID))
                        {
                            _Items[Profile.ID] = Profile;
                        }
                        else
                        {
                            _Items.Add(Profile.ID, Profile);
                        }
                    }
                    catch (Exception e) { _LastException = e; }
                }
            }
            TimerProfilesEvent OnGetProfiles = this.OnGetProfiles;
            if (OnGetProfiles != null) OnGetProfiles(this, new TimerProfilesEventArgs(GotProfiles));
        }

        public new event TimerProfilesEvent OnReleaseProfile;
        public void RaiseOnReleaseProfile(ITimerProfile ReleasedProfile)
        {
            if (_MaintainClientCache && ReleasedProfile != null)
            {
                // As with edits, only the lock state is copied onto the cached instance.
                try { _Items[ReleasedProfile.ID].EditState = ReleasedProfile.EditState; }
                catch (Exception e) { _LastException = e; }
            }
            TimerProfilesEvent OnReleaseProfile = this.OnReleaseProfile;
            if (OnReleaseProfile != null) OnReleaseProfile(this, new TimerProfilesEventArgs(ReleasedProfile));
        }

        public new event TimerProfilesEvent OnUpdateProfile;
        public void RaiseOnUpdateProfile(ITimerProfile UpdatedProfile)
        {
            if (_MaintainClientCache && UpdatedProfile != null)
            {
                // Only replaces a profile already in the cache; an update for an unknown ID never
                // adds one.
                try { if (_Items.ContainsKey(UpdatedProfile.ID)) _Items[UpdatedProfile.ID] = UpdatedProfile; }
                catch (Exception e) { _LastException = e; }
            }
            TimerProfilesEvent OnUpdateProfile = this.OnUpdateProfile;
            if (OnUpdateProfile != null) OnUpdateProfile(this, new TimerProfilesEventArgs(UpdatedProfile));
        }

        public new event TimerProfilesEvent OnClearProfiles;
        public void RaiseOnClearProfiles(ITimerProfile[] ClearedProfiles)
        {
            if (_MaintainClientCache && ClearedProfiles != null && ClearedProfiles.Length > 0)
            {
                // One try covers the whole loop, so an exception on one entry stops removal of the
                // entries after it, while entries before it stay removed.
                try
                {
                    foreach (ITimerProfile Profile in ClearedProfiles)
                    {
                        if (_Items.ContainsKey(Profile.ID)) _Items.Remove(Profile.ID);
                    }
                }
                catch (Exception e) { _LastException = e; }
            }
            TimerProfilesEvent OnClearProfiles = this.OnClearProfiles;
            if (OnClearProfiles != null) OnClearProfiles(this, new TimerProfilesEventArgs(ClearedProfiles));
        }
        #endregion
        /// <summary>
        /// Creates a profile. Only an empty ClientID is rejected here; a null ClientID is not
        /// caught by this check.
        /// </summary>
        public ITimerProfile AddProfile(ITimerProfile NewProfile, string ClientID)
        {
            if (NewProfile == null)
            {
                _LastException = new Exception("The AddProfile method call contained invalid parameters: " +
                    "NewProfile null reference.");
                // Invalid arguments return null without raising any event, whereas a denied access
                // below does raise one; the same holds in every operation method.
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The AddProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    // No proxy means this instance performs the add itself. Otherwise the call is
                    // forwarded and null returned at once, so a null result from a proxied
                    // instance does not signal failure.
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                // Write denials notify subscribers whatever the ClientID. The
                                // read, edit and release methods notify only for their own _ID or
                                // when _RaiseClientInfoEvents is set.
                                RaiseOnAddProfile(null);
                                return null;
                            }
                        }
                        // The profile enters _Items before it is saved, so if Save throws, the
                        // profile stays in memory, the catch returns null and no add event fires.
                        _Items.Add(NewProfile.ID, NewProfile);
                        if (_ConfigurationFolder != null) _ConfigurationFolder.Save(NewProfile);
                        RaiseOnAddProfile(NewProfile);
                        RaiseOnCollectionChange();
                        // Only calls made under this instance's own _ID are broadcast; a call made
                        // on behalf of another client ID is not broadcast from here.
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddProfile", NewProfile);
                        return NewProfile;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("AddProfile", new object[] { NewProfile, ClientID });
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        /// <summary>
        /// Acts as this instance's own client, so a successful local add is also broadcast when
        /// _ServiceStub is set.
        /// </summary>
        public ITimerProfile AddProfile(ITimerProfile NewProfile)
        {
            return AddProfile(NewProfile, _ID);
        }
        /// <summary>
        /// Looks up one profile by ID on behalf of ClientID.
        /// </summary>
        public ITimerProfile GetProfile(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The GetProfile method call contained invalid parameters: " +
                    "ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The GetProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    // Reads are answered locally on the authoritative side and also on a client
                    // that keeps a cache, so such a client reads from its own _Items without
                    // forwarding.
                    if (_ServiceProxy == null || _MaintainClientCache)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Read))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a reading access.");
                                // Read results are announced only for this instance's own calls or
                                // when _RaiseClientInfoEvents is set, so reads on behalf of other
                                // clients otherwise raise no event.
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProfile(null);
                                return null;
                            }
                        }
                        // A missing ID is not an error: it yields null without setting
                        // _LastException, and subscribers receive the null.
                        ITimerProfile GotProfile = (_Items.ContainsKey(ID) ? _Items[ID] : null);
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProfile(GotProfile);
                        return GotProfile;
                    }
                    else
                    {
                        // The extra true argument is passed only on the forwarded read, edit and
                        // release calls, not on add, delete, update or clear.
                        _ServiceProxy.ForwardFunctionCall("GetProfile", new object[] { ID, ClientID }, true);
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile GetProfile(string ID)
        {
            return GetProfile(ID, _ID);
        }
        /// <summary>
        /// Returns the stored profiles whose IDs are listed, in list order; an empty ID array
        /// selects ItemArray, that is every profile.
        /// </summary>
        public ITimerProfile[] GetProfiles(string[] ProfileIDs, string ClientID)
        {
            if (ProfileIDs == null)
            {
                _LastException = new Exception("The GetProfiles method call contained invalid parameters: " +
                    "ProfileIDs null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The GetProfiles method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null || _MaintainClientCache)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Read))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a reading access.");
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProfiles(null);
                                return null;
                            }
                        }
                        ITimerProfile[] GotProfiles;
                        // Example: with only "a" stored, the IDs {"a","x","a"} give {a, a},
                        // because unknown IDs are skipped silently and duplicates are repeated.
                        if (ProfileIDs.Length > 0)
                        {
                            List<ITimerProfile> GotProfileList = new List<ITimerProfile>();
                            foreach (string ID in ProfileIDs)
                                if (_Items.ContainsKey(ID)) GotProfileList.Add(_Items[ID]);
                            GotProfiles = GotProfileList.ToArray();
                        }
                        else GotProfiles = ItemArray;
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetProfiles(GotProfiles);
                        return GotProfiles;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("GetProfiles", new object[] { ProfileIDs, ClientID }, true);
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile[] GetProfiles(string[] ProfileIDs)
        {
            return GetProfiles(ProfileIDs, _ID);
        }
        /// <summary>
        /// The string here is a client ID, not a profile ID: this overload returns every profile,
        /// read on behalf of that client.
        /// </summary>
        public ITimerProfile[] GetProfiles(string ClientID)
        {
            return GetProfiles(new string[] { }, ClientID);
        }
        public ITimerProfile[] GetProfiles()
        {
            return GetProfiles(new string[] { }, _ID);
        }
        /// <summary>
        /// Takes a profile's edit state for ClientID through its EditState and records
        /// IntendedOperation on it.
        /// </summary>
        public ITimerProfile EditProfile(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The EditProfile method call contained invalid parameters: " +
                    "ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The EditProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProfile(null);
                                return null;
                            }
                        }
                        if (_Items.ContainsKey(ID))
                        {
                            ITimerProfile EditProfile = _Items[ID];
                            // ApplyStateChange decides whether ClientID may take the edit state;
                            // only when it agrees is IntendedOperation written, so a refused
                            // request never writes it.
                            if (EditProfile.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                            {
                                EditProfile.EditState.IntendedOperation = IntendedOperation;
                                // Taking the edit state is not saved to the configuration folder
                                // and causes no collection change or broadcast.
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProfile(EditProfile);
                                return EditProfile;
                            }
                        }
                        // A missing ID and a refused edit both end here with null and no
                        // _LastException set, so the return value cannot tell them apart.
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditProfile(null);
                        return null;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("EditProfile", new object[] { ID, IntendedOperation, ClientID }, true);
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile EditProfile(string ID, EditOperationType IntendedOperation)
        {
            return EditProfile(ID, IntendedOperation, _ID);
        }
        /// <summary>
        /// Without an intended operation, EditOperationType.Unspecified is recorded.
        /// </summary>
        public ITimerProfile EditProfile(string ID, string ClientID)
        {
            return EditProfile(ID, EditOperationType.Unspecified, ClientID);
        }
        public ITimerProfile EditProfile(string ID)
        {
            return EditProfile(ID, EditOperationType.Unspecified, _ID);
        }
        /// <summary>
        /// Deletes a profile only if its EditState allows ClientID a Delete change.
        /// </summary>
        public ITimerProfile DeleteProfile(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The DeleteProfile method call contained invalid parameters: " +
                    "ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The DeleteProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                RaiseOnDeleteProfile(null);
                                return null;
                            }
                        }
                        if (_Items.ContainsKey(ID))
                        {
                            ITimerProfile DeletedProfile = _Items[ID];
                            // The profile leaves _Items before the configuration folder, so if
                            // Delete throws, it is gone from memory, the catch returns null and no
                            // delete event fires.
                            if (DeletedProfile.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                            {
                                _Items.Remove(ID);
                                if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ID);
                                RaiseOnDeleteProfile(DeletedProfile);
                                RaiseOnCollectionChange();
                                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteProfile", DeletedProfile);
                                return DeletedProfile;
                            }
                        }
                        // Both a missing ID and a refused delete raise the event with null,
                        // whatever the ClientID.
                        RaiseOnDeleteProfile(null);
                        return null;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("DeleteProfile", new object[] { ID, ClientID });
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile DeleteProfile(string ID)
        {
            return DeleteProfile(ID, _ID);
        }
        /// <summary>
        /// Replaces a stored profile with ModifiedProfile, matched by ID, if the stored profile's
        /// EditState allows ClientID an Update change.
        /// </summary>
        public ITimerProfile UpdateProfile(ITimerProfile ModifiedProfile, string ClientID)
        {
            if (ModifiedProfile == null)
            {
                _LastException = new Exception("The UpdateProfile method call contained invalid parameters: " +
                    "ModifiedProfile null reference.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The UpdateProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                RaiseOnUpdateProfile(null);
                                return null;
                            }
                        }
                        if (_Items.ContainsKey(ModifiedProfile.ID))
                        {
                            ITimerProfile ExistingProfile = _Items[ModifiedProfile.ID];
                            if (ExistingProfile.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
                            {
                                // The incoming instance is given the stored profile's EditState,
                                // so the lock held on the stored profile carries over instead of
                                // whatever state the caller sent.
                                ModifiedProfile.EditState = ExistingProfile.EditState;
                                // Keyed by the existing ID, which equals ModifiedProfile.ID
                                // because that is the key that was found.
                                _Items[ExistingProfile.ID] = ModifiedProfile;
                                if (_ConfigurationFolder != null) _ConfigurationFolder.Save(ModifiedProfile);
                                RaiseOnUpdateProfile(ModifiedProfile);
                                RaiseOnCollectionChange();
                                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateProfile", ModifiedProfile);
                                return ModifiedProfile;
                            }
                        }
                        RaiseOnUpdateProfile(null);
                        return null;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("UpdateProfile", new object[] { ModifiedProfile, ClientID });
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile UpdateProfile(ITimerProfile ModifiedProfile)
        {
            return UpdateProfile(ModifiedProfile, _ID);
        }
        /// <summary>
        /// Gives up ClientID's edit state on a profile. Nothing is saved and no collection change
        /// or broadcast follows; only the event, gated like reads, reports it.
        /// </summary>
        public ITimerProfile ReleaseProfile(string ID, string ClientID)
        {
            if (ID == "")
            {
                _LastException = new Exception("The ReleaseProfile method call contained invalid parameters: " +
                    "ID must not be empty.");
                return null;
            }
            else if (ClientID == "")
            {
                _LastException = new Exception("The ReleaseProfile method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProfile(null);
                                return null;
                            }
                        }
                        if (_Items.ContainsKey(ID))
                        {
                            ITimerProfile ReleasedProfile = _Items[ID];
                            if (ReleasedProfile.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                            {
                                if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProfile(ReleasedProfile);
                                return ReleasedProfile;
                            }
                        }
                        if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseProfile(null);
                        return null;
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("ReleaseProfile", new object[] { ID, ClientID }, true);
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile ReleaseProfile(string ID)
        {
            return ReleaseProfile(ID, _ID);
        }
        /// <summary>
        /// Removes every profile whose edit state ClientID can take, with ClearanceBehaviour
        /// deciding what a single refusal does.
        /// </summary>
        public ITimerProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if (ClientID == "")
            {
                _LastException = new Exception("The ClearProfiles method call contained invalid parameters: " +
                    "ClientID must not be empty.");
                return null;
            }
            else try
                {
                    if (_ServiceProxy == null)
                    {
                        if (_AccessManager != null)
                        {
                            if (!_AccessManager.ValidateAccess<ITimerProfile>(this, ClientID, AccessPermissionType.Write))
                            {
                                _LastException = new Exception("The requesting client/operator does not have sufficient " +
                                    "rights to execute a writing access.");
                                RaiseOnClearProfiles(null);
                                return null;
                            }
                        }
                        List<ITimerProfile> ClearedProfileList = new List<ITimerProfile>();
                        // Each profile is claimed with an Edit change before any is removed.
                        // Example: with A, B, C and B held by another client, Cancel claims A, is
                        // refused on B, releases A, removes nothing and returns an empty array.
                        // Any other behaviour claims A and C, removes those two and leaves B.
                        foreach (ITimerProfile Profile in _Items.Values)
                            if (Profile.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                                ClearedProfileList.Add(Profile);
                            else if (ClearanceBehaviour == ClearanceBehaviourType.Cancel)
                            {
                                // On a refusal under Cancel, each profile claimed so far gets a
                                // Release change and the list is emptied, so nothing is removed;
                                // later profiles are never tried.
                                foreach (ITimerProfile ClearedProfile in ClearedProfileList)
                                    ClearedProfile.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                                ClearedProfileList.Clear();
                                break;
                            }
                        // The first loop enumerates _Items.Values, so removal waits for this
                        // separate loop.
                        foreach (ITimerProfile Profile in ClearedProfileList)
                        {
                            _Items.Remove(Profile.ID);
                            if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(Profile.ID);
                        }
                        // The event fires even when the list is empty, for example after a Cancel.
                        // RaiseOnCollectionChange is called only when profiles were removed.
                        RaiseOnClearProfiles(ClearedProfileList.ToArray());
                        if (ClearedProfileList.Count > 0) RaiseOnCollectionChange();
                        // The broadcast also goes out when nothing was cleared, carrying an empty
                        // array.
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("ClearProfiles", ClearedProfileList.ToArray());
                        return ClearedProfileList.ToArray();
                    }
                    else
                    {
                        _ServiceProxy.ForwardFunctionCall("ClearProfiles", new object[] { ClearanceBehaviour, ClientID });
                        return null;
                    }
                }
                catch (Exception e) { _LastException = e; return null; }
        }
        public ITimerProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearProfiles(ClearanceBehaviour, _ID);
        }
        /// <summary>
        /// Defaults to Cancel, so clearing is all-or-nothing unless a behaviour is given.
        /// </summary>
        public ITimerProfile[] ClearProfiles(string ClientID)
        {
            return ClearProfiles(ClearanceBehaviourType.Cancel, ClientID);
        }
        public ITimerProfile[] ClearProfiles()
        {
            return ClearProfiles(ClearanceBehaviourType.Cancel, _ID);
        }
    }
}
