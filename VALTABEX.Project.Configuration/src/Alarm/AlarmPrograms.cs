/*
 * Keeps a keyed set of alarm programs (_Items) and runs add, get, edit, update, release, delete
 * and clear against it. Each operation works in one of two modes: with no _ServiceProxy it checks
 * access, changes _Items, persists through _ConfigurationFolder, raises events and may broadcast
 * the result; with a proxy it forwards the call and returns null, except that reads are answered
 * from _Items when _MaintainClientCache is set. The public Raise methods both fire the events and,
 * with _MaintainClientCache set, copy results into _Items. Every operation reports failure by
 * returning null and storing the cause in _LastException instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Configuration.Alarm
{

  /// <summary>
  /// Collection of IAlarmProgram items keyed by their ID; storage, access manager, proxy, stub and
  /// the client-cache flag come from the ConfigurationCollection base.
  /// </summary>
  [Serializable()]
  public class AlarmPrograms : ConfigurationCollection<IAlarmProgram>, IAlarmPrograms
  {

    #region c'tors and serialization

    /// <summary>
    /// Parameterless class constructor of the AlarmPrograms class.
    /// </summary>
    public AlarmPrograms()
    {
      // Of the two constructors shown, only this one assigns _MulticastAddress; this fixed value
      // is the default for newly built instances.
      _MulticastAddress = "225.5.5.5:80";
    }

    /// <summary>
    /// Deserialization constructor for instances of type AlarmPrograms.
    /// </summary>
    /// <param name="FieldData">Data handler for serialization and deserialization.</param>
    /// <param name="Context">Context information for serialization and deserialization.</param>
    internal AlarmPrograms(SerializationInfo FieldData, StreamingContext Context)
      : base(FieldData, Context)
    {
      try
      {
      }
      catch (Exception e)
      {
        DebugEngine.CreateLogEntry(@"Error while deserializing object of type " + this.GetType().FullName + @", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
      }
    }

    /// <summary>
    /// Declared with new, so it hides the base member instead of overriding it; it adds no fields
    /// of its own and only delegates to the base.
    /// </summary>
    public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
    {
      base.GetObjectData(FieldData, Context);
    }

    #endregion

    #region IAlarmPrograms specific events definition and event firing methods

    #pragma warning disable 414

    /// <summary>
    /// Method-related event, which is raised when the AddProgram method of the singleton instance is called.
    /// When the method call was not successful, the AddedProgram event argument is null, else reference 
    /// to the added singleton.
    /// </summary>
    public event AlarmProgramsEvent OnAddProgram;

    /// <summary>
    /// Passing null signals a failed add, so the cache is left alone and listeners still get an
    /// event whose argument is null.
    /// </summary>
    public void RaiseOnAddProgram(IAlarmProgram AddedProgram)
    {
      // When a proxy is set, write calls never touch _Items in this file, so these Raise methods
      // are what bring the local cache in line with results.
      if (_MaintainClientCache && AddedProgram != null)
        try
        {
          // Add throws on a duplicate ID; the catch keeps that from stopping the event, and the
          // error is only left in _LastException.
          _Items.Add(AddedProgram.ID, AddedProgram);
        }
        catch (Exception e)
        {
          _LastException = e;
        }
      // The event fires whether or not the cache update succeeded.
      if (OnAddProgram != null)
        OnAddProgram(this,
          new AlarmProgramsEventArgs(AddedProgram));
    }

    /// <summary>
    /// Method-related event, which is raised when the DeleteProgram method of the singleton instance is called.
    /// When the method call was not successful, the DeletedProgram event argument is null, else reference
    /// to the removed singleton.
    /// </summary>
    public event AlarmProgramsEvent OnDeleteProgram;

    public void RaiseOnDeleteProgram(IAlarmProgram DeletedProgram)
    {
      // A null argument means the delete failed, so nothing is removed from the cache.
      if (_MaintainClientCache && DeletedProgram != null)
        try
        {
          // The ContainsKey check makes removal of an ID the cache never held a silent no-op.
          if (_Items.ContainsKey(DeletedProgram.ID))
            _Items.Remove(DeletedProgram.ID);
        }
        catch (Exception e)
        {
          _LastException = e;
        }
      if (OnDeleteProgram != null)
        OnDeleteProgram(this,
          new AlarmProgramsEventArgs(DeletedProgram));
    }

    /// <summary>
    /// Method-related event, which is raised when the EditProgram method of the singleton instance is called.
    /// </summary>
    public event AlarmProgramsEvent OnEditProgram;

    public void RaiseOnEditProgram(IAlarmProgram EditedProgram)
    {
      // Only the reservation state is copied onto the cached instance; the rest of the cached
      // program stays as it was.
      if (_MaintainClientCache && EditedProgram != null)
        try
        {
          // The indexer throws if the ID is not cached; that error goes to _LastException and the
          // event is still raised.
          _Items[EditedProgram.ID].EditState = EditedProgram.EditState;
        }
        catch (Exception e)
        {
          _LastException = e;
        }
      if (OnEditProgram != null)
        OnEditProgram(this,
          new AlarmProgramsEventArgs(EditedProgram));
    }

    /// <summary>
    /// Method-related event, which is raised when the GetProgram method of the singleton instance is called.
    /// </summary>
    public event AlarmProgramsEvent OnGetProgram;

    /// <summary>
    /// Works as an upsert: an existing entry is replaced by the fetched instance, a new ID is
    /// added.
    /// </summary>
    public void RaiseOnGetProgram(IAlarmProgram GotProgram)
    {
      // Unlike the other Raise methods, this upsert has no try/catch, so an exception here reaches
      // the caller of GetProgram, whose own catch then stores it.
      if (_MaintainClientCache && GotProgram != null)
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
      if (OnGetProgram != null)
        OnGetProgram(this, new AlarmProgramsEventArgs(GotProgram));
    }

    /// <summary>
    /// Method-related event, which is raised when the GetPrograms method of the singleton instance is called.
    /// </summary>
    public event AlarmProgramsEvent OnGetPrograms;

    /// <summary>
    /// A null or empty array leaves the cache unchanged, but the event is still raised with that
    /// array.
    /// </summary>
    public void RaiseOnGetPrograms(IAlarmProgram[] GotPrograms)
    {
      if (_MaintainClientCache && GotPrograms != null && GotPrograms.Length > 0)
      {
        // The try sits inside the loop, so one failing item (for example a null entry) is skipped
        // and the rest are still cached; only the last error survives in _LastException.
        foreach (IAlarmProgram AlarmProgram in GotPrograms)
          try
          {
            if (_Items.ContainsKey(AlarmProgram.ID))
            {
              _Items[AlarmProgram.ID] = AlarmProgram;
            }
            else
            {
              _Items.Add(AlarmProgram.ID, AlarmProgram);
            }
          }
          catch (Exception e)
          {
            _LastException = e;
          }
      }
      if (OnGetPrograms != null)
        OnGetPrograms(this, new AlarmProgramsEventArgs(GotPrograms));
    }

    /// <summary>
    /// Method-related event, which is raised when the ReleaseProgram method of the singleton instance is called.
    /// </summary>
    public event AlarmProgramsEvent OnReleaseProgram;

    public void RaiseOnReleaseProgram(IAlarmProgram ReleasedProgram)
    {
      // Same as the edit case: only EditState is mirrored, and a missing ID ends in
      // _LastException.
      if (_MaintainClientCache && ReleasedProgram != null)
        try
        {
          _Items[ReleasedProgram.ID].EditState = ReleasedProgram.EditState;
        }
        catch (Exception e)
        {
          _LastException = e;
        }
      if (OnReleaseProgram != null)
        OnReleaseProgram(this, new AlarmProgramsEventArgs(ReleasedProgram));
    }
    
    /// <summary>
    /// Method-related event, which is raised when the UpdateProgram method of the singleton instance is called.
    /// </summary>
    public event AlarmProgramsEvent OnUpdateProgram;

    /// <summary>
    /// Method invocation event.
    /// </summary>
    /// <param name="UpdatedProgram">IAlarmProgram object which holds the information profile of the singleton 
    /// with which the collection is updated.</param>
    public void RaiseOnUpdateProgram(IAlarmProgram UpdatedProgram)
    {
      // Update only replaces entries already cached; an unknown ID is not added.
      if (_MaintainClientCache && UpdatedProgram != null)
        try
        {
          if (_Items.ContainsKey(UpdatedProgram.ID))
            _Items[UpdatedProgram.ID] = UpdatedProgram;
        }
        catch(Exception e)
        {
          _LastException = e;
        }
      if (OnUpdateProgram != null)
        OnUpdateProgram(this, new AlarmProgramsEventArgs(UpdatedProgram));
    }
    
    /// <summary>
    /// Method-related event, which is raised when the ClearPrograms method of the singleton instance
    /// is called. When the method call was not successful, the ClearedPrograms event argument is null, 
    /// else reference to the removed singletons.
    /// </summary>
    public event AlarmProgramsEvent OnClearPrograms;

    public void RaiseOnClearPrograms(IAlarmProgram[] ClearedPrograms)
    {
      // Null or empty means the clear failed or removed nothing, so the cache is kept.
      if (_MaintainClientCache && ClearedPrograms != null && ClearedPrograms.Length > 0)
      {
        // Here the try wraps the whole loop, so the first failing item stops removal of the items
        // after it.
        try
        {
          foreach (IAlarmProgram AlarmProgram in ClearedPrograms)
          {
            if (_Items.ContainsKey(AlarmProgram.ID))
              _Items.Remove(AlarmProgram.ID);            
          }
        }
        catch(Exception e)
        {
          _LastException = e;
        }
      }
      if (OnClearPrograms != null)
        OnClearPrograms(this, new AlarmProgramsEventArgs(ClearedPrograms));
    }

    #pragma warning restore

    #endregion

    #region IAlarmPrograms interface implementation

    /// <summary>
    /// Only an empty ClientID is rejected here; null passes on to the access check and the rest of
    /// the method.
    /// </summary>
    public IAlarmProgram AddProgram(IAlarmProgram NewProgram, string ClientID)
    {
      if (NewProgram == null)
      {
        _LastException = new Exception("The AddProgram method call contained invalid parameters: NewProgram null reference.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The AddProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          // Without a proxy the change is applied here; with one the call is passed on and null is
          // returned whatever the remote outcome.
          if (_ServiceProxy == null)
          {
            if (_AccessManager != null)
            {
              // Adding needs Modify rights; on denial the failure event fires with null regardless
              // of who called.
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                RaiseOnAddProgram(null);
                return null;
              }
            }
            // The item is put into _Items before it is saved, so a duplicate ID throws here and
            // nothing is persisted or announced.
            _Items.Add(NewProgram.ID, NewProgram);
            if (_ConfigurationFolder != null)
              _ConfigurationFolder.Save(NewProgram);
            // Order: item event first, then the general collection-change event, then the
            // broadcast.
            RaiseOnAddProgram(NewProgram);
            RaiseOnCollectionChange();
            // The result is broadcast only when the call came from this instance (ClientID equals
            // _ID); calls made for other clients are not re-broadcast.
            if (ClientID == _ID && _ServiceStub != null)
              _ServiceStub.BroadcastFunctionResult("AddProgram", NewProgram);
            return NewProgram;          
          }
          else
          {
            // Write calls are forwarded without the third argument that read, edit and release
            // calls pass as true.
            _ServiceProxy.ForwardFunctionCall("AddProgram", new object[] { NewProgram, ClientID });        
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }

    public IAlarmProgram AddProgram(IAlarmProgram NewProgram)
    {     
      // Convenience overload that acts as this instance itself, using _ID as the client.
      return AddProgram(NewProgram, _ID);
    }

    public IAlarmProgram GetProgram(string ID, string ClientID)
    {
      if (ID == "")
      {
        _LastException = new Exception("The GetProgram method call contained invalid parameters: ID must not be empty.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The GetProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          // Reads stay local either when there is no proxy or when the client cache is kept, so a
          // caching proxy instance answers from _Items without forwarding.
          if (_ServiceProxy == null || _MaintainClientCache)
          {
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Read))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                // Read, edit and release events fire only for the instance's own calls or when
                // _RaiseClientInfoEvents is set, whereas add, delete, update and clear events
                // always fire.
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnGetProgram(null);
                return null;
              }
            }
            // An unknown ID is not an error: it yields null, raises the event with null and leaves
            // _LastException unchanged.
            IAlarmProgram AlarmProgram = _Items.ContainsKey(ID) ? _Items[ID] : null;
            if (ClientID == _ID || _RaiseClientInfoEvents)
              RaiseOnGetProgram(AlarmProgram);
            return AlarmProgram;
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("GetProgram", new object[] { ID, ClientID }, true);
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }
    
    public IAlarmProgram GetProgram(string ID)
    {
      return GetProgram(ID, _ID);
    }
   
    /// <summary>
    /// Same mode choice and access check as GetProgram, but it returns the whole collection through
    /// ItemArray.
    /// </summary>
    public IAlarmProgram[] GetPrograms(string ClientID)
    {
      if (ClientID == "")
      {
        _LastException = new Exception("The GetPrograms method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null || _MaintainClientCache)
          {
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Read))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnGetPrograms(null);
                return null;
              }
            }
            IAlarmProgram[] GottenPrograms = this.ItemArray;
            if (ClientID == _ID || _RaiseClientInfoEvents)
              RaiseOnGetPrograms(GottenPrograms);
            return GottenPrograms;
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("GetPrograms", new object[] { ClientID }, true);
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }

    public IAlarmProgram[] GetPrograms()
    {
      return GetPrograms(_ID);
    }   

    /// <summary>
    /// Reserves a program for ClientID so later Update, Delete or Release calls by that client can
    /// pass their EditState checks.
    /// </summary>
    public IAlarmProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID)
    {
      if (ID == "")
      {
        _LastException = new Exception("The EditProgram method call contained invalid parameters: ID must not be empty.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The EditProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null)
          {
            if (_AccessManager != null)
            {
              // Reserving counts as a write, so Modify rights are checked, not Read.
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnEditProgram(null);
                return null;
              }
            }
            if (_Items.ContainsKey(ID))
            {
              IAlarmProgram AlarmProgram = _Items[ID];
              // ApplyStateChange decides whether the reservation is granted; if it is refused (for
              // example the program is already reserved elsewhere) the method falls through and
              // returns null.
              if (AlarmProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Reservation))
              {
                // IntendedOperation is set only after the reservation succeeded, and it is set on
                // the stored instance, so every holder of that reference sees it.
                AlarmProgram.EditState.IntendedOperation = IntendedOperation;
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnEditProgram(AlarmProgram);
                return AlarmProgram;
              }
            }
            // Reached both for an unknown ID and for a refused reservation; the caller cannot tell
            // the two apart from the null result.
            if (ClientID == _ID || _RaiseClientInfoEvents)
              RaiseOnEditProgram(null);
            return null;       
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("EditProgram", new object[] { ID, IntendedOperation, ClientID }, true);
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }
    
    public IAlarmProgram EditProgram(string ID, EditOperationType IntendedOperation)
    {
      return EditProgram(ID, IntendedOperation, _ID);
    }

    /// <summary>
    /// Reserves without announcing an intended operation (NoOperation).
    /// </summary>
    public IAlarmProgram EditProgram(string ID, string ClientID)
    {
      return EditProgram(ID, EditOperationType.NoOperation, ClientID);
    }

    public IAlarmProgram EditProgram(string ID)
    {
      return EditProgram(ID, EditOperationType.NoOperation, _ID);
    }
    
    /// <summary>
    /// Removes a program only if its EditState accepts a Deletion change for this client; otherwise
    /// nothing is removed and null is returned.
    /// </summary>
    public IAlarmProgram DeleteProgram(string ID, string ClientID)
    {
      if (ID == "")
      {
        _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ID must not be empty.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The DeleteProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null)
          {                                
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                // Unlike reads, a denied delete raises the failure event regardless of ClientID
                // and _RaiseClientInfoEvents.
                RaiseOnDeleteProgram(null);
                return null;
              }
            }
            if (_Items.ContainsKey(ID))
            {
              IAlarmProgram AlarmProgram = _Items[ID];
              if (AlarmProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Deletion))
              {
                // Removed from memory before the persisted copy is deleted, then events and
                // broadcast follow the same order as AddProgram.
                _Items.Remove(ID);
                if (_ConfigurationFolder != null)
                  _ConfigurationFolder.Delete(ID);
                RaiseOnDeleteProgram(AlarmProgram);
                RaiseOnCollectionChange();
                if (ClientID == _ID && _ServiceStub != null)
                  _ServiceStub.BroadcastFunctionResult("DeleteProgram", AlarmProgram);
                return AlarmProgram;
              }
            }
            // Reached for an unknown ID or a refused state change; _LastException is not set in
            // this case.
            RaiseOnDeleteProgram(null);
            return null;      
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("DeleteProgram", new object[] { ID, ClientID });
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }

    public IAlarmProgram DeleteProgram(string ID)
    {
      return DeleteProgram(ID, _ID);
    }

    /// <summary>
    /// Replaces a stored program by ModifiedProgram, matched on ModifiedProgram.ID.
    /// </summary>
    public IAlarmProgram UpdateProgram(IAlarmProgram ModifiedProgram, string ClientID)
    {
      if (ModifiedProgram == null)
      {
        _LastException = new Exception("The UpdateProgram method call contained invalid parameters: ModifiedProgram null reference.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The UpdateProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null)
          {
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                RaiseOnUpdateProgram(null);
                return null;
              }
            }
            if (_Items.ContainsKey(ModifiedProgram.ID))
            {
              IAlarmProgram AlarmProgram = _Items[ModifiedProgram.ID];
              // The stored instance's EditState must accept an Update by this client; a program
              // nobody reserved may be refused here, depending on ApplyStateChange.
              if (AlarmProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Update))
              {
                // The stored EditState is moved onto the incoming object before it takes the slot,
                // so the reservation survives the replacement even though ModifiedProgram arrived
                // with its own state.
                ModifiedProgram.EditState = AlarmProgram.EditState;
                _Items[AlarmProgram.ID] = ModifiedProgram;
                // The new object, not the old one, is persisted, announced and broadcast.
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
          else
          {
            _ServiceProxy.ForwardFunctionCall("UpdateProgram", new object[] { ModifiedProgram, ClientID });
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        } 
    }

    public IAlarmProgram UpdateProgram(IAlarmProgram ModifiedProgram)
    {
      return UpdateProgram(ModifiedProgram, _ID);
    }

    /// <summary>
    /// Gives up a reservation; it does not persist anything, raise the collection-change event or
    /// broadcast, because the program's content is unchanged.
    /// </summary>
    public IAlarmProgram ReleaseProgram(string ID, string ClientID)
    {
      if (ID == "")
      {
        _LastException = new Exception("The ReleaseProgram method call contained invalid parameters: ID must not be empty.");
        return null;
      }
      else
      if (ClientID == "")
      {
        _LastException = new Exception("The ReleaseProgram method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null)
          {
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnReleaseProgram(null);
                return null;
              }
            }
            if (_Items.ContainsKey(ID))
            {
              IAlarmProgram AlarmProgram = _Items[ID];
              // ApplyStateChange decides if this client may release; a refusal returns null just
              // like an unknown ID.
              if (AlarmProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
              {
                if (ClientID == _ID || _RaiseClientInfoEvents)
                  RaiseOnReleaseProgram(AlarmProgram);
                return AlarmProgram;
              }
            }
            if (ClientID == _ID || _RaiseClientInfoEvents)
              RaiseOnReleaseProgram(null);
            return null;        
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("ReleaseProgram", new object[] { ID, ClientID }, true);
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }

    public IAlarmProgram ReleaseProgram(string ID)
    {
      return ReleaseProgram(ID, _ID);
    }

    /// <summary>
    /// Removes every program that this client can reserve; ClearanceBehaviour decides what happens
    /// when some cannot be reserved.
    /// </summary>
    public IAlarmProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
    {
      if (ClientID == "")
      {
        _LastException = new Exception("The ClearPrograms method call contained invalid parameters: ClientID must not be empty.");
        return null;
      }
      else
        try
        {
          if (_ServiceProxy == null)
          {         
            if (_AccessManager != null)
            {
              if (!_AccessManager.ValidateAccess<IAlarmProgram>(this, ClientID, Interface.Project.Configuration.Access.AccessPermissionType.Modify))
              {
                _LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
                RaiseOnClearPrograms(null);
                return null;
              }
            }
            // Pass one reserves programs and collects them; removal waits for pass two, because
            // standard .NET collections throw when changed while their Values are enumerated.
            List<IAlarmProgram> ClearedPrograms = new List<IAlarmProgram>();
            foreach (IAlarmProgram AlarmProgram in _Items.Values)
            {
              // Example: A, B and C are stored and B is reserved by another client. With
              // DontClearOnPartialFailure, A is reserved, B fails, A is released again and the
              // result is empty; with any other behaviour B is skipped and A and C are removed.
              if (AlarmProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Reservation))
                ClearedPrograms.Add(AlarmProgram);
              else
              if (ClearanceBehaviour == ClearanceBehaviourType.DontClearOnPartialFailure)
              {
                // Undoes the reservations already made, so an aborted clear leaves no program held
                // by this client.
                foreach (IAlarmProgram ReservedProgram in ClearedPrograms)
                  ReservedProgram.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
                ClearedPrograms.Clear();
                break;
              }
            }
            // Each removed item is also deleted from _ConfigurationFolder when one is set.
            foreach (IAlarmProgram AlarmProgram in ClearedPrograms)
            {
              _Items.Remove(AlarmProgram.ID);
              if (_ConfigurationFolder != null)
                _ConfigurationFolder.Delete(AlarmProgram.ID);
            }
            // Events and broadcast fire even when nothing was cleared, then carrying an empty
            // array, not null.
            RaiseOnClearPrograms(ClearedPrograms.ToArray());
            RaiseOnCollectionChange();
            if (ClientID == _ID && _ServiceStub != null)
              _ServiceStub.BroadcastFunctionResult("ClearPrograms", ClearedPrograms.ToArray());
            // Each ToArray call builds a separate array, so the event, the broadcast and the
            // return value do not share one instance.
            return ClearedPrograms.ToArray();        
          }
          else
          {
            _ServiceProxy.ForwardFunctionCall("ClearPrograms", new object[] { ClearanceBehaviour, ClientID });
            return null;
          }
        }
        catch (Exception e)
        {
          _LastException = e;
          return null;
        }
    }

    public IAlarmProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour)
    {
      return ClearPrograms(ClearanceBehaviour, _ID);
    }

    public IAlarmProgram[] ClearPrograms(string ClientID)
    {
      // Defaults to the all-or-nothing behaviour when the caller names none.
      return ClearPrograms(ClearanceBehaviourType.DontClearOnPartialFailure, ClientID);
    }

    public IAlarmProgram[] ClearPrograms()
    {
      return ClearPrograms(ClearanceBehaviourType.DontClearOnPartialFailure, _ID);
    }

    #endregion
  
  }

}
