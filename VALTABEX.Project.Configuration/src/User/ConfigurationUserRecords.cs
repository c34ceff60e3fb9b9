using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.User;

namespace VALTABEX.Project.Configuration.User
{
    /// <summary>
    /// VALTABEX User Record Collection Implementation
    /// </summary>
	[Serializable ()]
	public class ConfigurationUserRecords : ConfigurationCollection <IConfigurationUserRecord>, IConfigurationUserRecords
	{		
		/// <summary>
		/// The collection starts with the base class's empty state. Only the multicast address is
		/// set here, and it is kept exactly as written.
		/// </summary>
		public ConfigurationUserRecords ()
		: base()
		{
			_MulticastAddress = "225.5.5.14:80";		
		}

        /// <summary>
        /// The deserialization constructor. All field data is restored by the base class, so a
        /// failure there surfaces from base() and not from this try block.
        /// </summary>
        internal ConfigurationUserRecords(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            try
            {
            }
            catch (Exception e)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + e.Message, System.Diagnostics.EventLogEntryType.Warning);
                return;
            }
        }

        /// <summary>
        /// Serializes only what the base class writes. This class adds no fields of its own to the
        /// stream.
        /// </summary>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
        }

		// ------------------------------------------- Event Implementation -------------------------------------------------

		public event ConfigurationUserRecordsEvent OnAddRecord;	
		/// <summary>
		/// When a client cache is kept, the added record is also put into _Items here. A duplicate
		/// ID makes Dictionary.Add throw, which is stored in _LastException, and the event still
		/// fires.
		/// </summary>
		public void RaiseOnAddRecord (IConfigurationUserRecord AddedRecord)
		{
			// A null record (raised on a denied or failed call) never touches the cache, but
			// subscribers are still notified with null.
			if (_MaintainClientCache && AddedRecord != null)
			{
				try
				{
					_Items.Add (AddedRecord.ID, AddedRecord);
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			if (this.OnAddRecord != null)
				this.OnAddRecord (this, new ConfigurationUserRecordsEventArgs (AddedRecord));
		}

        public event ConfigurationUserRecordsEvent OnDeleteRecord;	 
		/// <summary>
		/// Removes the record from the client cache by ID. An unknown ID is ignored.
		/// </summary>
		public void RaiseOnDeleteRecord (IConfigurationUserRecord DeletedRecord)
		{
			if (_MaintainClientCache && DeletedRecord != null)
			{
				try
				{
					if (_Items.ContainsKey (DeletedRecord.ID))
						_Items.Remove (DeletedRecord.ID);
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			if (this.OnDeleteRecord != null)	
				this.OnDeleteRecord (this, new ConfigurationUserRecordsEventArgs (DeletedRecord));
		}
		
		public event ConfigurationUserRecordsEvent OnEditRecord;	 
		/// <summary>
		/// Only the EditState of the cached item is copied. The rest of the cached record stays as
		/// it was. An ID that is not cached makes the indexer throw, which ends up in
		/// _LastException.
		/// </summary>
		public void RaiseOnEditRecord (IConfigurationUserRecord EditedRecord)
		{
			if (_MaintainClientCache && EditedRecord != null)
			{
				try
				{
					_Items [EditedRecord.ID].EditState = EditedRecord.EditState;
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			if (this.OnEditRecord != null)        
				this.OnEditRecord (this, new ConfigurationUserRecordsEventArgs (EditedRecord)); 
		}
		
		public event ConfigurationUserRecordsEvent OnGetRecord;	 
		/// <summary>
		/// Inserts the record into the cache or overwrites it. There is no try block here, so an
		/// exception from _Items reaches the caller's own catch.
		/// </summary>
		public void RaiseOnGetRecord (IConfigurationUserRecord GotRecord)
		{
			if (_MaintainClientCache && GotRecord != null)
			{
				if (_Items.ContainsKey (GotRecord.ID))
				{
					_Items [GotRecord.ID] = GotRecord;
				}
				else
				{
					_Items.Add (GotRecord.ID, GotRecord);
				}
			}

			if (this.OnGetRecord != null)
				this.OnGetRecord (this, new ConfigurationUserRecordsEventArgs (GotRecord));
		}
		
		public event ConfigurationUserRecordsEvent OnGetRecords; 
		/// <summary>
		/// Caches every returned record by ID. A failure on one record is stored and the loop goes
		/// on with the next one. A null or empty array leaves the cache untouched.
		/// </summary>
		public void RaiseOnGetRecords (IConfigurationUserRecord[] GotRecords)
		{
			if (_MaintainClientCache && GotRecords != null && GotRecords.Length > 0)
			{
				foreach (IConfigurationUserRecord Record in GotRecords)
				{				
					try
					{
						if (_Items.ContainsKey (Record.ID))
						{
							_Items [Record.ID] = Record;
						}
						else
						{
							_Items.Add (Record.ID, Record);
						}
					}
					catch (Exception e)
					{
						_LastException = e;
					}
				}
			}

			if (this.OnGetRecords != null)
				this.OnGetRecords (this, new ConfigurationUserRecordsEventArgs (GotRecords));
		}
		
		public event ConfigurationUserRecordsEvent OnReleaseRecord; 
		/// <summary>
		/// Like the edit handler, this copies only EditState into the cached item.
		/// </summary>
		public void RaiseOnReleaseRecord (IConfigurationUserRecord ReleasedRecord)
		{
			if (_MaintainClientCache && ReleasedRecord != null)
			{
				try
				{
					_Items [ReleasedRecord.ID].EditState = ReleasedRecord.EditState;
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			if (this.OnReleaseRecord != null)
				this.OnReleaseRecord (this, new ConfigurationUserRecordsEventArgs (ReleasedRecord));
		}
		
		public event ConfigurationUserRecordsEvent OnUpdateRecord; 
		/// <summary>
		/// Replaces only a record that is already cached. An update for an unknown ID is not added
		/// to the cache.
		/// </summary>
		public void RaiseOnUpdateRecord (IConfigurationUserRecord UpdatedRecord)
		{
			if (_MaintainClientCache && UpdatedRecord != null)
			{
				try
				{
					if (_Items.ContainsKey (UpdatedRecord.ID))
						_Items [UpdatedRecord.ID] = UpdatedRecord;
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}
			
			if (this.OnUpdateRecord != null)
				this.OnUpdateRecord (this, new ConfigurationUserRecordsEventArgs (UpdatedRecord));
		}
		
		public event ConfigurationUserRecordsEvent OnClearRecords; 
		/// <summary>
		/// Removes every cleared record from the cache. The first exception stops the loop, so any
		/// later IDs stay cached.
		/// </summary>
		public void RaiseOnClearRecords (IConfigurationUserRecord[] ClearedRecords)
		{
			if (_MaintainClientCache && ClearedRecords != null && ClearedRecords.Length > 0)
			{
				try
				{
					foreach (IConfigurationUserRecord Record in ClearedRecords)
					{
						if (_Items.ContainsKey (Record.ID))
							_Items.Remove (Record.ID);
					}
				}
				catch (Exception e)
				{
					_LastException = e;
				}
			}

			if (this.OnClearRecords != null)
				this.OnClearRecords (this, new ConfigurationUserRecordsEventArgs (ClearedRecords));
		}

	
		// ------------------------------------------- Function Implementation  -------------------------------------------------		
		
		// --------------- ADD Function

		public IConfigurationUserRecord AddRecord (IConfigurationUserRecord NewRecord, string ClientID)
		{
			// Validation
			if (NewRecord == null)
			{
				_LastException = new Exception ("The AddRecord method call contained invalid parameters: NewRecord null reference.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The AddRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}
			else if (NewRecord.RecordDescriptor == null || NewRecord.RecordDescriptor.Length == 0)
			{
				_LastException = new Exception ("The AddRecord method call contained invalid object data: NewRecord.RecordDescriptor is null or empty.");
				return null;
			}

			// Any exception in the local path, for example a duplicate ID from _Items.Add, is
			// stored in _LastException and gives null. In that case nothing is saved, no events
			// fire and nothing is broadcast.
			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null)
				{
					// Check permissions
					if (_AccessManager != null)
					{
						// A denied write always raises OnAddRecord with null, whatever the caller
						// is, so local listeners learn of the refusal.
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							this.RaiseOnAddRecord (null);
							return null;
						}
					}

					// Execute command
					_Items.Add (NewRecord.ID, NewRecord);
					
					// Save to configuration folders, if maintained
					if (_ConfigurationFolder != null)
						_ConfigurationFolder.Save (NewRecord);

					// Raise events
					this.RaiseOnAddRecord (NewRecord);
					// Order matters here. The record is in _Items and saved before events fire, so
					// handlers already see the new state.
					this.RaiseOnCollectionChange();

					// Broadcast result, if applicable
					if (ClientID == this._ID && _ServiceStub != null)	// Fn call came from an autonomous client or internal processes.
						_ServiceStub.BroadcastFunctionResult ("AddRecord", NewRecord);								
					
					// The broadcast happens only when the call originates here (ClientID equals
					// own _ID). Calls relayed for other clients are not rebroadcast from this
					// method.
					return NewRecord;
				}
				else
				{
					// With a proxy, every write is forwarded and null is returned at once. The
					// real result only arrives later through the events.
					_ServiceProxy.ForwardFunctionCall ("AddRecord", new object[] { NewRecord, ClientID });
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
		/// Uses the collection's own _ID as caller, so a successful add is also broadcast.
		/// </summary>
		public IConfigurationUserRecord AddRecord (IConfigurationUserRecord NewRecord)
		{
			return AddRecord (NewRecord, this._ID);
		}

		// --------------- GET Function

		public IConfigurationUserRecord GetRecord (string ID, string ClientID)
		{
			// Validation
			if (ID == "")
			{
				_LastException = new Exception ("The GetRecord method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The GetRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			// Reads are served locally when there is no proxy, or when a client cache is kept.
			// Only a cacheless client forwards reads.
			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null || this._MaintainClientCache) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Read))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a reading access.");
							// Events for reads, edits and releases fire only for the local caller,
							// or when _RaiseClientInfoEvents is set. This keeps remote clients'
							// requests from notifying local listeners.
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnGetRecord (null);
							return null;
						}
					}

					// Execute command
					IConfigurationUserRecord retRef = _Items.ContainsKey (ID) ? _Items [ID] : null; 
					
					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) this.RaiseOnGetRecord (retRef);

					// Returns null for an unknown ID. That null is also passed to OnGetRecord.
					return retRef;
				}
				else
				{
					// A forwarded read returns null. The record is delivered through
					// RaiseOnGetRecord, which also fills the cache.
					_ServiceProxy.ForwardFunctionCall ("GetRecord", new object[] { ID, ClientID }, true);
					return null;
				}
				
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord GetRecord (string ID)
		{
			return GetRecord(ID, this._ID);
		}

		public IConfigurationUserRecord GetRecord (string[] RecordDescriptor, string ClientID)
		{
			// Validation
			if (RecordDescriptor == null || RecordDescriptor.Length == 0)
			{
				_LastException = new Exception ("The GetRecord method call contained invalid parameters: RecordDescriptor array must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The GetRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null || this._MaintainClientCache) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Read))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a reading access.");
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnGetRecord (null);
							return null;
						}
					}

					// Execute command
					IConfigurationUserRecord retRef = null;
					// Descriptors are compared as strings joined with ":.:". For example,
					// ["a","b"] becomes "a:.:b". The first match in dictionary enumeration order
					// wins.
					foreach (var Record in _Items.Values)
					{
						// A stored record with a null RecordDescriptor makes string.Join throw.
						// The catch below then turns the call into null.
						if (string.Join (":.:", Record.RecordDescriptor) == string.Join (":.:", RecordDescriptor))
						{
							retRef = Record;
							break;
						}
					}

					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) this.RaiseOnGetRecord (retRef);

					return retRef;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("GetRecord", new object[] { RecordDescriptor, ClientID }, true);
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord GetRecord (string[] RecordDescriptor)
		{
			return GetRecord(RecordDescriptor, this._ID);
		}
		
		public IConfigurationUserRecord[] GetRecords (string ClientID)
		{
			// Validation
			if (ClientID == "")
			{
				_LastException = new Exception ("The GetRecords method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null || this._MaintainClientCache) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Read))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a reading access.");
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnGetRecords (null);
							return null;
						}
					}

					// Execute command
					IConfigurationUserRecord[] retRef = this.ItemArray;
					
					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) this.RaiseOnGetRecords (retRef);
					
					return retRef;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("GetRecords", new object[] { ClientID }, true);
					return null;
				}
				
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord[] GetRecords ()
		{
			return GetRecords(this._ID);
		}

		public IConfigurationUserRecord[] GetRecords (string[] RecordDescriptor, string ClientID)
		{
			// Validation
			if (RecordDescriptor == null || RecordDescriptor.Length == 0)
			{
				_LastException = new Exception ("The GetRecords method call contained invalid parameters: RecordDescriptor array must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The GetRecords method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null || this._MaintainClientCache) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Read))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a reading access.");
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnGetRecords (null);
							return null;
						}
					}

					// Execute command
					var retRef = new List<IConfigurationUserRecord>();
					// This is a prefix match on the joined descriptor. For example, the descriptor
					// ["a"] selects records described as ["a","b"] and ["a","c"]. Records with a
					// null descriptor are skipped.
					foreach (var Record in _Items.Values)
					{
						if (Record.RecordDescriptor != null && (string.Join (":.:", Record.RecordDescriptor) + ":.:").IndexOf (string.Join (":.:", RecordDescriptor) + ":.:") == 0)
						{
							retRef.Add (Record);
						}
					}

					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) this.RaiseOnGetRecords (retRef.ToArray());

					// If nothing matches, the result is an empty array, not null. Null means
					// invalid input, denial or a forwarded call.
					return retRef.ToArray();
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("GetRecords", new object[] { RecordDescriptor, ClientID }, true);
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord[] GetRecords (string[] RecordDescriptor)
		{
			return GetRecords(RecordDescriptor, this._ID);
		}

		// --------------- EDIT Function
		
		public IConfigurationUserRecord EditRecord (string ID, EditOperationType IntendedOperation, string ClientID)
		{
			// Validation
			if (ID == "")
			{
				_LastException = new Exception ("The EditRecord method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The EditRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnEditRecord (null);
							return null;
						}
					}

					// Execute command
					if (_Items.ContainsKey (ID))
					{
						// The lock is taken through ApplyStateChange first. IntendedOperation is
						// recorded only once the lock has succeeded.
						IConfigurationUserRecord EditRecord = _Items [ID];
						// Apply state change
						if (EditRecord.EditState.ApplyStateChange (ClientID, EditOperationType.Edit))
						{
							// Mark intended operation
							EditRecord.EditState.IntendedOperation = IntendedOperation;
							
							// Raise events
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnEditRecord (EditRecord);

							return EditRecord;
						}
					}
					
					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) 
						this.RaiseOnEditRecord (null);

					// Reached for an unknown ID or a refused state change. Both report null.
					return null;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("EditRecord", new object[] { ID, IntendedOperation, ClientID }, true);
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord EditRecord (string ID, EditOperationType IntendedOperation)
		{
			return EditRecord(ID, IntendedOperation, this._ID);
		}

		public IConfigurationUserRecord EditRecord (string ID, string ClientID)
		{
			// Without an intended operation, EditOperationType.Other is recorded.
			return EditRecord(ID, EditOperationType.Other, ClientID);
		}

		public IConfigurationUserRecord EditRecord (string ID)
		{
			return EditRecord(ID, EditOperationType.Other, this._ID);
		}

		// --------------- DELETE Function

		public IConfigurationUserRecord DeleteRecord (string ID, string ClientID)
		{
			// Validation
			if (ID == "")
			{
				_LastException = new Exception ("The DeleteRecord method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The DeleteRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							this.RaiseOnDeleteRecord (null);
							return null;
						}
					}

					// Execute command
					if (_Items.ContainsKey (ID))
					{
						// Deletion requires a successful Delete state change on the record.
						// Otherwise the record stays and null is returned.
						IConfigurationUserRecord DeleteRecord = _Items [ID];
						// Apply state change
						if (DeleteRecord.EditState.ApplyStateChange (ClientID, EditOperationType.Delete))
						{
							// The record is removed from memory before it is deleted from the
							// configuration folder, and both happen before the events fire.
							_Items.Remove (ID);		

							// Delete from configuration folders, if maintained
							if (_ConfigurationFolder != null)
								_ConfigurationFolder.Delete (ID);
							
							// Raise events
							this.RaiseOnDeleteRecord (DeleteRecord);
							this.RaiseOnCollectionChange();
							
							// Broadcast result, if applicable
							if (ClientID == this._ID && _ServiceStub != null)
								_ServiceStub.BroadcastFunctionResult ("DeleteRecord", DeleteRecord);

							return DeleteRecord;
						}
					}
					
					// Raise events
					this.RaiseOnDeleteRecord (null);

					return null;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("DeleteRecord", new object[] { ID, ClientID });
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord DeleteRecord (string ID)
		{
			return DeleteRecord(ID, this._ID);
		}

		// --------------- UPDATE Function

		public IConfigurationUserRecord UpdateRecord (IConfigurationUserRecord ModifiedRecord, string ClientID)
		{
			// Validation
			if (ModifiedRecord == null)
			{
				_LastException = new Exception ("The UpdateRecord method call contained invalid parameters: ModifiedRecord null reference.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The UpdateRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							this.RaiseOnUpdateRecord (null);
							return null;
						}
					}
					
					// Execute command
					if (_Items.ContainsKey (ModifiedRecord.ID))
					{
						IConfigurationUserRecord StoredRecord = _Items [ModifiedRecord.ID];
						
						// Apply state change
						if (StoredRecord.EditState.ApplyStateChange (ClientID, EditOperationType.Modify))
						{
							// Update EditState
							ModifiedRecord.EditState = StoredRecord.EditState;

							// Substitute with intended state
							_Items [StoredRecord.ID] = ModifiedRecord;								

							// Save to configuration folders, if maintained
							if (_ConfigurationFolder != null)
								_ConfigurationFolder.Save (ModifiedRecord);

							// Raise events
							this.RaiseOnUpdateRecord (ModifiedRecord);
							this.RaiseOnCollectionChange();

							// Broadcast result, if applicable
							if (ClientID == this._ID && _ServiceStub != null)
								_ServiceStub.BroadcastFunctionResult ("UpdateRecord", ModifiedRecord);

							return ModifiedRecord;
						}
					}
					
					// Raise events
					this.RaiseOnUpdateRecord (null);
					
					// Reached when the ID is unknown or the Modify state change is refused.
					return null;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("UpdateRecord", new object[] { ModifiedRecord, ClientID });
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord UpdateRecord (IConfigurationUserRecord ModifiedRecord)
		{
			return UpdateRecord(ModifiedRecord, this._ID);
		}

		// --------------- RELEASE Function

		public IConfigurationUserRecord ReleaseRecord (string ID, string ClientID)
		{
			// Validation
			if (ID == "")
			{
				_LastException = new Exception ("The ReleaseRecord method call contained invalid parameters: ID must not be empty.");
				return null;
			}
			else if (ClientID == "")
			{
				_LastException = new Exception ("The ReleaseRecord method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnReleaseRecord (null);
							return null;
						}
					}

					// Execute command
					if (_Items.ContainsKey (ID))
					{
						IConfigurationUserRecord ReleaseRecord = _Items [ID];
						// Apply state change
						if (ReleaseRecord.EditState.ApplyStateChange (ClientID, EditOperationType.Release))
						{	
							// Raise events
							if (ClientID == this._ID || this._RaiseClientInfoEvents) 
								this.RaiseOnReleaseRecord (ReleaseRecord);

							return ReleaseRecord;
						}
					}
					
					// Raise events
					if (ClientID == this._ID || this._RaiseClientInfoEvents) 
						this.RaiseOnReleaseRecord (null);
					
					return null;
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("ReleaseRecord", new object[] { ID, ClientID }, true);
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord ReleaseRecord (string ID)
		{
			return ReleaseRecord(ID, this._ID);
		}

		// --------------- CLEAR Function

		public IConfigurationUserRecord[] ClearRecords (ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			// Validation
			if (ClientID == "")
			{
				_LastException = new Exception ("The ClearRecords method call contained invalid parameters: ClientID must not be empty.");
				return null;
			}

			try
			{
				// Am I a master service or an autonomous client ?
				// If I'm an autonomous client, I can bypass all network transmission work (server is also client).
				// The same goes if I am not an Autonomous Client but I have loaded my data from remote server 
				// and am now building the replica collection. In this case the Service Proxy is still null !
				//
				if (_ServiceProxy == null) 
				{
					// Check permissions
					if (_AccessManager != null)
					{
						if (!_AccessManager.ValidateAccess<IConfigurationUserRecord> (this, ClientID, AccessPermissionType.Write))
						{
							_LastException = new Exception ("The requesting client/operator does not have sufficient rights to execute a writing access.");
							this.RaiseOnClearRecords (null);
							return null;
						}
					}

					// Execute command
					List<IConfigurationUserRecord> ClearRecords = new List<IConfigurationUserRecord>();
					// First pass: every record is reserved with an Edit state change. Removal is
					// left to a separate loop, because removing from _Items while enumerating it
					// would throw.
					foreach (var Record in _Items.Values)
					{
						// Apply state change
						if (Record.EditState.ApplyStateChange (ClientID, EditOperationType.Edit))
						{
							ClearRecords.Add (Record);
						}
						else if (ClearanceBehaviour == ClearanceBehaviourType.AbortOnError)
						{
							foreach (var ReservedRecord in ClearRecords)
							{
								// Release all records reserved so far
								ReservedRecord.EditState.ApplyStateChange (ClientID, EditOperationType.Release);
							}

							ClearRecords.Clear();
							break;
						}
					}


					// Clear all cleared
					foreach (var Record in ClearRecords)
					{
						_Items.Remove (Record.ID);

						// Delete from configuration folders, if maintained
						if (_ConfigurationFolder != null)
							_ConfigurationFolder.Delete (Record.ID);
					}

					// Raise events
					this.RaiseOnClearRecords (ClearRecords.ToArray());
					this.RaiseOnCollectionChange();

					// Broadcast result, if applicable
					if (ClientID == this._ID && _ServiceStub != null)
						_ServiceStub.BroadcastFunctionResult ("ClearRecords", ClearRecords.ToArray());
	
					return ClearRecords.ToArray();
				}
				else
				{
					_ServiceProxy.ForwardFunctionCall ("ClearRecords", new object[] { ClearanceBehaviour, ClientID });
					return null;
				}
			}
			catch (Exception e)
			{
				_LastException = e;
				return null;
			}
		}

		public IConfigurationUserRecord[] ClearRecords (ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearRecords(ClearanceBehaviour, this._ID);
		}

		public IConfigurationUserRecord[] ClearRecords (string ClientID)
		{
			// The overloads without a behaviour default to AbortOnError, so the clear is
			// all-or-nothing.
			return ClearRecords (ClearanceBehaviourType.AbortOnError, ClientID);
		}

		public IConfigurationUserRecord[] ClearRecords ()
		{
			return ClearRecords (ClearanceBehaviourType.AbortOnError, this._ID);
		}
	}
}
