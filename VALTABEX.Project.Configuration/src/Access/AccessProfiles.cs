/*
 * Keeps a keyed collection of access profiles, with add, read, edit-lock, update, release, delete
 * and clear operations that run locally or are passed on to a service proxy. Every public
 * operation follows the same path: reject empty arguments, and if there is no proxy, check rights
 * through the access manager, change _Items and the configuration folder, then raise the matching
 * event. When the caller is this instance's own ID, a service stub broadcasts the result. Failures
 * are never thrown to the caller; they are stored in _LastException and signalled by a null
 * return. When a client cache is kept, the Raise methods copy reported changes into _Items before
 * firing their events, so remote results can keep the local copy in step.
 */
using System;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Access
{
	/// <summary>
	/// Serializable collection of IAccessProfile entries keyed by profile ID; storage, the proxy,
	/// stub, access manager and the flags used below all come from ConfigurationCollection.
	/// </summary>
	[Serializable]
	public class AccessProfiles
    : ConfigurationCollection<IAccessProfile>, IAccessProfiles
	{
		/// <summary>
		/// A new collection starts with a fixed default multicast address in the inherited
		/// _MulticastAddress field.
		/// </summary>
		public AccessProfiles()
		{
			this._MulticastAddress="225.5.5.2:80";
		}

    /// <summary>
    /// Deserialization constructor; the base constructor restores all inherited state, and this
    /// class reads no fields of its own.
    /// </summary>
    internal AccessProfiles(SerializationInfo FieldData, StreamingContext Context)
      : base(FieldData, Context)
        {
            try
            {
            }
            catch(Exception e)
            {
              // A failure is logged as a warning and not rethrown, so deserialization still
              // completes with whatever the base restored.
              DebugEngine.CreateLogEntry("Error while deserializing object of type "+this.GetType().FullName+", .NET exception raised: "+e.Message,System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Adds nothing beyond the base data, matching the constructor above, which reads nothing
        /// extra.
        /// </summary>
        public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData,Context);
        }

    #region Definitionen
		public event AccessProfilesEvent OnAddProfile;
		/// <summary>
		/// When the client cache is on, inserts the added profile into _Items before notifying. A
		/// duplicate ID makes Dictionary.Add throw, which is caught into _LastException so the
		/// event still fires. A null profile skips the cache step but is still passed to handlers,
		/// which is how the denied case in AddProfile is reported.
		/// </summary>
		public void RaiseOnAddProfile(IAccessProfile AddedProfile)
		{
			if(this._MaintainClientCache && AddedProfile!=null)
				try
				{
					this._Items.Add(AddedProfile.ID,AddedProfile);
				}
				catch(Exception e)
				{
					this._LastException=e;
				}

			if(this.OnAddProfile!=null)
				this.OnAddProfile(this,new AccessProfilesEventArgs(AddedProfile));

        }

    public event AccessProfilesEvent OnDeleteProfile;
		/// <summary>
		/// Removes the profile from the cache only if its ID is present, so reporting an unknown
		/// profile changes nothing; handlers are notified either way.
		/// </summary>
		public void RaiseOnDeleteProfile(IAccessProfile DeletedProfile)
		{
			if(this._MaintainClientCache && DeletedProfile!=null)
				try
				{
            if(this._Items.ContainsKey(DeletedProfile.ID))
					    this._Items.Remove(DeletedProfile.ID);
				}
				catch(Exception e)
				{
					this._LastException=e;
				}

			if(this.OnDeleteProfile!=null)
				this.OnDeleteProfile(this,new AccessProfilesEventArgs(DeletedProfile));
        }

    public event AccessProfilesEvent OnEditProfile;
		/// <summary>
		/// Copies only the EditState onto the cached entry and leaves its other data alone. If the
		/// ID is not cached, the indexer throws KeyNotFoundException, which is kept in
		/// _LastException.
		/// </summary>
		public void RaiseOnEditProfile(IAccessProfile EditedProfile)
		{
			if(this._MaintainClientCache && EditedProfile!=null)
				try
				{
					this._Items[EditedProfile.ID].EditState=EditedProfile.EditState;
				}
				catch(Exception e)
				{
					this._LastException=e;
				}

			if(this.OnEditProfile!=null)
				this.OnEditProfile(this,new AccessProfilesEventArgs(EditedProfile));
        }

    public event AccessProfilesEvent OnGetProfile;
        /// <summary>
        /// Inserts or overwrites the cached entry by ID. Unlike the other Raise methods this one
        /// has no try block, so an exception here reaches the calling method's own catch.
        /// </summary>
        public void RaiseOnGetProfile(IAccessProfile GotProfile)
		{
			if(this._MaintainClientCache && GotProfile!=null)
				if(this._Items.ContainsKey(GotProfile.ID))
				{
					this._Items[GotProfile.ID]=GotProfile;
				}
				else
				{
					this._Items.Add(GotProfile.ID,GotProfile);
				}

			if(this.OnGetProfile!=null)
				this.OnGetProfile(this,new AccessProfilesEventArgs(GotProfile));
        }

    public event AccessProfilesEvent OnGetProfiles;
        /// <summary>
        /// Inserts or overwrites each returned profile. A failure on one element is recorded and
        /// the loop goes on to the next, so one bad entry does not stop the rest from being cached.
        /// A null or empty array skips the cache step, but the event is still raised.
        /// </summary>
        public void RaiseOnGetProfiles(IAccessProfile[] GotProfiles)
		{
			if(this._MaintainClientCache && GotProfiles!=null && GotProfiles.Length>0)
				foreach(IAccessProfile cAccessProfile in GotProfiles)
                    try
                    {
                        if(this._Items.ContainsKey(cAccessProfile.ID))
                        {
                            this._Items[cAccessProfile.ID]=cAccessProfile;
                        }
                        else
                        {
                            this._Items.Add(cAccessProfile.ID,cAccessProfile);
                        }
                    }
                    catch(Exception e)
                    {
                      this._LastException=e;
                    }
            if(this.OnGetProfiles!=null)
				this.OnGetProfiles(this,new AccessProfilesEventArgs(GotProfiles));
        }

    public event AccessProfilesEvent OnReleaseProfile;
		/// <summary>
		/// Like RaiseOnEditProfile, it copies only the EditState, so a released lock shows in the
		/// cached entry without replacing the object.
		/// </summary>
		public void RaiseOnReleaseProfile(IAccessProfile ReleasedProfile)
		{
			if(this._MaintainClientCache && ReleasedProfile!=null)
				try{this._Items[ReleasedProfile.ID].EditState=ReleasedProfile.EditState;}catch(Exception e){this._LastException=e;}

			if(this.OnReleaseProfile!=null)
				this.OnReleaseProfile(this,new AccessProfilesEventArgs(ReleasedProfile));
        }

    public event AccessProfilesEvent OnUpdateProfile;
        /// <summary>
        /// Replaces a cached entry only when its ID is already present. An update for an uncached
        /// profile is not added, in contrast to RaiseOnGetProfile.
        /// </summary>
        public void RaiseOnUpdateProfile(IAccessProfile UpdatedProfile)
		{
			if(this._MaintainClientCache && UpdatedProfile!=null)
				try{
        if(this._Items.ContainsKey(UpdatedProfile.ID))
					    this._Items[UpdatedProfile.ID]=UpdatedProfile;
          }
          catch(Exception e)
          {
					this._LastException=e;
          }

			if(this.OnUpdateProfile!=null)
				this.OnUpdateProfile(this,new AccessProfilesEventArgs(UpdatedProfile));
        }

    public event AccessProfilesEvent OnClearProfiles;
		/// <summary>
		/// Removes each cleared ID from the cache inside a single try. An exception partway through
		/// leaves the IDs after that point in the cache.
		/// </summary>
		public void RaiseOnClearProfiles(IAccessProfile[] ClearedProfiles)
		{
			if(this._MaintainClientCache && ClearedProfiles!=null && ClearedProfiles.Length>0)
				try{foreach(IAccessProfile cAccessProfile in ClearedProfiles)
            if(this._Items.ContainsKey(cAccessProfile.ID))
					    this._Items.Remove(cAccessProfile.ID);
        }catch(Exception e){this._LastException=e;}

			if(this.OnClearProfiles!=null)
				this.OnClearProfiles(this,new AccessProfilesEventArgs(ClearedProfiles));
        }

    #endregion

    #region Funktionen

        #region AddProfile

        /// <summary>
        /// Adds a profile locally, or forwards the call when a service proxy exists. The local path
        /// checks write rights, inserts into _Items, saves through the configuration folder if
        /// there is one, raises the add and collection-change events, and broadcasts only for calls
        /// made under this instance's own ID. A forwarded call always returns null, so callers must
        /// use the events to see the result.
        /// </summary>
        public IAccessProfile AddProfile(IAccessProfile NewProfile,string ClientID)
		    {
            if(NewProfile==null)
            {
              // Invalid arguments are reported through _LastException and a null return, not by
              // throwing.
              this._LastException=new Exception("The AddProfile method call contained invalid parameters: NewProfile null reference.");
              return null;
            }

            if(ClientID=="")
            {
              this._LastException=new Exception("The AddProfile method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
              // check igf local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
              if(this._ServiceProxy==null)
              {
                if(this._AccessManager!=null)
                  if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                  {
                    this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                    // The null profile tells handlers that the add was refused; the cache step in
                    // RaiseOnAddProfile ignores null.
                    this.RaiseOnAddProfile(null);
                    return null;
                  }

                // Dictionary.Add throws for a duplicate ID, and the outer catch turns that into a
                // null return. Because it throws before the save, a duplicate is never written to
                // the folder.
                this._Items.Add(NewProfile.ID,NewProfile);
                // Aktualisierung der Ansicht (Über das Events Konzept)
                  if(this._ConfigurationFolder!=null)
                    this._ConfigurationFolder.Save(NewProfile);
                  this.RaiseOnAddProfile(NewProfile);
                  this.RaiseOnCollectionChange();
                  // Only calls made under this instance's own ID are broadcast through the stub. A
                  // call made for another client ID is not broadcast again from here.
                  if(ClientID==this._ID)
                    if(this._ServiceStub!=null)
                      this._ServiceStub.BroadcastFunctionResult("AddProfile",NewProfile);
                return NewProfile;
              }

              // Writes go to the proxy whenever one is set, even if a client cache is kept, so the
              // cache only changes through the Raise methods.
              this._ServiceProxy.ForwardFunctionCall("AddProfile",new object[]{NewProfile,ClientID});
              return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        /// <summary>
        /// Convenience overload that acts as this instance itself, which also enables the
        /// broadcast.
        /// </summary>
        public IAccessProfile AddProfile(IAccessProfile NewProfile)
        {return this.AddProfile(NewProfile,this._ID);}


        #endregion

        #region GetProfile

        /// <summary>
        /// Reads a single profile. Unlike writes, it is answered locally when there is no proxy or
        /// when a client cache is kept. The get event is raised for this instance's own calls or
        /// when _RaiseClientInfoEvents is set, and a missing ID yields null both as the return
        /// value and in the event.
        /// </summary>
        public IAccessProfile GetProfile(string ID, string ClientID)
        {
            if(ID=="")
            {
              this._LastException=new Exception("The GetProfile method call contained invalid parameters: ID must not be empty.");
              return null;
            }

            if(ClientID=="")
            {
              this._LastException=new Exception("The GetProfile method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
              // check if local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
              if(this._ServiceProxy==null || this._MaintainClientCache)
              {
                if(this._AccessManager!=null)
                  if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Read))
                  {
                    // On denied read access the event carries null, under the same condition on
                    // ClientID as a successful read.
                    this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                    // Aktualisierung der Ansicht (Über das Events Konzept)
                      if(ClientID==this._ID || _RaiseClientInfoEvents)
                        this.RaiseOnGetProfile(null);
                    return null;
                  }

                // A missing ID is not an error: it returns null and leaves _LastException
                // unchanged.
                IAccessProfile gotProfile=this._Items.ContainsKey(ID)?this._Items[ID]:null;

                  // Aktualisierung der Ansicht (Über das Events Konzept)
                  if(ClientID==this._ID || _RaiseClientInfoEvents)
                    this.RaiseOnGetProfile(gotProfile);
                  return gotProfile;
              }

              // remote invocation
              this._ServiceProxy.ForwardFunctionCall("GetProfile",new object[]{ID,ClientID},true);

              return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        public IAccessProfile GetProfile(string ID)
        {return this.GetProfile(ID,this._ID);}

        /// <summary>
        /// Returns the profiles for the given IDs, using the same local-or-forward rule as
        /// GetProfile. An empty ID array means every profile, taken from ItemArray. IDs that are
        /// not present are skipped without error, so asking for {"a","x"} when only "a" exists
        /// returns a one-element array.
        /// </summary>
        public IAccessProfile[] GetProfiles(string[] ProfileIDs, string ClientID)
        {
            if(ProfileIDs==null)
            {
              this._LastException=new Exception("The GetProfiles method call contained invalid parameters: ProfileIDs null reference.");
              return null;
            }

            if(ClientID=="")
            {
              this._LastException=new Exception("The GetProfiles method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
              // check if local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
              if(this._ServiceProxy==null || this._MaintainClientCache)
              {
                  if(this._AccessManager!=null)
                      if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Read))
                      {
                          this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                        // Aktualisierung der Ansicht (Über das Events Konzept)
                        if(ClientID==this._ID || _RaiseClientInfoEvents)
                          this.RaiseOnGetProfiles(null);
                      return null;
                      }

                  IAccessProfile[] gotProfiles;
                  // The length check separates "all profiles" (empty array) from a filtered
                  // lookup; a null array was already rejected above.
                  if(ProfileIDs.Length>0)
                  {
                  System.Collections.Generic.List<IAccessProfile> accessProfiles=new System.Collections.Generic.List<IAccessProfile>();
                  foreach(string pID in ProfileIDs)
                      if(this._Items.ContainsKey(pID))
                      accessProfiles.Add(this._Items[pID]);
                  gotProfiles=accessProfiles.ToArray();
                  }
                  else
                  {
                  gotProfiles=this.ItemArray;
                  }

                // Aktualisierung der Ansicht (Über das Events Konzept)
                if(ClientID==this._ID || _RaiseClientInfoEvents)
                  this.RaiseOnGetProfiles(gotProfiles);
                return gotProfiles;
              }

              this._ServiceProxy.ForwardFunctionCall("GetProfiles",new object[]{ProfileIDs,ClientID},true);

              return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        /// <summary>
        /// Filtered lookup made as this instance.
        /// </summary>
        public IAccessProfile[] GetProfiles(string[] ProfileIDs)
        {return this.GetProfiles(ProfileIDs,this._ID);}

        /// <summary>
        /// An empty ID array selects every profile for the given client.
        /// </summary>
        public IAccessProfile[] GetProfiles(string ClientID)
        {return this.GetProfiles(new string[0],ClientID);}
		    /// <summary>
		    /// Returns every profile, acting as this instance.
		    /// </summary>
		    public IAccessProfile[] GetProfiles()
        {return this.GetProfiles(new string[0],this._ID);}


        #endregion

        #region EditProfile

		    /// <summary>
		    /// Acquires the edit lock on a profile for ClientID and records the intended operation.
		    /// It returns the profile only if ApplyStateChange grants the Acquire. A missing ID and
		    /// a refused lock both end in a null return, and in a null event when events are
		    /// enabled for this client.
		    /// </summary>
		    public IAccessProfile EditProfile(string ID,EditOperationType IntendedOperation, string ClientID)
		    {
          if(ID=="")
          {
            this._LastException=new Exception("The EditProfile method call contained invalid parameters: ID must not be empty.");
            return null;
          }

          if(ClientID=="")
          {
            this._LastException=new Exception("The EditProfile method call contained invalid parameters: ClientID must not be empty.");
            return null;
          }

          try
          {
            // check if local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
            if(this._ServiceProxy==null)
            {
              if(this._AccessManager!=null)
                if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                {
                  this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                  // Aktualisierung der Ansicht (Über das Events Konzept)
                    if(ClientID==this._ID || _RaiseClientInfoEvents)
                      this.RaiseOnEditProfile(null);
                    return null;
                }

              if(this._Items.ContainsKey(ID))
              {
                IAccessProfile accessProfile=this._Items[ID];
                // ApplyStateChange decides whether this client may hold the lock; a false result
                // falls through to the null return below.
                if(accessProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Acquire))
                {
                  // The intended operation is stored only once the lock is held, so a refused
                  // Acquire leaves the existing EditState unchanged.
                  accessProfile.EditState.IntendedOperation=IntendedOperation;

                  // Aktualisierung der Ansicht (Über das Events Konzept)
                  if(ClientID==this._ID || _RaiseClientInfoEvents)
                    this.RaiseOnEditProfile(accessProfile);
                  return accessProfile;
                }
              }

              // Aktualisierung der Ansicht (Über das Events Konzept)
              if(ClientID==this._ID || _RaiseClientInfoEvents)
                this.RaiseOnEditProfile(null);
              return null;
            }

            // Edit requests are forwarded whenever a proxy exists, even with a client cache,
            // because the lock state is decided by the side that has no proxy.
            this._ServiceProxy.ForwardFunctionCall("EditProfile",new object[]{ID,IntendedOperation,ClientID},true);
            return null;
          }
          catch(Exception e)
          {
            this._LastException=e;
            return null;
          }
        }
        /// <summary>
        /// Edit as this instance with a chosen intended operation.
        /// </summary>
        public IAccessProfile EditProfile(string ID,EditOperationType IntendedOperation)
        {return this.EditProfile(ID,IntendedOperation,this._ID);}
        /// <summary>
        /// Edit for a given client with EditOperationType.None as the intended operation.
        /// </summary>
        public IAccessProfile EditProfile(string ID,string ClientID)
        {return this.EditProfile(ID,EditOperationType.None,ClientID);}
        /// <summary>
        /// Edit as this instance with EditOperationType.None.
        /// </summary>
        public IAccessProfile EditProfile(string ID)
        {return this.EditProfile(ID,EditOperationType.None,this._ID);}


        #endregion

        #region DeleteProfile

		    /// <summary>
		    /// Deletes a profile if ApplyStateChange allows a Delete for ClientID. It then removes
		    /// it from _Items and from the configuration folder, raises the delete and
		    /// collection-change events, and broadcasts for this instance's own calls. The failure
		    /// events here are raised for every client ID, not only under the
		    /// _RaiseClientInfoEvents condition used by reads, edits and releases.
		    /// </summary>
		    public IAccessProfile DeleteProfile(string ID, string ClientID)
		    {
          if(ID=="")
          {
            this._LastException=new Exception("The DeleteProfile method call contained invalid parameters: ID must not be empty.");
            return null;
          }

          if(ClientID=="")
          {
            this._LastException=new Exception("The DeleteProfile method call contained invalid parameters: ClientID must not be empty.");
            return null;
          }

          try
          {
            // check if local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
            if(this._ServiceProxy==null)
            {
              if(this._AccessManager!=null)
                if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                {
                  this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                  // Aktualisierung der Ansicht (Über das Events Konzept)
                    this.RaiseOnDeleteProfile(null);
                    return null;
                }
              if(this._Items.ContainsKey(ID))
              {
                IAccessProfile accessProfile=this._Items[ID];
                if(accessProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Delete))
                {
                  // The profile is removed from memory before the folder delete. If the folder
                  // delete throws, the outer catch returns null, yet the entry is already gone
                  // from _Items.
                  this._Items.Remove(ID);
                  if(this._ConfigurationFolder!=null)
                    this._ConfigurationFolder.Delete(ID);
                  this.RaiseOnDeleteProfile(accessProfile);
                  this.RaiseOnCollectionChange();
                  if(ClientID==this._ID)
                    if(this._ServiceStub!=null)
                      this._ServiceStub.BroadcastFunctionResult("DeleteProfile",accessProfile);
                  return accessProfile;
                }
              }

              // Reached when the ID is unknown or the Delete state change is refused; both are
              // reported as a null delete event.
              this.RaiseOnDeleteProfile(null);
              return null;
            }

            this._ServiceProxy.ForwardFunctionCall("DeleteProfile",new object[]{ID,ClientID});

            return null;
          }
          catch(Exception e)
          {
            this._LastException=e;
            return null;
          }
        }
        /// <summary>
        /// Deletes as this instance, which enables the broadcast.
        /// </summary>
        public IAccessProfile DeleteProfile(string ID)
        {return this.DeleteProfile(ID,this._ID);}

        #endregion

        #region UpdateProfile

        /// <summary>
        /// Replaces an existing profile with ModifiedProfile if the current entry grants an Update
        /// to ClientID. A profile whose ID is not present is never added here; it ends in a null
        /// return and a null update event. On success the new object is saved, announced and
        /// broadcast in the same order as in AddProfile.
        /// </summary>
        public IAccessProfile UpdateProfile(IAccessProfile ModifiedProfile, string ClientID)
        {
            if(ModifiedProfile==null)
            {
              this._LastException=new Exception("The UpdateProfile method call contained invalid parameters: ModifiedProfile null reference.");
              return null;
            }

            if(ClientID=="")
            {
              this._LastException=new Exception("The UpdateProfile method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
              // check igf local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
              if(this._ServiceProxy==null)
              {
                if(this._AccessManager!=null)
                  if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                  {
                    this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                    this.RaiseOnUpdateProfile(null);
                    return null;
                  }
                if(this._Items.ContainsKey(ModifiedProfile.ID)) // object exists
                {
                IAccessProfile oldProfile=this._Items[ModifiedProfile.ID];
                if(oldProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Update))
                {
                  // The new object takes over the old EditState, so a lock held on the stored
                  // entry carries over to the replacement.
                  ModifiedProfile.EditState=oldProfile.EditState;
                    // The entry is stored under the old profile's ID, which is the same key that
                    // was just found from ModifiedProfile.ID.
                    this._Items[oldProfile.ID]=ModifiedProfile;
                  if(this._ConfigurationFolder!=null)
                    this._ConfigurationFolder.Save(ModifiedProfile);
                  this.RaiseOnUpdateProfile(ModifiedProfile);
                  this.RaiseOnCollectionChange();
                  if(ClientID==this._ID)
                    if(this._ServiceStub!=null)
                      this._ServiceStub.BroadcastFunctionResult("UpdateProfile",ModifiedProfile);
                  return ModifiedProfile;
                }
                }

                // Reached when the ID is unknown or the Update state change is refused.
                this.RaiseOnUpdateProfile(null);
                return null;
              }

              this._ServiceProxy.ForwardFunctionCall("UpdateProfile",new object[]{ModifiedProfile,ClientID});

              return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        /// <summary>
        /// Updates as this instance.
        /// </summary>
        public IAccessProfile UpdateProfile(IAccessProfile ModifiedProfile)
        {return this.UpdateProfile(ModifiedProfile,this._ID);}

        #endregion

        #region ReleaseProfile

        /// <summary>
        /// Gives up the edit lock through ApplyStateChange with Release and returns the stored
        /// profile on success. It uses the same event condition as EditProfile and writes nothing
        /// to the folder, since only the EditState changes.
        /// </summary>
        public IAccessProfile ReleaseProfile(string ID, string ClientID)
        {
            if(ID == "")
            {
              this._LastException = new Exception("The ReleaseProfile method call contained invalid parameters: ID must not be empty.");
              return null;
            }

            if(ClientID == "")
            {
              this._LastException = new Exception("The ReleaseProfile method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
              // check igf local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
              if(this._ServiceProxy==null)
              {
                  if(this._AccessManager!=null)
                  if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                  {
                    this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                    // Aktualisierung der Ansicht (Über das Events Konzept)
                    if(ClientID==this._ID || _RaiseClientInfoEvents)
                      this.RaiseOnReleaseProfile(null);
                    return null;
                  }

                if(this._Items.ContainsKey(ID)) // object exists
                {
                  IAccessProfile oldProfile=this._Items[ID];
                  // Whether a client that does not hold the lock may release it depends on
                  // ApplyStateChange; a refusal returns null.
                  if(oldProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Release))
                  {
                    // Aktualisierung der Ansicht (Über das Events Konzept)
                    if(ClientID==this._ID || _RaiseClientInfoEvents)
                      this.RaiseOnReleaseProfile(oldProfile);
                    return oldProfile;
                  }
                }

                // Aktualisierung der Ansicht (Über das Events Konzept)
                if(ClientID==this._ID || _RaiseClientInfoEvents)
                  this.RaiseOnReleaseProfile(null);
                return null;
              }

              this._ServiceProxy.ForwardFunctionCall("ReleaseProfile",new object[]{ID,ClientID},true);

              return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        /// <summary>
        /// Releases as this instance.
        /// </summary>
        public IAccessProfile ReleaseProfile(string ID)
        {return this.ReleaseProfile(ID,this._ID);}

        #endregion

        #region ClearProfiles

        /// <summary>
        /// Removes every profile that ClientID can lock, and returns the removed profiles. Each
        /// profile is first acquired. With Abort, the first profile that cannot be acquired undoes
        /// all locks taken so far and nothing is removed. With any other behaviour, profiles that
        /// cannot be locked are skipped. Example with A, B and C where B is held by another client:
        /// Abort releases A and returns an empty array, while the other behaviour removes A and C
        /// and leaves B.
        /// </summary>
        public IAccessProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            if(ClientID=="")
            {
              this._LastException=new Exception("The ClearProfiles method call contained invalid parameters: ClientID must not be empty.");
              return null;
            }

            try
            {
                // check if local-access (Arguments: Profile, ClientID, AccessPermissionType), AccessManager auf null achten!
                if(this._ServiceProxy==null)
                {
                    if(this._AccessManager!=null)
                        if(!this._AccessManager.ValidateAccess(this,ClientID,AccessPermissionType.Write))
                        {
                          this._LastException=new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                          this.RaiseOnClearProfiles(null);
                          return null;
                        }
                    // Profiles are collected first and removed in a second loop, because removing
                    // from _Items while enumerating _Items.Values would make the enumerator throw.
                    System.Collections.Generic.List<IAccessProfile> accessProfiles=new System.Collections.Generic.List<IAccessProfile>();
                    foreach(IAccessProfile cAccessProfile in this._Items.Values)
                    {
                        if(cAccessProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Acquire))
                        {
                        accessProfiles.Add(cAccessProfile);
                        }
                        else if(ClearanceBehaviour==ClearanceBehaviourType.Abort)
                        {
                        // Rolls back the Acquire on every profile taken so far, so an aborted
                        // clear leaves no profile locked by this client.
                        foreach(IAccessProfile accessProfile in accessProfiles)
                            accessProfile.EditState.ApplyStateChange(ClientID,EditOperationType.Release);
                        accessProfiles.Clear();
                        break;
                        }
                    }

                    foreach(IAccessProfile accessProfile in accessProfiles)
                    {
                        this._Items.Remove(accessProfile.ID);
                        if(this._ConfigurationFolder!=null)
                        this._ConfigurationFolder.Delete(accessProfile.ID);
                    }

                    // Aktualisierung der Ansicht (Über das Events Konzept)
                    this.RaiseOnClearProfiles(accessProfiles.ToArray());
                    // The collection-change event fires only when at least one profile was
                    // actually removed.
                    if(accessProfiles.Count>0)
                        this.RaiseOnCollectionChange();

                    if(ClientID==this._ID)
                        if(this._ServiceStub!=null)
                        this._ServiceStub.BroadcastFunctionResult("ClearProfiles",accessProfiles.ToArray());
                    // On the local path the method returns an empty array rather than null when
                    // nothing was cleared, so null means an error, a denial or a forwarded call.
                    return accessProfiles.ToArray();
                }

                // remote invocation

                this._ServiceProxy.ForwardFunctionCall("ClearProfiles",new object[]{ClearanceBehaviour, ClientID});

                return null;
            }
            catch(Exception e)
            {
              this._LastException=e;
              return null;
            }
        }
        /// <summary>
        /// Clears as this instance with the chosen behaviour.
        /// </summary>
        public IAccessProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour)
        {return this.ClearProfiles(ClearanceBehaviour,this._ID);}

        /// <summary>
        /// Defaults to Abort, so a single locked profile stops the whole clear.
        /// </summary>
        public IAccessProfile[] ClearProfiles(string ClientID)
        {return this.ClearProfiles(ClearanceBehaviourType.Abort,ClientID);}
		    /// <summary>
		    /// Clears as this instance with Abort.
		    /// </summary>
		    public IAccessProfile[] ClearProfiles()
        {return this.ClearProfiles(ClearanceBehaviourType.Abort,this._ID);}


        #endregion

    #endregion
	}
}
