/*
 * Holds a string-keyed set of project items and runs in one of two modes. With no service proxy,
 * the item operations work on the local dictionary and call a supplied callback. Edit, release and
 * delete first ask each item's EditState to accept a transition for the calling client ID. Get and
 * delete also broadcast their result through the service stub when the caller is the collection's
 * own ID. With a service proxy set, each operation forwards its name and arguments through the
 * proxy and returns default or null at once. The proxy and stub setters reject having both at
 * once, and the serializer and deserialization constructor share one set of key names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project
{
      [Serializable]
    public partial class ProjectCollection<T> : ProjectCore, IProjectCollection<T> where T : IProjectBase
    {
        #region Data members

        protected readonly object ProjectItemsLock = new object();

        /// <summary>
        /// Key is the item ID that every operation looks up with ContainsKey before indexing, so an
        /// unknown ID is skipped or yields default(T) instead of throwing KeyNotFoundException.
        /// </summary>
        protected IDictionary<string, T> _Items = new Dictionary<string, T>();

        protected bool _Active = true;

        /// <summary>
        /// Created lazily by the ConfigurationFolder getter; the delete operations read this field
        /// directly, so they remove a matching entry only when a folder already exists and never
        /// cause one to be created.
        /// </summary>
        protected IDataFolder<IProjectBase> _ConfigurationFolder;

        /// <summary>
        /// Kept non-negative by the property setter; the deserialization constructor assigns it
        /// directly without that check.
        /// </summary>
        protected int _AccessLevelRead;

        protected int _AccessLevelWrite;

        protected AccessPermissionType _AccessPermission = AccessPermissionType.ReadWrite;

        protected IOperators _AccessManager;

        /// <summary>
        /// Can only become true through the property while a service proxy is set, and assigning a
        /// non-null service stub forces it back to false.
        /// </summary>
        protected bool _MaintainClientCache = false;

        /// <summary>
        /// When true, the edit and release operations invoke their callback for every client ID,
        /// not only for the collection's own _ID.
        /// </summary>
        protected bool _RaiseClientInfoEvents = false;

        /// <summary>
        /// A non-null proxy switches every base operation into forwarding mode; the proxy and stub
        /// setters keep at most one of _ServiceProxy and _ServiceStub non-null when a value is
        /// assigned.
        /// </summary>
        protected IServiceProxy _ServiceProxy;

        protected IServiceStub _ServiceStub;

        /// <summary>
        /// Value of _ID taken at construction or restored from serialized data; Impersonate falls
        /// back to it when given a null or empty operator ID.
        /// </summary>
        private readonly string _NativeID;

        /// <summary>
        /// Used as the middle part of the local queue name that the ServiceProxy and ServiceStub
        /// setters build.
        /// </summary>
        private string _AddressBase = string.Empty;

        /// <summary>
        /// Copied into the proxy or stub at the moment one of them is assigned.
        /// </summary>
        protected string _MulticastAddress = string.Empty;

        #endregion

        #region Constructors

        public ProjectCollection()
        {
            // Captures the identity already present in the inherited _ID so Impersonate can later
            // restore it.
            _NativeID = _ID;
            // The namespace prefix is stripped to form the queue address base, so
            // "VALTABEX.Project.Foo" becomes "Foo". Every occurrence of the prefix is removed, not
            // only the leading one.
            _AddressBase = GetType().FullName.Replace("VALTABEX.Project.", "");
        }

        #endregion

        #region Deserialization constructor

        /// <summary>
        /// Field initializers run before this body, so if any read below throws, that field and
        /// every one after it keep their initializer values. For example, a missing "_Items" entry
        /// leaves an empty Dictionary. A failing first read leaves the readonly _NativeID null.
        /// </summary>
        internal ProjectCollection(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
        {
            try
            {
                // SerializationInfo is keyed by name, so the read order may differ from
                // GetObjectData, but each key string must match the one written there exactly.
                _NativeID = (string)FieldData.GetValue("_NativeID", typeof(string));
                _Active = (bool)FieldData.GetValue("_Active", typeof(bool));
                _ConfigurationFolder = (IDataFolder<IProjectBase>)FieldData.GetValue("_ConfigurationFolder", typeof(IDataFolder<IProjectBase>));
                _AccessLevelRead = (int)FieldData.GetValue("_AccessLevelRead", typeof(int));
                _AccessLevelWrite = (int)FieldData.GetValue("_AccessLevelWrite", typeof(int));
                _AccessPermission = (AccessPermissionType)FieldData.GetValue("_AccessPermission", typeof(AccessPermissionType));
                _AccessManager = (IOperators)FieldData.GetValue("_AccessManager", typeof(IOperators));
                _MaintainClientCache = (bool)FieldData.GetValue("_MaintainClientCache", typeof(bool));
                _RaiseClientInfoEvents = (bool)FieldData.GetValue("_RaiseClientInfoEvents", typeof(bool));
                _AddressBase = (string)FieldData.GetValue("_AddressBase", typeof(string));
                _MulticastAddress = (string)FieldData.GetValue("_MulticastAddress", typeof(string));
                _ServiceProxy = (IServiceProxy)FieldData.GetValue("_ServiceProxy", typeof(IServiceProxy));
                _ServiceStub = (IServiceStub)FieldData.GetValue("_ServiceStub", typeof(IServiceStub));
                _Items = (IDictionary<string, T>)FieldData.GetValue("_Items", typeof(IDictionary<string, T>));
            }
            catch (Exception Ex)
            {
                // The exception is only logged as a warning and not rethrown, so deserialization
                // returns a partly restored object instead of failing.
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
            }
        }

        #endregion

        #region Serializer

        /// <summary>
        /// Writes the base state first and then one entry per field under the names the
        /// deserialization constructor reads. The item dictionary, proxy, stub, folder and access
        /// manager are stored as object graphs, so the formatter in use must be able to serialize
        /// whatever instances they hold.
        /// </summary>
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            base.GetObjectData(FieldData, Context);
            FieldData.AddValue("_NativeID", _NativeID);
            FieldData.AddValue("_Active", _Active);
            FieldData.AddValue("_ConfigurationFolder", _ConfigurationFolder);
            FieldData.AddValue("_AccessLevelRead", _AccessLevelRead);
            FieldData.AddValue("_AccessLevelWrite", _AccessLevelWrite);
            FieldData.AddValue("_AccessPermission", _AccessPermission);
            FieldData.AddValue("_AccessManager", _AccessManager);
            FieldData.AddValue("_MaintainClientCache", _MaintainClientCache);
            FieldData.AddValue("_RaiseClientInfoEvents", _RaiseClientInfoEvents);
            FieldData.AddValue("_AddressBase", _AddressBase);
            FieldData.AddValue("_MulticastAddress", _MulticastAddress);
            FieldData.AddValue("_ServiceProxy", _ServiceProxy);
            FieldData.AddValue("_ServiceStub", _ServiceStub);
            FieldData.AddValue("_Items", _Items);
        }

        #endregion


        #region Public properties

        /// <summary>
        /// Returns the live dictionary, so changes made through it bypass edit-state checks,
        /// callbacks and broadcasts.
        /// </summary>
        public IDictionary<string, T> Items
        {
            get { return _Items; }
        }

        /// <summary>
        /// Builds a new array from the dictionary values on every read, so later adds or removals
        /// do not change an array already returned.
        /// </summary>
        public T[] ItemArray
        {
            get { return _Items.Values.ToArray(); }
        }

        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }

        /// <summary>
        /// Creates a folder on first read when none is set. If creation throws, the exception goes
        /// to _LastException and null is returned, and the next read tries again.
        /// </summary>
        public IDataFolder<IProjectBase> ConfigurationFolder
        {
            get
            {
                try
                {
                    if (_ConfigurationFolder == null)
                    {
                        _ConfigurationFolder = ObjectFactory.CreateInstance<IDataFolder<IProjectBase>>();
                    }
                }
                catch (Exception Ex)
                {
                    _LastException = Ex;
                }
                return _ConfigurationFolder;
            }
            set { _ConfigurationFolder = value; }
        }

        public int AccessLevelRead
        {
            get { return _AccessLevelRead; }
            // Negative values are silently ignored, so assigning -1 keeps the previous level.
            set { if (value >= 0) _AccessLevelRead = value; }
        }

        public int AccessLevelWrite
        {
            get { return _AccessLevelWrite; }
            // Same rule as AccessLevelRead: only zero or positive values are stored.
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
            // Turning the cache on throws unless a proxy is already set; turning it off is always
            // allowed. Clearing the proxy later does not reset this flag.
            set
            {
                if (value && _ServiceProxy == null)
                {
                    throw new Exception("Service proxy not enabled, local collection maintenance can only become activated for remote clients.");
                }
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
            // Assigning a non-null proxy while a stub is set throws; null can always be assigned.
            // A null assignment only clears the field and leaves the old proxy's settings as they
            // were.
            set
            {
                if (_ServiceStub != null && value != null)
                {
                    throw new Exception("Service stub function is enabled and prevents collection of being a service proxy at the same time.");
                }
                _ServiceProxy = value;
                if (_ServiceProxy != null)
                {
                    _ServiceProxy.MulticastAddress = _MulticastAddress;
                    // With _AddressBase "Foo", _ID "abc" and hashing off, the name is
                    // "[VALTABEX.Client][Foo]{abc}". The _ID used is the one current at
                    // assignment, so a later Impersonate does not change an already set queue
                    // name. With hashing on, "Foo" is replaced by the decimal string of its
                    // GetHashCode value.
                    _ServiceProxy.LocalQueuename = "[VALTABEX.Client][" + (_ServiceProxy.UseHashedAddressing ? _AddressBase.GetHashCode().ToString() : _AddressBase) + "]{" + _ID + "}";
                    // Gives the proxy a reference back to this collection.
                    _ServiceProxy.HostCollection = this;
                }
            }
        }

        public IServiceStub ServiceStub
        {
            get { return _ServiceStub; }
            // Mirror of the ServiceProxy rule: assigning a non-null stub while a proxy is set
            // throws, and null is always accepted.
            set
            {
                if (_ServiceProxy != null && value != null)
                {
                    throw new Exception("Service proxy function is enabled and prevents collection of being a service stub at the same time.");
                }
                _ServiceStub = value;
                if (_ServiceStub != null)
                {
                    _ServiceStub.MulticastAddress = _MulticastAddress;
                    // Unlike the client name this one holds no _ID, so with _AddressBase "Foo" and
                    // hashing off every stub of this type gets "[VALTABEX.Server][Foo]".
                    _ServiceStub.LocalQueuename = "[VALTABEX.Server][" + (_ServiceStub.UseHashedAddressing ? _AddressBase.GetHashCode().ToString() : _AddressBase) + "]";
                    _ServiceStub.HostCollection = this;
                    // A stub serves requests instead of caching remote results, so client cache
                    // maintenance is switched off.
                    _MaintainClientCache = false;
                }
            }
        }

        /// <summary>
        /// Replaces the collection's identity used as the default client ID and in the "ClientID ==
        /// _ID" tests that decide whether callbacks and stub broadcasts happen. Impersonate("op7")
        /// makes "op7" count as the local caller, and Impersonate("") or Impersonate(null) restores
        /// _NativeID.
        /// </summary>
        public string Impersonate(string OperatorID)
        {
            _ID = !string.IsNullOrEmpty(OperatorID) ? OperatorID : _NativeID;
            return _ID;
        }

        #endregion

        #region Collection interface

        #region Current error or exception

        /// <summary>
        /// Holds the last exception stored by the ConfigurationFolder getter; nothing in these
        /// methods clears it.
        /// </summary>
        protected Exception _LastException;

        public Exception LastException
        {
            get { return _LastException; }
        }

        #endregion

        #region Add operations

        #region Event

        public event ProjectEvent OnAddItem;

        #endregion

        #region Custom client ID

        /// <summary>
        /// Passes "AddItem" as the caller name along with RaiseOnAddItem as the callback; the same
        /// pair is used by every AddItem and AddItemAsync overload.
        /// </summary>
        public T AddItem(T NewItem, string ClientID)
        {
            return AddItem(NewItem, ClientID, "AddItem", RaiseOnAddItem);
        }

        #endregion

        #region Default client ID

        /// <summary>
        /// Uses the collection's own _ID as the client ID, which is the ID the other base methods
        /// test against before broadcasting or calling back.
        /// </summary>
        public T AddItem(T NewItem)
        {
            return AddItem(NewItem, _ID, "AddItem", RaiseOnAddItem);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Makes the same call as AddItem and discards the returned item, so the caller sees the
        /// outcome only through the callback passed along.
        /// </summary>
        public void AddItemAsync(T NewItem, string ClientID)
        {
            AddItem(NewItem, ClientID, "AddItem", RaiseOnAddItem);
        }

        public void AddItemAsync(T NewItem)
        {
            AddItem(NewItem, _ID, "AddItem", RaiseOnAddItem);
        }

        #endregion
        #endregion

        #region Batch-Add operations

        #region Event

        public event ProjectEvent OnAddItems;

        #endregion

        #region Default client ID

        /// <summary>
        /// Batch form using the collection's own _ID; "AddItems" and RaiseOnAddItems are passed on
        /// the same way as in the single-item overloads.
        /// </summary>
        public T[] AddItems(T[] NewItems)
        {
            return AddItems(NewItems, _ID, "AddItems", RaiseOnAddItems);
        }

        #endregion

        #region Custom client ID

        public T[] AddItems(T[] NewItems, string ClientID)
        {
            return AddItems(NewItems, ClientID, "AddItems", RaiseOnAddItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result array is discarded; the outcome reaches the caller through RaiseOnAddItems.
        /// </summary>
        public void AddItemsAsync(T[] NewItems, string ClientID)
        {
            AddItems(NewItems, ClientID, "AddItems", RaiseOnAddItems);
        }

        public void AddItemsAsync(T[] NewItems)
        {
            AddItems(NewItems, _ID, "AddItems", RaiseOnAddItems);
        }

        #endregion
        #endregion

        #region Get operations

        #region Event

        public event ProjectEvent OnGetItem;

        #endregion

        #region Base method

        /// <summary>
        /// Locally, an unknown ID gives default(T), which still goes to the callback and broadcast.
        /// The callback is skipped when null. The stub broadcast happens only when the caller is
        /// the collection's own _ID, so requests served for other client IDs are not rebroadcast.
        /// In proxy mode the name and {ID, ClientID} are forwarded and default(T) is returned at
        /// once, since the result arrives elsewhere.
        /// </summary>
        public T GetItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                T ReturnItem = _Items.ContainsKey(ID) ? _Items[ID] : default(T);
                if (EventCallback != null) EventCallback(ReturnItem);
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, ReturnItem);
                return ReturnItem;
            }
            // Forwarded without the trailing true argument that the edit and release operations
            // pass.
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID });
            return default(T);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Binds the caller name "GetItem" and RaiseOnGetItem as the callback, which is the pair
        /// all single-item get overloads use.
        /// </summary>
        public T GetItem(string ID, string ClientID)
        {
            return GetItem(ID, ClientID, "GetItem", RaiseOnGetItem);
        }

        #endregion
        #region Default client ID

        public T GetItem(string ID)
        {
            return GetItem(ID, _ID, "GetItem", RaiseOnGetItem);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Same work as GetItem with the return value discarded; locally it still runs
        /// synchronously on the calling thread before returning.
        /// </summary>
        public void GetItemAsync(string ID, string ClientID)
        {
            GetItem(ID, ClientID, "GetItem", RaiseOnGetItem);
        }

        public void GetItemAsync(string ID)
        {
            GetItem(ID, _ID, "GetItem", RaiseOnGetItem);
        }

        #endregion
        #endregion

        #region Batch-Get operations

        #region Event

        public event ProjectEvent OnGetItems;

        #endregion

        #region Base method

        /// <summary>
        /// A null IDs array means every item, taken from ItemArray. Otherwise results follow the
        /// order of IDs: unknown IDs are dropped and repeated IDs repeat the item. With only "a"
        /// stored, {"a","x","a"} gives [a, a]. In proxy mode the call is forwarded and null is
        /// returned.
        /// </summary>
        public T[] GetItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                T[] Items;
                if (IDs == null)
                {
                    Items = ItemArray;
                }
                else
                {
                    var Results = new List<T>();
                    foreach (var ID in IDs)
                    {
                        if (_Items.ContainsKey(ID))
                        {
                            Results.Add(_Items[ID]);
                        }
                    }
                    Items = Results.ToArray();
                }
                if (EventCallback != null) EventCallback(Items);
                // Broadcast rule matches GetItem: only for the collection's own _ID and only when
                // a stub is set.
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID });
            return null;
        }

        #endregion
        #region Custom client ID

        public T[] GetItems(string[] IDs, string ClientID)
        {
            return GetItems(IDs, ClientID, "GetItems", RaiseOnGetItems);
        }

        #endregion
        #region Custom client ID (all items)

        /// <summary>
        /// Passes null IDs, which the base method treats as a request for all items.
        /// </summary>
        public T[] GetItems(string ClientID)
        {
            return GetItems(null, ClientID, "GetItems", RaiseOnGetItems);
        }

        #endregion
        #region Default client ID

        public T[] GetItems(string[] IDs)
        {
            return GetItems(IDs, _ID, "GetItems", RaiseOnGetItems);
        }

        #endregion
        #region Default client ID (all items)

        /// <summary>
        /// All items for the collection's own _ID; with a stub set, the array is also broadcast.
        /// </summary>
        public T[] GetItems()
        {
            return GetItems(null, _ID, "GetItems", RaiseOnGetItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Discards the array; locally the callback still receives it before this returns.
        /// </summary>
        public void GetItemsAsync(string[] IDs, string ClientID)
        {
            GetItems(IDs, ClientID, "GetItems", RaiseOnGetItems);
        }

        public void GetItemsAsync(string[] IDs)
        {
            GetItems(IDs, _ID, "GetItems", RaiseOnGetItems);
        }

        public void GetItemsAsync(string ClientID)
        {
            GetItems(null, ClientID, "GetItems", RaiseOnGetItems);
        }

        public void GetItemsAsync()
        {
            GetItems(null, _ID, "GetItems", RaiseOnGetItems);
        }

        #endregion
        #endregion

        #region Edit operations

        #region Event

        public event ProjectEvent OnEditItem;

        #endregion

        #region Base method

        /// <summary>
        /// Asks the item's EditState to accept a Modify transition for ClientID and records
        /// IntendedOperation only if the transition is accepted. The item is returned whether or
        /// not it was accepted, so callers must check EditState to know whether the item is now
        /// theirs. The callback is not null-tested here, so it must be non-null whenever ClientID
        /// equals _ID or _RaiseClientInfoEvents is set. There is no stub broadcast.
        /// </summary>
        public T EditItem(string ID, EditOperationType IntendedOperation, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                T Item = default(T);
                if (_Items.ContainsKey(ID))
                {
                    Item = _Items[ID];
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Modify))
                    {
                        Item.EditState.IntendedOperation = IntendedOperation;
                    }
                }
                // An unknown ID still reaches this line, so the callback receives default(T).
                if (ClientID == _ID || _RaiseClientInfoEvents) EventCallback(Item);
                return Item;
            }
            // Forwarded with an extra true argument that the get and delete operations do not
            // pass.
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, IntendedOperation, ClientID }, true);
            return default(T);
        }

        #endregion
        #region Custom client ID and intended operation

        public T EditItem(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            return EditItem(ID, IntendedOperation, ClientID, "EditItem", RaiseOnEditItem);
        }

        #endregion
        #region Default client ID

        public T EditItem(string ID, EditOperationType IntendedOperation)
        {
            return EditItem(ID, IntendedOperation, _ID, "EditItem", RaiseOnEditItem);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Requests edit access without an intended operation by passing EditOperationType.None.
        /// </summary>
        public T EditItem(string ID, string ClientID)
        {
            return EditItem(ID, EditOperationType.None, ClientID, "EditItem", RaiseOnEditItem);
        }

        #endregion
        #region Default client ID

        public T EditItem(string ID)
        {
            return EditItem(ID, EditOperationType.None, _ID, "EditItem", RaiseOnEditItem);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; a local edit still changes the item's EditState before returning.
        /// </summary>
        public void EditItemAsync(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            EditItem(ID, IntendedOperation, ClientID, "EditItem", RaiseOnEditItem);
        }

        public void EditItemAsync(string ID, EditOperationType IntendedOperation)
        {
            EditItem(ID, IntendedOperation, _ID, "EditItem", RaiseOnEditItem);
        }

        public void EditItemAsync(string ID, string ClientID)
        {
            EditItem(ID, EditOperationType.None, ClientID, "EditItem", RaiseOnEditItem);
        }

        public void EditItemAsync(string ID)
        {
            EditItem(ID, EditOperationType.None, _ID, "EditItem", RaiseOnEditItem);
        }

        #endregion
        #endregion

        #region Batch-Edit operations

        #region Event

        public event ProjectEvent OnEditItems;

        #endregion

        #region Base method

        /// <summary>
        /// IDs must not be null here, since the foreach would throw, unlike GetItems and
        /// ReleaseItems. Every known item is included whether or not its Modify transition was
        /// accepted, and only accepted ones get IntendedOperation. Unknown IDs are skipped. The
        /// callback rule and the forwarding flag are the same as in EditItem.
        /// </summary>
        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                foreach (var ID in IDs)
                {
                    T Item;
                    if (!_Items.ContainsKey(ID)) continue;
                    Item = _Items[ID];
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Modify))
                    {
                        Item.EditState.IntendedOperation = IntendedOperation;
                    }
                    Results.Add(Item);
                }
                var Items = Results.ToArray();
                // Callback fires for the local caller or when client info events are enabled; with
                // neither, other clients get only the return value.
                if (ClientID == _ID || _RaiseClientInfoEvents) EventCallback(Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, IntendedOperation, ClientID }, true);
            return null;
        }

        #endregion
        #region Custom client ID and intended operation

        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation, string ClientID)
        {
            return EditItems(IDs, IntendedOperation, ClientID, "EditItems", RaiseOnEditItems);
        }

        #endregion
        #region Default client ID

        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation)
        {
            return EditItems(IDs, IntendedOperation, _ID, "EditItems", RaiseOnEditItems);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Batch edit with EditOperationType.None for a given client.
        /// </summary>
        public T[] EditItems(string[] IDs, string ClientID)
        {
            return EditItems(IDs, EditOperationType.None, ClientID, "EditItems", RaiseOnEditItems);
        }

        #endregion
        #region Default client ID

        public T[] EditItems(string[] IDs)
        {
            return EditItems(IDs, EditOperationType.None, _ID, "EditItems", RaiseOnEditItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Return value discarded; a local edit still changes each matched item's EditState.
        /// </summary>
        public void EditItemsAsync(string[] IDs, EditOperationType IntendedOperation, string ClientID)
        {
            EditItems(IDs, IntendedOperation, ClientID, "EditItems", RaiseOnEditItems);
        }

        public void EditItemsAsync(string[] IDs, EditOperationType IntendedOperation)
        {
            EditItems(IDs, IntendedOperation, _ID, "EditItems", RaiseOnEditItems);
        }

        public void EditItemsAsync(string[] IDs, string ClientID)
        {
            EditItems(IDs, EditOperationType.None, ClientID, "EditItems", RaiseOnEditItems);
        }

        public void EditItemsAsync(string[] IDs)
        {
            EditItems(IDs, EditOperationType.None, _ID, "EditItems", RaiseOnEditItems);
        }

        #endregion
        #endregion

        #region Update operations

        #region Event

        public event ProjectEvent OnUpdateItem;

        #endregion

        #region Default client ID

        public T UpdateItem(T ModifiedItem)
        {
            return UpdateItem(ModifiedItem, _ID, "UpdateItem", RaiseOnUpdateItem);
        }

        #endregion
        #region Custom client ID

        public T UpdateItem(T ModifiedItem, string ClientID)
        {
            return UpdateItem(ModifiedItem, ClientID, "UpdateItem", RaiseOnUpdateItem);
        }

        #endregion

        #region Void instances

        public void UpdateItemAsync(T ModifiedItem, string ClientID)
        {
            UpdateItem(ModifiedItem, ClientID, "UpdateItem", RaiseOnUpdateItem);
        }

        public void UpdateItemAsync(T ModifiedItem)
        {
            UpdateItem(ModifiedItem, _ID, "UpdateItem", RaiseOnUpdateItem);
        }

        #endregion
        #endregion

        #region Batch-Update operations

        #region Event

        public event ProjectEvent OnUpdateItems;

        #endregion

        #region Default client ID

        public T[] UpdateItems(T[] ModifiedItems)
        {
            return UpdateItems(ModifiedItems, _ID, "UpdateItems", RaiseOnUpdateItems);
        }

        #endregion
        #region Custom client ID

        public T[] UpdateItems(T[] ModifiedItems, string ClientID)
        {
            return UpdateItems(ModifiedItems, ClientID, "UpdateItems", RaiseOnUpdateItems);
        }

        #endregion

        #region Void instances

        public void UpdateItemsAsync(T[] ModifiedItems, string ClientID)
        {
            UpdateItems(ModifiedItems, ClientID, "UpdateItems", RaiseOnUpdateItems);
        }

        public void UpdateItemsAsync(T[] ModifiedItems)
        {
            UpdateItems(ModifiedItems, _ID, "UpdateItems", RaiseOnUpdateItems);
        }

        #endregion
        #endregion

        #region Release operations

        #region Event

        public event ProjectEvent OnReleaseItem;

        #endregion

        #region Base method

        /// <summary>
        /// Unlike EditItem, the item is returned only when its Release transition is accepted. A
        /// refused release and an unknown ID both give default(T), so a null result cannot tell the
        /// two apart. The callback follows the same client ID rule as the edit operations and must
        /// be non-null when that rule holds.
        /// </summary>
        public T ReleaseItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                if (_Items.ContainsKey(ID))
                {
                    var Item = _Items[ID];
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                    {
                        if (ClientID == _ID || _RaiseClientInfoEvents) EventCallback(Item);
                        return Item;
                    }
                }
                if (ClientID == _ID || _RaiseClientInfoEvents) EventCallback(default(T));
                return default(T);
            }
            // Forwarded with the same extra true argument as the edit operations.
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID }, true);
            return default(T);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Binds "ReleaseItem" and RaiseOnReleaseItem for a given client.
        /// </summary>
        public T ReleaseItem(string ID, string ClientID)
        {
            return ReleaseItem(ID, ClientID, "ReleaseItem", RaiseOnReleaseItem);
        }

        #endregion
        #region Default client ID

        public T ReleaseItem(string ID)
        {
            return ReleaseItem(ID, _ID, "ReleaseItem", RaiseOnReleaseItem);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; a local release still applies the state change before returning.
        /// </summary>
        public void ReleaseItemAsync(string ID, string ClientID)
        {
            ReleaseItem(ID, ClientID, "ReleaseItem", RaiseOnReleaseItem);
        }

        public void ReleaseItemAsync(string ID)
        {
            ReleaseItem(ID, _ID, "ReleaseItem", RaiseOnReleaseItem);
        }

        #endregion
        #endregion

        #region Batch-Release operations

        #region Event

        public event ProjectEvent OnReleaseItems;

        #endregion

        #region Base method

        /// <summary>
        /// A null IDs array is allowed here and gives an empty result. Only items whose Release
        /// transition is accepted are returned, so the result can be shorter than IDs even when
        /// every ID exists. The callback rule and the forwarding flag match ReleaseItem.
        /// </summary>
        public T[] ReleaseItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                T Item;
                if (IDs != null)
                {
                    foreach (var ID in IDs)
                    {
                        if (!_Items.ContainsKey(ID)) continue;
                        Item = _Items[ID];
                        if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                        {
                            Results.Add(Item);
                        }
                    }
                }
                var Items = Results.ToArray();
                if (ClientID == _ID || _RaiseClientInfoEvents) EventCallback(Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID }, true);
            return null;
        }
        #endregion
        #region Custom client ID

        /// <summary>
        /// Batch release for a given client, using "ReleaseItems" and RaiseOnReleaseItems.
        /// </summary>
        public T[] ReleaseItems(string[] IDs, string ClientID)
        {
            return ReleaseItems(IDs, ClientID, "ReleaseItems", RaiseOnReleaseItems);
        }

        #endregion
        #region Default client ID

        public T[] ReleaseItems(string[] IDs)
        {
            return ReleaseItems(IDs, _ID, "ReleaseItems", RaiseOnReleaseItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; accepted releases are already applied when this returns.
        /// </summary>
        public void ReleaseItemsAsync(string[] IDs, string ClientID)
        {
            ReleaseItems(IDs, ClientID, "ReleaseItems", RaiseOnReleaseItems);
        }

        public void ReleaseItemsAsync(string[] IDs)
        {
            ReleaseItems(IDs, _ID, "ReleaseItems", RaiseOnReleaseItems);
        }

        #endregion
        #endregion

        #region Delete operations

        #region Event

        public event ProjectEvent OnDeleteItem;

        #endregion

        #region Base method

        /// <summary>
        /// After the Delete transition is accepted, the item is removed from the dictionary and, if
        /// a folder exists, from the configuration folder. It is then passed to the callback and,
        /// for the local caller with a stub set, broadcast. Unlike edit and release, the callback
        /// runs for every client ID, so it must always be non-null. A refused transition or an
        /// unknown ID leaves everything unchanged and gives default(T) to both the callback and the
        /// caller.
        /// </summary>
        public T DeleteItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                if (_Items.ContainsKey(ID))
                {
                    var Item = _Items[ID];
                    if (Item.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                    {
                        _Items.Remove(ID);
                        if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ID);
                        EventCallback(Item);
                        if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Item);
                        return Item;
                    }
                }
                EventCallback(default(T));
                return default(T);
            }
            // Forwarded without the extra true argument, like the get operations.
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID });
            return default(T);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Binds "DeleteItem" and RaiseOnDeleteItem for a given client.
        /// </summary>
        public T DeleteItem(string ID, string ClientID)
        {
            return DeleteItem(ID, ClientID, "DeleteItem", RaiseOnDeleteItem);
        }

        #endregion
        #region Default client ID

        public T DeleteItem(string ID)
        {
            return DeleteItem(ID, _ID, "DeleteItem", RaiseOnDeleteItem);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; a local delete has already removed the item when this returns.
        /// </summary>
        public void DeleteItemAsync(string ID, string ClientID)
        {
            DeleteItem(ID, ClientID, "DeleteItem", RaiseOnDeleteItem);
        }

        public void DeleteItemAsync(string ID)
        {
            DeleteItem(ID, _ID, "DeleteItem", RaiseOnDeleteItem);
        }

        #endregion
        #endregion

        #region Batch-Delete operations

        #region Event

        public event ProjectEvent OnDeleteItems;

        #endregion

        #region Base method

        /// <summary>
        /// IDs must not be null. Each ID is handled on its own, so one refusal does not undo
        /// deletes that were already accepted. A repeated ID is found missing the second time and
        /// skipped: with "a" stored and accepted, {"a","a"} gives [a]. The loop walks the IDs
        /// array, not the dictionary, so removing entries inside it is allowed. The callback runs
        /// for every client ID, and the broadcast only for the local caller with a stub set.
        /// </summary>
        public T[] DeleteItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (_ServiceProxy == null)
            {
                var Results = new List<T>();
                T Item;
                foreach (var ID in IDs)
                {
                    if (!_Items.ContainsKey(ID)) continue;
                    Item = _Items[ID];
                    if (!Item.EditState.ApplyStateChange(ClientID, EditOperationType.Delete)) continue;
                    _Items.Remove(ID);
                    if (_ConfigurationFolder != null) _ConfigurationFolder.Delete(ID);
                    Results.Add(Item);
                }
                var Items = Results.ToArray();
                EventCallback(Items);
                if (ClientID == _ID && _ServiceStub != null) _ServiceStub.BroadcastFunctionResult(CallerName, Items);
                return Items;
            }
            _ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID });
            return null;
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Batch delete for a given client, using "DeleteItems" and RaiseOnDeleteItems.
        /// </summary>
        public T[] DeleteItems(string[] IDs, string ClientID)
        {
            return DeleteItems(IDs, ClientID, "DeleteItems", RaiseOnDeleteItems);
        }

        #endregion
        #region Default client ID

        public T[] DeleteItems(string[] IDs)
        {
            return DeleteItems(IDs, _ID, "DeleteItems", RaiseOnDeleteItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; the deletes are already applied locally when this returns.
        /// </summary>
        public void DeleteItemsAsync(string[] IDs, string ClientID)
        {
            DeleteItems(IDs, ClientID, "DeleteItems", RaiseOnDeleteItems);
        }

        public void DeleteItemsAsync(string[] IDs)
        {
            DeleteItems(IDs, _ID, "DeleteItems", RaiseOnDeleteItems);
        }

        #endregion
        #endregion

        #region Clear operation

        #region Event

        public event ProjectEvent OnClearItems;

        #endregion

        #region Custom client ID and clearance behaviour

        /// <summary>
        /// Every ClearItems and ClearItemsAsync overload passes "ClearItems" and RaiseOnClearItems;
        /// this one lets the caller choose both the behaviour and the client.
        /// </summary>
        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            return ClearItems(ClearanceBehaviour, ClientID, "ClearItems", RaiseOnClearItems);
        }

        #endregion
        #region Default client ID and custom clearance behaviour

        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearItems(ClearanceBehaviour, _ID, "ClearItems", RaiseOnClearItems);
        }

        #endregion
        #region Custom client ID

        /// <summary>
        /// Overloads without a behaviour argument use ClearanceBehaviourType.OnlyUnAssigned.
        /// </summary>
        public T[] ClearItems(string ClientID)
        {
            return ClearItems(ClearanceBehaviourType.OnlyUnAssigned, ClientID, "ClearItems", RaiseOnClearItems);
        }

        #endregion
        #region Default client ID

        public T[] ClearItems()
        {
            return ClearItems(ClearanceBehaviourType.OnlyUnAssigned, _ID, "ClearItems", RaiseOnClearItems);
        }

        #endregion

        #region Void instances

        /// <summary>
        /// Result discarded; the outcome reaches the caller through RaiseOnClearItems.
        /// </summary>
        public void ClearItemsAsync(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            ClearItems(ClearanceBehaviour, ClientID, "ClearItems", RaiseOnClearItems);
        }

        public void ClearItemsAsync(ClearanceBehaviourType ClearanceBehaviour)
        {
            ClearItems(ClearanceBehaviour, _ID, "ClearItems", RaiseOnClearItems);
        }

        public void ClearItemsAsync(string ClientID)
        {
            ClearItems(ClearanceBehaviourType.OnlyUnAssigned, ClientID, "ClearItems", RaiseOnClearItems);
        }

        public void ClearItemsAsync()
        {
            ClearItems(ClearanceBehaviourType.OnlyUnAssigned, _ID, "ClearItems", RaiseOnClearItems);
        }

        #endregion
        #endregion
        
        #endregion
    }
}
