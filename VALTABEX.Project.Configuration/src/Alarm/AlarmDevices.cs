using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

using VALTABEX.Interface;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Alarm;

namespace VALTABEX.Project.Configuration.Alarm {

/// <summary>
/// Implements a configuration collection managing alarm devices.
/// </summary>
[Serializable()]
public class AlarmDevices: ConfigurationCollection<IAlarmDevice>, IAlarmDevices {

	/// <summary>
	/// Sets the default multicast address for a new collection. A deserialized instance takes this
	/// from the base constructor instead.
	/// </summary>
	public AlarmDevices (): base() {
		_MulticastAddress ="225.5.5.4:80";
	}

	/// <summary>
	/// The base constructor restores the collection, and this class adds no fields of its own to
	/// read.
	/// </summary>
	internal AlarmDevices (SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context) {
		try {
		} catch (Exception e) {
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);	
		}
	}

	/// <summary>
	/// This uses new, not override, so it runs only when called through an AlarmDevices reference.
	/// Otherwise the base implementation is used.
	/// </summary>
	public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context) {
		base.GetObjectData(FieldData, Context);
	}



	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnAddDevice;

	/// <summary>
	/// Raises the OnAddDevice event.
	/// </summary>
	/// <param name='AddedDevice'>Added alarm device.</param>
	public void RaiseOnAddDevice (IAlarmDevice AddedDevice) {
		// While the client cache is kept, the event also mirrors the change into _Items. A
		// duplicate ID makes Add throw, and the error is stored, but the event is still raised.
		if (_MaintainClientCache && AddedDevice != null) {
			try {
				_Items.Add(AddedDevice.ID,AddedDevice);
			} catch (Exception e) {
				_LastException = e;
			}
		}
		
		// The delegate is copied to a local first, so a handler removed between the null check and
		// the call cannot cause a null invocation.
		AlarmDevicesEvent Handler = OnAddDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(AddedDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnDeleteDevice;

	/// <summary>
	/// Raises the OnDeleteDevice event.
	/// </summary>
	/// <param name='DeletedDevice'>Deleted alarm device.</param>
	public void RaiseOnDeleteDevice (IAlarmDevice DeletedDevice) {
		if (_MaintainClientCache && DeletedDevice != null) {
			try {
				if (_Items.ContainsKey(DeletedDevice.ID)) _Items.Remove(DeletedDevice.ID);
			} catch (Exception e) {
				_LastException = e;
			}
		}
		
		AlarmDevicesEvent Handler = OnDeleteDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(DeletedDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnEditDevice;

	/// <summary>
	/// Raises the OnEditDevice event.
	/// </summary>
	/// <param name='EditedDevice'>Edited alarm device.</param>
	public void RaiseOnEditDevice (IAlarmDevice EditedDevice) {
		if (_MaintainClientCache && EditedDevice != null) {
			try {
				// If the ID is not cached, the indexer throws KeyNotFoundException. It is recorded
				// and the event still fires, so the cached EditState can lag behind.
				_Items[EditedDevice.ID].EditState = EditedDevice.EditState;
			} catch (Exception e) {
				_LastException = e;
			}
		}
		
		AlarmDevicesEvent Handler = OnEditDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(EditedDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnGetDevice;

	/// <summary>
	/// Raises the OnGetDevice event.
	/// </summary>
	/// <param name='GotDevice'>Got alarm device.</param>
	public void RaiseOnGetDevice (IAlarmDevice GotDevice) {
		// Unlike the other RaiseOn... methods, there is no catch here. Any exception from the
		// cache update reaches the caller before the event is raised.
		if (_MaintainClientCache && GotDevice != null) {
			// Get inserts unknown devices and replaces known ones, so the cache fills as devices
			// are read.
			if (_Items.ContainsKey(GotDevice.ID)) {
				_Items[GotDevice.ID] = GotDevice;
			} else {
				_Items.Add(GotDevice.ID, GotDevice);
			}
		}

		AlarmDevicesEvent Handler = OnGetDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(GotDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnGetDevices;

	/// <summary>
	/// Raises the OnGetDevices event.
	/// </summary>
	/// <param name='GotDevices'>Got alarm devices.</param>
	public void RaiseOnGetDevices (IAlarmDevice[] GotDevices) {
		// A null or empty array skips the cache update, but subscribers are still notified with
		// it.
		if (_MaintainClientCache && GotDevices != null && GotDevices.Length > 0) {
			foreach (IAlarmDevice item in GotDevices) {
				try {
					// Each item has its own try, so one failing entry does not stop the rest from
					// being cached.
					if (_Items.ContainsKey(item.ID)) {
						_Items[item.ID] = item;
					} else {
						_Items.Add(item.ID, item);
					}
				} catch (Exception e) {
					_LastException = e;
				}
			}
		}

		AlarmDevicesEvent Handler = OnGetDevices;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(GotDevices));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnReleaseDevice;

	/// <summary>
	/// Raises the OnReleaseDevice event.
	/// </summary>
	/// <param name='ReleasedDevice'>Released alarm device.</param>
	public void RaiseOnReleaseDevice (IAlarmDevice ReleasedDevice) {
		if (_MaintainClientCache && ReleasedDevice != null) {
			try {
				_Items[ReleasedDevice.ID].EditState = ReleasedDevice.EditState;
			} catch (Exception e) {
				_LastException = e;
			}
		}
		
		AlarmDevicesEvent Handler = OnReleaseDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(ReleasedDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnUpdateDevice;

	/// <summary>
	/// Raises the OnUpdateDevice event.
	/// </summary>
	/// <param name='UpdatedDevice'>Updated alarm device.</param>
	public void RaiseOnUpdateDevice (IAlarmDevice UpdatedDevice) {
		if (_MaintainClientCache && UpdatedDevice != null) {
			try {
				// Update only replaces entries already cached. An unknown ID is not added, unlike
				// in RaiseOnGetDevice.
				if (_Items.ContainsKey(UpdatedDevice.ID)) _Items[UpdatedDevice.ID] = UpdatedDevice;
			} catch (Exception e) {
				_LastException = e;
			}
		}
		
		AlarmDevicesEvent Handler = OnUpdateDevice;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(UpdatedDevice));
	}
	/// <summary>
	/// Additional event for observing alarm device collection (alarm device added, deleted, edited, got, released, updated, clear).
	/// This event can be raised programmatically by invoking the appropriate RaiseOn...() method.
	/// </summary>
	public event AlarmDevicesEvent OnClearDevices;

	/// <summary>
	/// Raises the OnClearDevices event.
	/// </summary>
	/// <param name='ClearedDevices'>Cleared alarm devices.</param>
	public void RaiseOnClearDevices (IAlarmDevice[] ClearedDevices) {
		if (_MaintainClientCache && ClearedDevices != null && ClearedDevices.Length > 0) {
			try {
				// One try wraps the whole loop, so the first failure stops removal of the
				// remaining items.
				foreach (IAlarmDevice item in ClearedDevices) {
					if (_Items.ContainsKey(item.ID)) _Items.Remove(item.ID);
				}
			} catch (Exception e) {
				_LastException = e;
			}
		}		
		
		AlarmDevicesEvent Handler = OnClearDevices;
		if (Handler != null) Handler (this, new AlarmDevicesEventArgs(ClearedDevices));
	}

	/// <summary>
	/// Adds a new alarm device to the configuration.
	/// </summary>
	/// <returns>
	/// The added alarm device.
	/// </returns>
	/// <param name='NewDevice'>
	/// New alarm device.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice AddDevice (IAlarmDevice NewDevice, string ClientID) {
		if (NewDevice == null) {
			_LastException = new Exception("The AddDevice method call contained invalid parameters: NewDevice null reference.");
			return null;	
		}
		// Only the empty string is rejected at this point. Other ClientID values go on to the
		// access check.
		if (ClientID == "") {
			_LastException = new Exception("The AddDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						// A denied write always raises the event with null. Denied reads, edits
						// and releases raise it only for the local client or when
						// _RaiseClientInfoEvents is set.
						RaiseOnAddDevice(null);
						return null;							
					}
				}
				
				// Dictionary.Add throws on a duplicate ID. The catch below records it, and then
				// nothing is saved, raised or broadcast.
				_Items.Add(NewDevice.ID,NewDevice);
				
				// Saving happens only after the item is in _Items, so a failing Save leaves it in
				// memory while the error is recorded.
				if (_ConfigurationFolder != null) _ConfigurationFolder.Save(NewDevice);
				
				RaiseOnAddDevice(NewDevice);
				RaiseOnCollectionChange();
				
				// The result is broadcast only when the call came from this instance's own ID. A
				// call forwarded in on behalf of another client is executed but not broadcast
				// again.
				if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("AddDevice",NewDevice);
				
				return NewDevice;
			} else {
				_ServiceProxy.ForwardFunctionCall("AddDevice",new object[]{NewDevice,ClientID});
				return null;
			}
	
		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Adds a new alarm device to the configuration.
	/// </summary>
	/// <returns>
	/// The added alarm device.
	/// </returns>
	/// <param name='NewDevice'>
	/// New alarm device.
	/// </param>
	public IAlarmDevice AddDevice (IAlarmDevice NewDevice) {
		// Passing _ID marks the call as local, which enables the broadcast and the client events
		// for the own ID.
		return AddDevice(NewDevice,_ID);
	}

	/// <summary>
	/// Gets the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// The alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice GetDevice (string ID, string ClientID) {
		if (ID == "") {
			_LastException = new Exception("The GetDevice method call contained invalid parameters: ID must not be empty.");
			return null;	
		}
		if (ClientID == "") {
			_LastException = new Exception("The GetDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			// Reads are served locally whenever the client cache is kept, even when a service
			// proxy exists. Writes are always forwarded once a proxy is set, so the cache only
			// changes through the RaiseOn... handlers.
			if (_ServiceProxy == null || _MaintainClientCache) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Read)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
						if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDevice(null);
						return null;							
					}
				}
				
				// A missing ID is not an error here. It returns null and raises the event with
				// null.
				IAlarmDevice GotDevice = _Items.ContainsKey(ID) ? _Items[ID] : null;
				
				if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDevice(GotDevice);
				
				return GotDevice;
			} else {
				// The call is forwarded with the extra true flag and null is always returned here.
				// Callers cannot tell a forwarded call from a failed one by the return value
				// alone.
				_ServiceProxy.ForwardFunctionCall("GetDevice",new object[]{ID,ClientID},true);
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Gets the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// The alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	public IAlarmDevice GetDevice (string ID) {
		return GetDevice(ID,_ID);
	}

	/// <summary>
	/// Gets all alarm devices in the configuration.
	/// </summary>
	/// <returns>
	/// Alarm devices.
	/// </returns>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice[] GetDevices (string ClientID) {
		if (ClientID == "") {
			_LastException = new Exception("The GetDevices method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null || _MaintainClientCache) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Read)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a reading access.");
						if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDevices(null);
						return null;							
					}
				}
				
				// ItemArray is taken from the base collection and returned as is to the caller and
				// to subscribers.
				IAlarmDevice[] GotDevices = ItemArray;

				if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnGetDevices(GotDevices);

				return GotDevices;
			} else {
				_ServiceProxy.ForwardFunctionCall("GetDevices",new object[]{ClientID},true);
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Gets all alarm devices in the configuration.
	/// </summary>
	/// <returns>
	/// Alarm devices.
	/// </returns>
	public IAlarmDevice[] GetDevices () {
		return GetDevices(_ID);
	}

	/// <summary>
	/// Locks the alarm device with the specified ID for exclusive access.
	/// </summary>
	/// <returns>
	/// The alarm device, if it could be locked; otherwise null.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='IntendedOperation'>
	/// Intended operation while holding the lock.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice EditDevice (string ID, EditOperationType IntendedOperation, string ClientID) {
		if (ID == "") {
			_LastException = new Exception("The EditDevice method call contained invalid parameters: ID must not be empty.");
			return null;	
		}
		if (ClientID == "") {
			_LastException = new Exception("The EditDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditDevice(null);
						return null;							
					}
				}
				
				if (_Items.ContainsKey(ID)) {
					IAlarmDevice EditedDevice = _Items[ID];
						// The lock is granted only if ApplyStateChange accepts it for this client.
						// A refused lock or an unknown ID falls through to the null result below.
						if (EditedDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Lock)) {
							// The intended operation is set only after the lock is held, so other
							// clients see it only on a locked device.
							EditedDevice.EditState.IntendedOperation = IntendedOperation;

							if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditDevice(EditedDevice);

							return EditedDevice;
						}
				}

				if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnEditDevice(null);

				return null;
			} else {
				_ServiceProxy.ForwardFunctionCall("EditDevice",new object[]{ID, IntendedOperation, ClientID},true);
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Locks the alarm device with the specified ID for exclusive access.
	/// </summary>
	/// <returns>
	/// The alarm device, if it could be locked; otherwise null.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='IntendedOperation'>
	/// Intended operation while holding the lock.
	/// </param>
	public IAlarmDevice EditDevice (string ID, EditOperationType IntendedOperation) {
		// _ID is used as the client, so the lock is held in this instance's own name.
		return EditDevice(ID,IntendedOperation,_ID);
	}
	/// <summary>
	/// Locks the alarm device with the specified ID for exclusive access and indicates the operation type 'Edit' to all other clients connected.
	/// </summary>
	/// <returns>
	/// The alarm device, if it could be locked; otherwise null.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice EditDevice (string ID, string ClientID) {
		// Defaults the intended operation to Edit.
		return EditDevice(ID,EditOperationType.Edit,ClientID);
	}
	/// <summary>
	/// Locks the alarm device with the specified ID for exclusive access and indicates the operation type 'Edit' to all other clients connected.
	/// </summary>
	/// <returns>
	/// The alarm device, if it could be locked; otherwise null.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	public IAlarmDevice EditDevice (string ID) {
		return EditDevice(ID,EditOperationType.Edit,_ID);
	}

	/// <summary>
	/// Deletes the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// Deleted alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice DeleteDevice (string ID, string ClientID) {
		if (ID == "") {
			_LastException = new Exception("The DeleteDevice method call contained invalid parameters: ID must not be empty.");
			return null;	
		}
		if (ClientID == "") {
			_LastException = new Exception("The DeleteDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						RaiseOnDeleteDevice(null);
						return null;							
					}
				}
				
				if (_Items.ContainsKey(ID)) {
					IAlarmDevice DeletedDevice = _Items[ID];
						// Deletion needs the EditState to accept a Delete from this client.
						// Otherwise the device stays and null is returned.
						if (DeletedDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Delete)) {
							_Items.Remove(ID);

							// The device is removed from memory before the store, so a failing
							// Delete on the store still leaves it out of _Items.
							if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ID);							
							
							RaiseOnDeleteDevice(DeletedDevice);
							RaiseOnCollectionChange();

							if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("DeleteDevice",DeletedDevice);

							return DeletedDevice;
						}
				}
				
				RaiseOnDeleteDevice(null);
				
				return null;
			} else {
				_ServiceProxy.ForwardFunctionCall("DeleteDevice",new object[]{ID,ClientID});
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Deletes the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// Deleted alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	public IAlarmDevice DeleteDevice (string ID) {
		return DeleteDevice(ID,_ID);
	}

	/// <summary>
	/// Updates the specified alarm device.
	/// </summary>
	/// <returns>
	/// Updated alarm device.
	/// </returns>
	/// <param name='ModifiedDevice'>
	/// Modified alarm device.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice UpdateDevice (IAlarmDevice ModifiedDevice, string ClientID) {
		if (ModifiedDevice == null) {
			_LastException = new Exception("The UpdateDevice method call contained invalid parameters: ModifiedDevice null reference.");
			return null;	
		}
		if (ClientID == "") {
			_LastException = new Exception("The UpdateDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						RaiseOnUpdateDevice(null);
						return null;							
					}
				}
				
				if (_Items.ContainsKey(ModifiedDevice.ID)) {
					IAlarmDevice StoredDevice = _Items[ModifiedDevice.ID];
						// The update is accepted only if the stored device's EditState allows an
						// Update by this client.
						if (StoredDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Update)) {
							// The stored EditState moves onto the incoming object, so the lock
							// granted to the client stays in place after the instance in the
							// collection is replaced.
							ModifiedDevice.EditState = StoredDevice.EditState;
							_Items[StoredDevice.ID] = ModifiedDevice;

							// The modified device is saved after it replaces the stored one, so
							// the store receives the instance that carries the kept EditState.
							if (_ConfigurationFolder != null) _ConfigurationFolder.Save(ModifiedDevice);							
							
							RaiseOnUpdateDevice(ModifiedDevice);
							RaiseOnCollectionChange();

							if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("UpdateDevice",ModifiedDevice);

							return ModifiedDevice;
						}
				}
				
				RaiseOnUpdateDevice(null);
				
				return null;
			} else {
				_ServiceProxy.ForwardFunctionCall("UpdateDevice",new object[]{ModifiedDevice,ClientID});
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Updates the specified alarm device.
	/// </summary>
	/// <returns>
	/// Updated alarm device.
	/// </returns>
	/// <param name='ModifiedDevice'>
	/// Modified alarm device.
	/// </param>
	public IAlarmDevice UpdateDevice (IAlarmDevice ModifiedDevice) {
		return UpdateDevice(ModifiedDevice,_ID);
	}

	/// <summary>
	/// Releases the lock of the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// Released alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice ReleaseDevice (string ID, string ClientID) {
		if (ID == "") {
			_LastException = new Exception("The ReleaseDevice method call contained invalid parameters: ID must not be empty.");
			return null;	
		}
		if (ClientID == "") {
			_LastException = new Exception("The ReleaseDevice method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseDevice(null);
						return null;							
					}
				}
				
				if (_Items.ContainsKey(ID)) {
					IAlarmDevice ReleasedDevice = _Items[ID];
						// Release changes only the lock state. Nothing is saved, no collection
						// change is raised and nothing is broadcast.
						if (ReleasedDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Release)) {
							if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseDevice(ReleasedDevice);
							return ReleasedDevice;
						}
				}
				
				if (ClientID == _ID || _RaiseClientInfoEvents) RaiseOnReleaseDevice(null);

				return null;
			} else {
				_ServiceProxy.ForwardFunctionCall("ReleaseDevice",new object[]{ID,ClientID},true);
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Releases the lock of the alarm device with the specified ID.
	/// </summary>
	/// <returns>
	/// Released alarm device.
	/// </returns>
	/// <param name='ID'>
	/// Alarm device ID.
	/// </param>
	public IAlarmDevice ReleaseDevice (string ID) {
		return ReleaseDevice(ID,_ID);
	}

	/// <summary>
	/// Clears the alarm device collection.
	/// </summary>
	/// <returns>
	/// Cleared alarm devices.
	/// </returns>
	/// <param name='ClearanceBehaviour'>
	/// Clearance behaviour type.
	/// </param>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice[] ClearDevices (ClearanceBehaviourType ClearanceBehaviour, string ClientID) {
		if (ClientID == "") {
			_LastException = new Exception("The ClearDevices method call contained invalid parameters: ClientID must not be empty.");
			return null;	
		}

		try {
			if (_ServiceProxy == null) {			
				if (_AccessManager != null) {
					if (!_AccessManager.ValidateAccess<IAlarmDevice>(this,ClientID,AccessPermissionType.Write)) {
						_LastException = new Exception("The requesting client/operator does not have sufficient rights to execute a writing access.");
						RaiseOnClearDevices(null);
						return null;							
					}
				}
				
				List<IAlarmDevice> ClearedDevices = new List<IAlarmDevice>();

				foreach(IAlarmDevice ConfigurationAlarmDevice in _Items.Values) {
						// Each device is locked for this client first. Under AllOrNothing, one
						// refused lock releases every lock taken so far and empties the list.
						// Nothing is then removed, and the method returns and raises an empty
						// array, not null.
						if (ConfigurationAlarmDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Lock)) {
							ClearedDevices.Add(ConfigurationAlarmDevice);
						} else {
							if (ClearanceBehaviour == ClearanceBehaviourType.AllOrNothing) {
								foreach (IAlarmDevice ClearedAlarmDevice in ClearedDevices) {
									// The release result is not checked. Locks taken in this call
									// are handed back on a best-effort basis.
									ClearedAlarmDevice.EditState.ApplyStateChange(ClientID,EditOperationType.Release);
								}
								ClearedDevices.Clear();
								break;
							}
					}
				}
				
				// Removal happens in a second pass because a Dictionary cannot be changed while
				// its Values are being enumerated.
				foreach (IAlarmDevice ClearedAlarmDevice in ClearedDevices) {
					_Items.Remove(ClearedAlarmDevice.ID);
					if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ClearedAlarmDevice.ID);		
				}
				
				// The array given to subscribers is a separate copy from the one broadcast and the
				// one returned.
				RaiseOnClearDevices(ClearedDevices.ToArray());
				RaiseOnCollectionChange();
				
				if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult("ClearDevices",ClearedDevices.ToArray());

				return ClearedDevices.ToArray();
			} else {
				_ServiceProxy.ForwardFunctionCall("ClearDevices",new object[]{ClearanceBehaviour, ClientID});
				return null;
			}

		} catch (Exception e) {
			_LastException = e;
			return null;
		}
	}
	/// <summary>
	/// Clears the alarm device collection.
	/// </summary>
	/// <returns>
	/// Cleared alarm devices.
	/// </returns>
	public IAlarmDevice[] ClearDevices (ClearanceBehaviourType ClearanceBehaviour) {
		return ClearDevices(ClearanceBehaviour,_ID);
	}
	/// <summary>
	/// Clears the alarm device collection.
	/// </summary>
	/// <returns>
	/// Cleared alarm devices.
	/// </returns>
	/// <param name='ClientID'>
	/// ID of the intending client.
	/// </param>
	public IAlarmDevice[] ClearDevices (string ClientID) {
		// Defaults to AllOrNothing, so a single locked device prevents any removal.
		return ClearDevices(ClearanceBehaviourType.AllOrNothing,ClientID);
	}
	/// <summary>
	/// Clears the alarm device collection.
	/// </summary>
	/// <returns>
	/// Cleared alarm devices.
	/// </returns>
	public IAlarmDevice[] ClearDevices () {
		// Uses AllOrNothing and the local ID.
		return ClearDevices(ClearanceBehaviourType.AllOrNothing,_ID);
	}

}

}
