/*
 * Holds configuration items keyed by ID and sends every item operation down one of two paths. With
 * a service proxy set, the call is forwarded to a peer under the caller's method name, and a
 * default value is returned at once. Otherwise it runs locally: the access manager checks rights,
 * the item's edit state grants or refuses the lock, the configuration folder is saved or deleted,
 * and OnCollectionChange is raised. When a service stub is set, results of calls made under the
 * collection's own ID are also broadcast to the peers. Proxy and stub exclude each other, and the
 * client cache can only be switched on while a proxy is set. The single item dictionary is shared
 * by the item operations, import/export and the shadow-copy updates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Project.Configuration
{
	/// <summary>
	/// Base of the configuration collections: the items, their storage, access management, and
	/// the stub (server) or proxy (client) that joins the collection to its peers. Access checks
	/// through the AccessManager apply while the AccessManager collection is active.
	/// </summary>
	[Serializable]
	public abstract class ConfigurationCollection<T> : ConfigurationCore, IConfigurationCollection<T> where T : IConfigurationBase
	{
		#region Data members

		/// <summary>
		/// Keyed by each item's ID. Add, update, import and the shadow-copy paths all write under
		/// Item.ID, so a second item with an existing ID replaces the first rather than standing
		/// beside it.
		/// </summary>
		protected IDictionary<string, T> _Items = new Dictionary<string, T>();
		protected bool _Active;
		protected IDataFolder<IConfigurationBase> _ConfigurationFolder;
		/// <summary>
		/// Read and write levels are kept zero or above by their setters; the deserializing
		/// constructor takes stored values as they are.
		/// </summary>
		protected int _AccessLevelRead;
		protected int _AccessLevelWrite;
		protected AccessPermissionType _AccessPermission = AccessPermissionType.ReadWrite;
		protected IOperators _AccessManager;
		/// <summary>
		/// While true on a client, _GetItem and _GetItems answer from the local _Items instead of
		/// forwarding, and _MaintainCache applies incoming results to _Items; with it false,
		/// _MaintainCache does nothing.
		/// </summary>
		protected bool _MaintainClientCache;
		/// <summary>
		/// When set, read, edit and release callbacks also fire for requests made under a client ID
		/// other than the collection's own; without it those calls only return their result.
		/// </summary>
		protected bool _RaiseClientInfoEvents;
		/// <summary>
		/// Decides whether the dictionary travels with the rest of the state. A collection loaded
		/// from a stream written with false keeps the empty dictionary from this field's
		/// initializer.
		/// </summary>
		protected bool _SerializeItems = true;
		protected IServiceProxy _ServiceProxy;
		protected IServiceStub _ServiceStub;
		/// <summary>
		/// Copied into the proxy or stub at the moment one is assigned; a later change of this
		/// field does not reach an already assigned proxy or stub.
		/// </summary>
		protected string _MulticastAddress = string.Empty;
		/// <summary>
		/// Failed access checks, exports and imports record their cause here instead of throwing;
		/// read it after a false, null or default result.
		/// </summary>
		[NonSerialized]
		protected Exception _LastException;
		/// <summary>
		/// Keeps the identity the collection was created with, so that Impersonate can return to it
		/// after _ID has been replaced.
		/// </summary>
		private readonly string _NativeID;
		/// <summary>
		/// Type's full name without the namespace prefix; it forms the middle part of the proxy's
		/// and stub's local queue names.
		/// </summary>
		private readonly string _AddressBase;

		#endregion

		#region Constructors and serialization

		protected ConfigurationCollection()
		{
			// ConfigurationCore's field initializer has already put a fresh GUID into _ID, and
			// that GUID becomes the native identity.
			_NativeID = _ID;
			// "VALTABEX.Project.Configuration.Access.Operators" gives the queue address base
			// "Configuration.Access.Operators".
			_AddressBase = GetType().FullName.Replace("VALTABEX.Project.", "");
		}

		protected ConfigurationCollection(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Defaults are set before the try block, so a stream that lacks the native ID or the
			// type name part still leaves both fields set.
			_NativeID = _ID;
			_AddressBase = GetType().FullName.Replace("VALTABEX.Project.", "");
			// A missing or mistyped entry ends the reading where it occurs: fields read before it
			// keep their stored values, later ones keep their defaults, and only a warning is
			// logged.
			try
			{
				// The _ID restored by the base may be an impersonated one; the native ID is stored
				// apart so that Impersonate(null) still returns to the original identity.
				_NativeID = FieldData.GetString("_NativeID");
				_Active = FieldData.GetBoolean("_Active");
				_AccessLevelRead = FieldData.GetInt32("_AccessLevelRead");
				_AccessLevelWrite = FieldData.GetInt32("_AccessLevelWrite");
				_AccessPermission = (AccessPermissionType)FieldData.GetValue("_AccessPermission", typeof(AccessPermissionType));
				_RaiseClientInfoEvents = FieldData.GetBoolean("_RaiseClientInfoEvents");
				_MulticastAddress = FieldData.GetString("_MulticastAddress");
				_SerializeItems = FieldData.GetBoolean("_SerializeItems");
				// Mirrors the condition in GetObjectData: "_Items" is only in the stream when
				// _SerializeItems was true when the collection was saved.
				if (_SerializeItems)
					_Items = (IDictionary<string, T>)FieldData.GetValue("_Items", typeof(IDictionary<string, T>));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Stubs, proxies, the access manager and the folder belong to the running project and
		/// are set up again after loading; only the collection's own state is written.
		/// </summary>
		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			// The base writes "_ID" first. Each name added here must match the key read in the
			// deserializing constructor, or that field falls back to its default on loading.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_NativeID", _NativeID);
			FieldData.AddValue("_Active", _Active);
			FieldData.AddValue("_AccessLevelRead", _AccessLevelRead);
			FieldData.AddValue("_AccessLevelWrite", _AccessLevelWrite);
			FieldData.AddValue("_AccessPermission", _AccessPermission);
			FieldData.AddValue("_RaiseClientInfoEvents", _RaiseClientInfoEvents);
			FieldData.AddValue("_MulticastAddress", _MulticastAddress);
			FieldData.AddValue("_SerializeItems", _SerializeItems);
			if (_SerializeItems)
				FieldData.AddValue("_Items", _Items);
		}

		#endregion

		#region Properties

		public event ConfigurationEvent OnCollectionChange;

		/// <summary>
		/// Raised after every change of the collection's content.
		/// </summary>
		public void RaiseOnCollectionChange()
		{
			ConfigurationEvent Handler = OnCollectionChange;
			// The delegate is copied to a local before the null check, so a handler removed in
			// between cannot cause a null call. Handlers receive a snapshot of all items, not only
			// the changed ones.
			if (Handler != null) Handler(this, new ConfigurationEventArgs(ItemArray.Cast<IConfigurationBase>().ToArray()));
		}

		/// <summary>
		/// Returns the live dictionary itself, so changes made through it skip access checks, the
		/// edit state, the folder and OnCollectionChange.
		/// </summary>
		public IDictionary<string, T> Items
		{
			get { return _Items; }
		}

		public T[] ItemArray
		{
			// Builds a new array on each call, so callers such as _ClearItems can walk it while
			// _Items is changed.
			get { return _Items.Values.ToArray(); }
		}

		public T[] GetItems()
		{
			return ItemArray;
		}

		public Exception LastException
		{
			get { return _LastException; }
		}

		public bool Active
		{
			get { return _Active; }
			set { _Active = value; }
		}

		public bool SerializeItems
		{
			get { return _SerializeItems; }
			set { _SerializeItems = value; }
		}

		public IDataFolder<IConfigurationBase> ConfigurationFolder
		{
			get { return _ConfigurationFolder; }
			set { _ConfigurationFolder = value; }
		}

		public int AccessLevelRead
		{
			get { return _AccessLevelRead; }
			// Negative values are ignored without an error, and the level keeps its previous
			// value.
			set { if (value >= 0) _AccessLevelRead = value; }
		}

		public int AccessLevelWrite
		{
			get { return _AccessLevelWrite; }
			set { if (value >= 0) _AccessLevelWrite = value; }
		}

		public AccessPermissionType AccessPermission
		{
			get { return _AccessPermission; }
			set { _AccessPermission = value; }
		}

		public IOperators AccessManager
		{
			get { return _AccessManager; }
			set { _AccessManager = value; }
		}

		public bool MaintainClientCache
		{
			get { return _MaintainClientCache; }
			set
			{
				// Setting true without a proxy throws, while setting false is always allowed;
				// assigning a stub later also resets the flag to false.
				if (value && _ServiceProxy == null)
					throw new Exception("Service proxy not enabled, local collection maintenance can only become activated for remote clients.");
				_MaintainClientCache = value;
			}
		}

		public bool RaiseClientInfoEvents
		{
			get { return _RaiseClientInfoEvents; }
			set { _RaiseClientInfoEvents = value; }
		}

		public IServiceProxy ServiceProxy
		{
			get { return _ServiceProxy; }
			set
			{
				// Null is always accepted and ends the proxy role; a non-null proxy is refused
				// while a stub is set.
				if (_ServiceStub != null && value != null)
					throw new Exception("Service stub function is enabled and prevents collection of being a service proxy at the same time.");
				_ServiceProxy = value;
				if (_ServiceProxy != null)
				{
					_ServiceProxy.MulticastAddress = _MulticastAddress;
					// Client queue names end with the collection's ID in braces, e.g.
					// "[VALTABEX.Client][Configuration.Access.Operators]{<ID>}". Hashed addressing
					// puts the decimal GetHashCode of the address base in the middle part instead.
					// The ID is taken at assignment, so a later Impersonate does not change the
					// queue name.
					_ServiceProxy.LocalQueuename = "[VALTABEX.Client][" + (_ServiceProxy.UseHashedAddressing ? _AddressBase.GetHashCode().ToString() : _AddressBase) + "]{" + _ID + "}";
					_ServiceProxy.HostCollection = this;
				}
			}
		}

		public IServiceStub ServiceStub
		{
			get { return _ServiceStub; }
			set
			{
				if (_ServiceProxy != null && value != null)
					throw new Exception("Service proxy function is enabled and prevents collection of being a service stub at the same time.");
				_ServiceStub = value;
				if (_ServiceStub != null)
				{
					_ServiceStub.MulticastAddress = _MulticastAddress;
					// The server queue name has no ID part, so every stub of the same collection
					// type gets the same name.
					_ServiceStub.LocalQueuename = "[VALTABEX.Server][" + (_ServiceStub.UseHashedAddressing ? _AddressBase.GetHashCode().ToString() : _AddressBase) + "]";
					_ServiceStub.HostCollection = this;
					// A server answers from its own items, so the client cache flag is turned off.
					_MaintainClientCache = false;
				}
			}
		}

		/// <summary>
		/// Calls without a client ID run as OperatorID from now on; null or empty returns to the
		/// collection's own identity.
		/// </summary>
		public string Impersonate(string OperatorID)
		{
			// The item operations compare ClientID with _ID to tell the collection's own calls
			// from foreign ones, so impersonating changes which calls fire callbacks and
			// broadcasts.
			_ID = !string.IsNullOrEmpty(OperatorID) ? OperatorID : _NativeID;
			return _ID;
		}

		#endregion

		#region Item operations

		// The operations that the collections of this part share; a collection's public methods
		// pass their own name, so that a client forwards the call under it and the server
		// broadcasts the result under it.

		protected bool _HasAccess(string ClientID, AccessPermissionType RequiredPermission)
		{
			// Without an access manager every request passes. A refusal sets _LastException and
			// returns false, and the caller then reports default or null.
			if (_AccessManager == null || _AccessManager.ValidateAccess<T>(this, ClientID, RequiredPermission)) return true;
			_LastException = new Exception("The requesting client/operator does not have sufficient rights for this access.");
			return false;
		}

		/// <summary>
		/// Keeps the local copy of a client up to date with the results that reach it.
		/// </summary>
		protected void _MaintainCache(T[] Items, bool Remove)
		{
			// Null entries are skipped. Remove deletes by ID; otherwise the item is inserted or
			// replaces the entry with the same ID.
			if (!_MaintainClientCache || Items == null) return;
			foreach (T Item in Items)
			{
				if (Item == null) continue;
				if (Remove) _Items.Remove(Item.ID);
				else _Items[Item.ID] = Item;
			}
		}

		protected T _AddItem(T NewItem, string ClientID, string CallerName, Action<T> Callback)
		{
			// On a client the call is only forwarded and default returned; the outcome reaches
			// this side later through the peer, so Callback is not called here.
			if (_ServiceProxy != null)
			{
				_ServiceProxy.ForwardFunctionCall(CallerName, new object[] { NewItem, ClientID });
				return default(T);
			}
			// A null item or a refused write calls back with default and changes nothing.
			if (NewItem == null || !_HasAccess(ClientID, AccessPermissionType.Write))
			{
				Callback(default(T));
				return default(T);
			}
			// Adding replaces any item with the same ID without asking that item's edit state.
			_Items[NewItem.ID] = NewItem;
			if (_ConfigurationFolder != null) _ConfigurationFolder.Save(NewItem);
			Callback(NewItem);
			RaiseOnCollectionChange();
			// Order is store, save, callback, change event, broadcast. Only calls made under the
			// collection's own ID are broadcast; calls under another ClientID are not broadcast
			// from here.
			if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, NewItem);
			return NewItem;
		}

		protected T _GetItem(string ID, string ClientID, string CallerName, Action<T> Callback)
		{
			// With the client cache on, reads are answered from the local items; without it they
			// are forwarded with the extra true argument, and default is returned.
			if (_ServiceProxy != null && !_MaintainClientCache)
			{
				_ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID }, true);
				return default(T);
			}
			T Item;
			// A refused read and an unknown ID both give default(T). The access check comes first,
			// so a refused caller never reaches the dictionary.
			if (!_HasAccess(ClientID, AccessPermissionType.Read) || !_Items.TryGetValue(ID, out Item)) Item = default(T);
			// The callback fires for the collection's own calls, and for other clients' calls only
			// when RaiseClientInfoEvents is set; the item is returned in either case.
			if (ClientID == _ID || _RaiseClientInfoEvents) Callback(Item);
			return Item;
		}

		protected T[] _GetItems(string ClientID, string CallerName, Action<T[]> Callback)
		{
			if (_ServiceProxy != null && !_MaintainClientCache)
			{
				_ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ClientID }, true);
				return null;
			}
			// A refused read gives null, while an empty collection gives an empty array.
			T[] Items = _HasAccess(ClientID, AccessPermissionType.Read) ? ItemArray : null;
			if (ClientID == _ID || _RaiseClientInfoEvents) Callback(Items);
			return Items;
		}

		/// <summary>
		/// Runs RequestedOperation on the item's edit state; Apply does the rest of the work once
		/// the edit state has granted it.
		/// </summary>
		private T _ChangeItem(string ID, string ClientID, EditOperationType RequestedOperation, Action<T> Apply, object[] Parameters, string CallerName, Action<T> Callback, bool Notify)
		{
			if (_ServiceProxy != null)
			{
				// The forwarded flag is the inverse of Notify: edit and release forward with true,
				// and update and delete with false.
				_ServiceProxy.ForwardFunctionCall(CallerName, Parameters, !Notify);
				return default(T);
			}
			T Item;
			// Checks run in order and stop at the first failure: write right, non-null ID,
			// existing item, then the edit state's consent to RequestedOperation for this client.
			// Apply runs only when all four pass; a granted request with no Apply returns the item
			// unchanged.
			if (!_HasAccess(ClientID, AccessPermissionType.Write) || ID == null || !_Items.TryGetValue(ID, out Item) || !Item.EditState.ApplyStateChange(ClientID, RequestedOperation))
				Item = default(T);
			else if (Apply != null)
				Apply(Item);
			// Notifying operations (update, delete) always call back, with default on failure;
			// edit and release follow the same own-ID or RaiseClientInfoEvents rule as the reads.
			if (Notify || ClientID == _ID || _RaiseClientInfoEvents) Callback(Item);
			// Change event and broadcast happen only on success, and the broadcast only for the
			// collection's own calls.
			if (Notify && Item != null)
			{
				RaiseOnCollectionChange();
				if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Item);
			}
			return Item;
		}

		protected T _EditItem(string ID, EditOperationType IntendedOperation, string ClientID, string CallerName, Action<T> Callback)
		{
			// Asks the edit state for Edit under ClientID and, once granted, records what the
			// client intends to do with the item.
			return _ChangeItem(ID, ClientID, EditOperationType.Edit, Item => Item.EditState.IntendedOperation = IntendedOperation,
				new object[] { ID, IntendedOperation, ClientID }, CallerName, Callback, false);
		}

		protected T _ReleaseItem(string ID, string ClientID, string CallerName, Action<T> Callback)
		{
			// With no Apply step, releasing is left entirely to the edit state's state change.
			return _ChangeItem(ID, ClientID, EditOperationType.Release, null, new object[] { ID, ClientID }, CallerName, Callback, false);
		}

		protected T _UpdateItem(T ModifiedItem, string ClientID, string CallerName, Action<T> Callback)
		{
			// Updated stays default unless Apply ran, so both the callback and the return value
			// report a failed update as default; _ChangeItem's own return value is not used.
			T Updated = default(T);
			// A null ModifiedItem passes a null ID, which _ChangeItem turns into a failure before
			// Apply can touch it.
			_ChangeItem(ModifiedItem == null ? null : ModifiedItem.ID, ClientID, EditOperationType.Update, Original =>
			{
				// The replacement object takes over the stored item's edit state, so the lock
				// granted for this update carries over to it.
				ModifiedItem.EditState = Original.EditState;
				_Items[ModifiedItem.ID] = ModifiedItem;
				if (_ConfigurationFolder != null) _ConfigurationFolder.Save(ModifiedItem);
				Updated = ModifiedItem;
			}, new object[] { ModifiedItem, ClientID }, CallerName, Item => Callback(Updated), true);
			return Updated;
		}

		protected T _DeleteItem(string ID, string ClientID, string CallerName, Action<T> Callback)
		{
			// Removal needs the edit state to grant Delete to this client; on success the removed
			// item is still returned and passed to the callback.
			return _ChangeItem(ID, ClientID, EditOperationType.Delete, Item =>
			{
				_Items.Remove(ID);
				if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ID);
			}, new object[] { ID, ClientID }, CallerName, Callback, true);
		}

		/// <summary>
		/// Removes every item that the client can lock. With cbtClearAllWithCheck, an item locked
		/// by someone else leaves the whole collection as it was.
		/// </summary>
		protected T[] _ClearItems(ClearanceBehaviourType ClearanceBehaviour, string ClientID, string CallerName, Action<T[]> Callback)
		{
			if (_ServiceProxy != null)
			{
				_ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ClearanceBehaviour, ClientID });
				return null;
			}
			// Without the write right, the callback gets null and nothing is locked or removed.
			if (!_HasAccess(ClientID, AccessPermissionType.Write))
			{
				Callback(null);
				return null;
			}
			List<T> Cleared = new List<T>();
			foreach (T Item in ItemArray)
			{
				// Each item the client can lock through Edit is collected. Example with items A, B
				// and C where B refuses: with cbtClearAllWithCheck, A is released again and
				// nothing is removed; with any other behaviour, A and C are removed and B stays.
				if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
					Cleared.Add(Item);
				else if (ClearanceBehaviour == ClearanceBehaviourType.cbtClearAllWithCheck)
				{
					foreach (T Locked in Cleared) Locked.EditState.ApplyStateChange(ClientID, EditOperationType.Release);
					Cleared.Clear();
					break;
				}
			}
			// Removal happens only after all items were tried, so a check failure never leaves the
			// collection half cleared.
			foreach (T Item in Cleared)
			{
				_Items.Remove(Item.ID);
				if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(Item.ID);
			}
			T[] Result = Cleared.ToArray();
			Callback(Result);
			// The change event needs at least one removed item, but the callback and the broadcast
			// happen even with an empty result.
			if (Result.Length > 0) RaiseOnCollectionChange();
			if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Result);
			return Result;
		}

		#endregion

		#region Export and import

		public byte[] ExportItems()
		{
			using (MemoryStream Stream = new MemoryStream())
			{
				// BinaryFormatter writes a snapshot array of the stored items, and each item's own
				// serialization decides what goes into it.
				new BinaryFormatter().Serialize(Stream, ItemArray);
				return Stream.ToArray();
			}
		}

		public bool ExportItems(string FileName)
		{
			try
			{
				// Any error from writing the file goes to _LastException and is reported as false.
				File.WriteAllBytes(FileName, ExportItems());
				return true;
			}
			catch (Exception Ex)
			{
				_LastException = Ex;
				return false;
			}
		}

		/// <summary>
		/// Adds the exported items, replacing those with the same ID.
		/// </summary>
		public bool ImportItems(byte[] Serialization)
		{
			try
			{
				using (MemoryStream Stream = new MemoryStream(Serialization))
				{
					// The whole stream is read as one T[] before any item is stored, so a format
					// or cast error leaves the collection unchanged; a Save failure part-way
					// leaves the items already stored in place.
					foreach (T Item in (T[])new BinaryFormatter().Deserialize(Stream))
					{
						_Items[Item.ID] = Item;
						if (_ConfigurationFolder != null) _ConfigurationFolder.Save(Item);
					}
				}
				// Raised once after the loop, even when the array was empty.
				RaiseOnCollectionChange();
				return true;
			}
			catch (Exception Ex)
			{
				_LastException = Ex;
				return false;
			}
		}

		public bool ImportItems(string FileName)
		{
			try
			{
				// Read errors are caught here; failures inside the byte overload have already set
				// _LastException and come back as false.
				return ImportItems(File.ReadAllBytes(FileName));
			}
			catch (Exception Ex)
			{
				_LastException = Ex;
				return false;
			}
		}

		#endregion

		#region Shadow copies

		public T[] CreateShadowCopies(FilterExpression Filter)
		{
			// A null filter takes every item. Each result is a shadow copy rather than the stored
			// object, so changes to it only reach the collection through UpdateFromShadowCopies.
			return ItemArray.Where(Item => Filter == null || Filter.Eval(Item)).Select(Item => Item.CreateShadowCopy<T>()).ToArray();
		}

		public T[] CreateShadowCopies()
		{
			return CreateShadowCopies(null);
		}

		/// <summary>
		/// Takes over the changes of the updated copies, adds the added ones and removes the
		/// deleted ones; false when an update failed.
		/// </summary>
		public bool UpdateFromShadowCopies(T[] UpdatedItems, T[] AddedItems, T[] DeletedItems, string ClientID)
		{
			if (_ServiceProxy != null)
			{
				// On a client the call is forwarded under this fixed name and reported as true,
				// whatever the outcome on the other side.
				_ServiceProxy.ForwardFunctionCall("UpdateFromShadowCopies", new object[] { UpdatedItems, AddedItems, DeletedItems, ClientID });
				return true;
			}
			bool Result = true;
			// Null arrays count as empty. An update fails when its ID is unknown or the original
			// refuses the copy; the remaining items are still processed, and only the result turns
			// false.
			foreach (T Item in UpdatedItems ?? new T[0])
			{
				T Original;
				if (_Items.TryGetValue(Item.ID, out Original) && Original.UpdateFromShadowCopy(Item))
				{
					if (_ConfigurationFolder != null) _ConfigurationFolder.Save(Original);
				}
				else Result = false;
			}
			foreach (T Item in AddedItems ?? new T[0])
			{
				// Added copies become regular items and replace any stored item with the same ID.
				Item.IsShadowCopy = false;
				_Items[Item.ID] = Item;
				if (_ConfigurationFolder != null) _ConfigurationFolder.Save(Item);
			}
			foreach (T Item in DeletedItems ?? new T[0])
			{
				// The folder is only asked to delete IDs that were actually present.
				if (_Items.Remove(Item.ID) && _ConfigurationFolder != null) _ConfigurationFolder.Delete(Item.ID);
			}
			// Raised once after all three lists, even when nothing changed.
			RaiseOnCollectionChange();
			return Result;
		}

		public bool UpdateFromShadowCopies(T[] UpdatedItems, T[] AddedItems, T[] DeletedItems)
		{
			// Without a client ID the current _ID is used, which follows Impersonate.
			return UpdateFromShadowCopies(UpdatedItems, AddedItems, DeletedItems, _ID);
		}

		/// <summary>
		/// Takes over the copies of existing items; with AdjustCollection, copies of unknown
		/// items are added and items without a copy are removed.
		/// </summary>
		public bool UpdateFromShadowCopies(T[] ShadowCopies, bool AdjustCollection, string ClientID)
		{
			// Known IDs become updates. Example: stored {A, B}, copies {A', C'}: with
			// AdjustCollection A is updated, C added and B deleted; without it only A is updated
			// and C' is ignored.
			HashSet<string> IDs = new HashSet<string>(ShadowCopies.Select(Copy => Copy.ID));
			return UpdateFromShadowCopies(
				ShadowCopies.Where(Copy => _Items.ContainsKey(Copy.ID)).ToArray(),
				AdjustCollection ? ShadowCopies.Where(Copy => !_Items.ContainsKey(Copy.ID)).ToArray() : null,
				AdjustCollection ? ItemArray.Where(Item => !IDs.Contains(Item.ID)).ToArray() : null,
				ClientID);
		}

		public bool UpdateFromShadowCopies(T[] ShadowCopies, bool AdjustCollection)
		{
			return UpdateFromShadowCopies(ShadowCopies, AdjustCollection, _ID);
		}

		public bool UpdateFromShadowCopies(T[] ShadowCopies, string ClientID)
		{
			// Without AdjustCollection, copies of unknown items are ignored and no item is
			// removed.
			return UpdateFromShadowCopies(ShadowCopies, false, ClientID);
		}

		public bool UpdateFromShadowCopies(T[] ShadowCopies)
		{
			return UpdateFromShadowCopies(ShadowCopies, false, _ID);
		}

		#endregion
	}
}
