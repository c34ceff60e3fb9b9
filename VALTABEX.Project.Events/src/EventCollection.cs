using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Events;
using VALTABEX.Interface.Static;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VALTABEX.Project.Events
{
    /// <summary>
    /// Implements the IEventCollection interface.
    /// </summary>
    /// <typeparam name="T">The type of event that can be stored in the collection.</typeparam>
    [Serializable]
    public partial class EventCollection<T>: EventCore, IEventCollection<T>
        where T : IEventBase
    {
        /// <summary>
        /// Collection items keyed by item ID. Key lookups use the dictionary's default string
        /// comparer, so IDs that differ only in case are separate items.
        /// </summary>
        protected readonly object EventItemsLock = new object();
        protected IDictionary<string, T> _Items = new Dictionary<string, T>();
        /// <summary>
        /// The collection starts active. This flag is stored and serialized here, but none of the
        /// item operations in this file check it.
        /// </summary>
        protected bool _Active = true;
        /// <summary>
        /// Read and write levels start at 0. Their setters ignore negative values, so they can
        /// never become negative.
        /// </summary>
        protected int _AccessLevelRead;
        protected int _AccessLevelWrite;
        /// <summary>
        /// Used as the default permission when no access manager is set. The initial value grants
        /// read and write.
        /// </summary>
        protected AccessPermissionType _AccessPermission = AccessPermissionType.ReadWrite;
        protected IOperators _AccessManager;
        /// <summary>
        /// This can only become true while a service proxy is set, and assigning a service stub
        /// resets it to false.
        /// </summary>
        protected bool _MaintainClientCache;
        /// <summary>
        /// When false, edit and release callbacks fire only for calls made under this collection's
        /// own operator ID. When true, they also fire for calls on behalf of other clients.
        /// </summary>
        protected bool _RaiseClientInfoEvents = false;
        protected IServiceProxy _ServiceProxy;
        protected IServiceStub _ServiceStub;
        /// <summary>
        /// This is the type name without its namespace. It is the middle segment of both the client
        /// and the server queue names.
        /// </summary>
        private string _AddressBase = string.Empty;
        protected string _MulticastAddress = string.Empty;
        /// <summary>
        /// This holds the operator ID the instance had when it was created. Impersonate falls back
        /// to it when given a null or empty ID.
        /// </summary>
        private readonly string _NativeID;
        protected Exception _LastException;

        /// <summary>
        /// Constructor.
        /// </summary>
        public EventCollection()
        {
            // Capture the base ID before any impersonation can change _ID, so the original
            // identity can always be restored.
            this._NativeID = this._ID;
            // Only the leading namespace is removed. For a generic type, the full name keeps its
            // type-argument part, so each closed type, such as the collection of one event type
            // versus another, gets its own address base. Client and server of the same closed type
            // therefore share one address base.
            this._AddressBase = this.GetType().FullName.Replace("VALTABEX.Project.Events.", "");
        }

        #region ISerializable
        /// <summary>
        /// Constructor for deserialization.
        /// </summary>
        /// <param name="FieldData">Serialization parameter.</param>
        /// <param name="Context">Streaming context.</param>
        internal EventCollection(SerializationInfo FieldData, StreamingContext Context)
            : base(FieldData, Context)
        {
            // Deserialize object.

            try
            {
                // Every key read here must match a key written in GetObjectData. A renamed or
                // missing key throws, which the catch below turns into a logged warning.
                this._NativeID = (string)FieldData.GetValue("_NativeID", typeof(string));
                // Fields are restored in sequence. If one read fails, the fields after it keep
                // their initializer values, for example an empty item dictionary and an empty
                // multicast address.
                this._Active = (bool)FieldData.GetValue("_Active", typeof(bool));
                this._AccessLevelRead = (int)FieldData.GetValue("_AccessLevelRead", typeof(int));
                this._AccessLevelWrite = (int)FieldData.GetValue("_AccessLevelWrite", typeof(int));
                this._AccessPermission = (AccessPermissionType)FieldData.GetValue("_AccessPermission", typeof(AccessPermissionType));
                this._AccessManager = (IOperators)FieldData.GetValue("_AccessManager", typeof(IOperators));
                this._MaintainClientCache = (bool)FieldData.GetValue("_MaintainClientCache", typeof(bool));
                this._RaiseClientInfoEvents = (bool)FieldData.GetValue("_RaiseClientInfoEvents", typeof(bool));
                this._AddressBase = (string)FieldData.GetValue("_AddressBase", typeof(string));
                this._MulticastAddress = (string)FieldData.GetValue("_MulticastAddress", typeof(string));
                // The proxy and stub are restored directly into their fields, not through their
                // setters. So the queue names, multicast address and host collection are not
                // reassigned here, and the check that only one of the two is set is skipped.
                this._ServiceProxy = (IServiceProxy)FieldData.GetValue("_ServiceProxy", typeof(IServiceProxy));
                this._ServiceStub = (IServiceStub)FieldData.GetValue("_ServiceStub", typeof(IServiceStub));
                // The stored dictionary replaces the empty one created by the field initializer.
                this._Items = (IDictionary<string, T>)FieldData.GetValue("_Items", typeof(IDictionary<string, T>));
            }
            catch (Exception ex)
            {
                // Log exception as warning.

                DebugEngine.CreateLogEntry("Error while deserializing object of type " +
                    this.GetType().FullName + ", .NET exception raised: " + ex.Message, System.Diagnostics.EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Serialization routine (ISerializable interface implementation).
        /// </summary>
        /// <param name="FieldData">Serialization parameter.</param>
        /// <param name="Context">Streaming context.</param>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
            SerializationFormatter = true)] 
        public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
        {
            // Store values to serialization item.

            base.GetObjectData(FieldData, Context);
            // The native ID is persisted so that Impersonate can still restore the original
            // identity after a round trip.
            FieldData.AddValue("_NativeID", this._NativeID);
            FieldData.AddValue("_Active", this._Active);
            FieldData.AddValue("_AccessLevelRead", this._AccessLevelRead);
            FieldData.AddValue("_AccessLevelWrite", this._AccessLevelWrite);
            FieldData.AddValue("_AccessPermission", this._AccessPermission);
            FieldData.AddValue("_AccessManager", this._AccessManager);
            FieldData.AddValue("_MaintainClientCache", this._MaintainClientCache);
            FieldData.AddValue("_RaiseClientInfoEvents", this._RaiseClientInfoEvents);
            FieldData.AddValue("_AddressBase", this._AddressBase);
            FieldData.AddValue("_MulticastAddress", this._MulticastAddress);
            FieldData.AddValue("_ServiceProxy", this._ServiceProxy);
            FieldData.AddValue("_ServiceStub", this._ServiceStub);
            FieldData.AddValue("_Items", this._Items);
        }
        #endregion

        /// <summary>
        /// Gets the collection item directory where the item ID is the key and
        /// the item itself the value.
        /// </summary>
        public IDictionary<string, T> Items
        {
            // This returns the live dictionary, not a copy. Changes made through it bypass
            // edit-state checks, callbacks and broadcasts.
            get { return this._Items; }
        }
        /// <summary>
        /// Gets the items in the collection as a plain array.
        /// </summary>
        public T[] ItemArray
        {
            // This takes a snapshot. Later changes to the collection do not affect an array
            // already returned.
            get { return this._Items.Values.ToArray(); } }

        /// <summary>
        /// Gets or sets wether the in-memory collection is active.
        /// </summary>
        public bool Active
        {
            get { return this._Active; }
            set { this._Active = value; }
        }
        /// <summary>
        /// Gets or sets the read access level.
        /// </summary>
        public int AccessLevelRead
        {
            get { return this._AccessLevelRead; }
            // A negative value is silently ignored and the previous level is kept.
            set { if (value >= 0) this._AccessLevelRead = value; }
        }
        /// <summary>
        /// Gets or sets the write access level.
        /// </summary>
        public int AccessLevelWrite
        {
            get { return this._AccessLevelWrite; }
            // A negative value is silently ignored and the previous level is kept.
            set { if (value >= 0) this._AccessLevelWrite = value; }
        }
        /// <summary>
        /// Gets or sets the default access permission for clients in absence of an access manager.
        /// </summary>
        public AccessPermissionType AccessPermission
        {
            get { return this._AccessPermission; }
            set { this._AccessPermission = value; }
        }
        /// <summary>
        /// Gets or sets the access manager.
        /// </summary>
        public IOperators AccessManager
        {
            get { return this._AccessManager; }
            set { this._AccessManager = value; }
        }
        /// <summary>
        /// Gets or sets whether the client collection should maintain a local
        /// copy of the server collection items. This should be deactivated
        /// if your program contains multithreaded access to the items.
        /// </summary>
        public bool MaintainClientCache
        {
            get { return this._MaintainClientCache; }
            set
            {
                // A proxy must be set before the client cache can be switched on. Turning it off
                // is always allowed.
                if (value && this._ServiceProxy == null)
                {
                    // Client cache collection must have proxy mode activated.

                    throw new Exception("Service proxy not enabled, local collection maintenance can only become activated for remote clients.");
                }
                // Only a true value is checked against the proxy. Setting false always succeeds.
                this._MaintainClientCache = value;
            }
        }
        /// <summary>
        /// When true, edit and release callbacks are also raised for calls made on behalf of other
        /// client IDs, not only for this collection's own ID.
        /// </summary>
        public bool RaiseClientInfoEvents
        {
            get { return this._RaiseClientInfoEvents; }
            set { this._RaiseClientInfoEvents = value; }
        }
        /// <summary>
        /// Gets or sets the client service proxy, if life cycle synchronization
        /// with a server instance is desired.
        /// </summary>
        public IServiceProxy ServiceProxy
        {
            get { return this._ServiceProxy; }
            set
            {
                // A collection is either a client through a proxy or a server through a stub,
                // never both. Clearing the proxy with null is always allowed.
                if (this._ServiceStub != null && value != null)
                {
                    // Only one communication instance can be present.

                    throw new Exception("Service stub function is enabled and prevents collection of being a service proxy at the same time.");

                }
                // A proxy being cleared with null is stored without further setup.
                this._ServiceProxy = value; if (this._ServiceProxy != null)
                {
                    // Set multicast address to be equal to local collection.

                    this._ServiceProxy.MulticastAddress = this._MulticastAddress;
                    // The client queue name includes the current operator ID, so every client
                    // instance gets its own queue. Example: an address base of X and ID 7 give
                    // "[VALTABEX.Client][X]{7}". With hashed addressing, the hash code of the
                    // address base replaces X. Impersonating after the proxy is assigned does not
                    // rename the queue.
                    this._ServiceProxy.LocalQueuename = "[VALTABEX.Client][" + (this._ServiceProxy.UseHashedAddressing ? this._AddressBase.GetHashCode().ToString() : this._AddressBase) + "]{" + this._ID + "}";
                    // The proxy keeps a reference back to this collection, so incoming results can
                    // be routed to it.
                    this._ServiceProxy.HostCollection = this;
                }
            }
        }
        /// <summary>
        /// Gets or sets the client service stub, if life cycle synchronization
        /// with a client instance is desired.
        /// </summary>
        public IServiceStub ServiceStub
        {
            get { return this._ServiceStub; }
            set
            {
                // This mirrors the proxy setter, so that server and client roles stay mutually
                // exclusive.
                if (this._ServiceProxy != null && value != null)
                {
                    // Only one communication instance can be present.

                    throw new Exception("Service proxy function is enabled and prevents collection of being a service stub at the same time.");

                }
                this._ServiceStub = value; if (this._ServiceStub != null)
                {
                    // Set multicast address to be equal to local collection.

                    this._ServiceStub.MulticastAddress = this._MulticastAddress;
                    // The server queue name has no operator ID, so all clients of the same address
                    // base reach one server queue. Example: an address base of X gives
                    // "[VALTABEX.Server][X]". With hashed addressing, the hash code of X replaces
                    // it, and both sides must use the same setting for the names to line up.
                    this._ServiceStub.LocalQueuename = "[VALTABEX.Server][" + (this._ServiceStub.UseHashedAddressing ? this._AddressBase.GetHashCode().ToString() : this._AddressBase) + "]";
                    this._ServiceStub.HostCollection = this;
                }
                // This runs on every assignment, including null, so setting the stub always
                // switches the client cache off.
                this._MaintainClientCache = false; // No client cache when server side.
            }
        }
        /// <summary>
        /// Sets an operator to impersonate for all functions on the client side.
        /// </summary>
        /// <param name="OperatorID">The operator's ID card.</param>
        public string Impersonate(string OperatorID)
        {
            // Sets _ID, which every "ClientID == this._ID" check compares against. Impersonating
            // therefore changes which calls count as this collection's own, and so which callbacks
            // and broadcasts fire. A null or empty ID restores the native ID, and the new ID is
            // returned.
            return (this._ID = !string.IsNullOrEmpty(OperatorID) ? OperatorID : this._NativeID);
        }
        /// <summary>
        /// The last exception that was raised.
        /// </summary>
        public Exception LastException
        {
            get { return this._LastException; }
        }

        #region IEventCollection Implementation

        #region New Item Events and Functions
        /// <summary>
        /// Is raised when a new item is stored into the collection.
        /// </summary>
        public event EventsEvent OnAddItem;
        /// <summary>
        /// Stores a new event to the collection.
        /// </summary>
        /// <param name="NewItem">Item to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The stored event.</returns>
        public T AddItem(T NewItem, string ClientID)
        {
            // The caller name is passed on as the function name for forwarding and broadcasting,
            // so it must match the public method name.
            return AddItem(NewItem, ClientID, "AddItem", new EventCallbackSingle<T>(this.RaiseOnAddItem));
        }
        /// <summary>
        /// Stores a new event to the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="NewItem">Item to be added.</param>
        /// <returns>The stored event.</returns>
        public T AddItem(T NewItem)
        {
            return AddItem(NewItem, this._ID, "AddItem", new EventCallbackSingle<T>(this.RaiseOnAddItem));
        }
        /// <summary>
        /// Stores a new event to the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnAddItem event.</remarks>
        /// <param name="NewItem">Item to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void AddItemAsync(T NewItem, string ClientID) {
            // The async variant runs the same path as AddItem. It only discards the return value.
            // With a proxy, the result comes back through the OnAddItem event.
            AddItem(NewItem, ClientID, "AddItem", new EventCallbackSingle<T>(RaiseOnAddItem));
        }
        /// <summary>
        /// Stores a new event to the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnAddItem event. The operator ID of the collection is used as 
        /// client ID.</remarks>
        /// <param name="NewItem">Item to be added.</param>
        public void AddItemAsync(T NewItem) {
            AddItem(NewItem, this._ID, "AddItem", new EventCallbackSingle<T>(RaiseOnAddItem));
        }
        /// <summary>
        /// Is raised when multiple new items are stored into the collection.
        /// </summary>
        public event EventsEvent OnAddItems;
        /// <summary>
        /// Stores multiple new items into the collection.
        /// </summary>
        /// <param name="NewItems">Items to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The stored items.</returns>
        public T[] AddItems(T[] NewItems, string ClientID)
        {
            return AddItems(NewItems, ClientID, "AddItems", new EventCallbackMulti<T>(this.RaiseOnAddItems));
        }
        /// <summary>
        /// Stores multiple new items into the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="NewItems">Items to be added.</param>
        /// <returns>The stored items.</returns>
        public T[] AddItems(T[] NewItems)
        {
            return AddItems(NewItems, this._ID, "AddItems", new EventCallbackMulti<T>(this.RaiseOnAddItems));
        }
        /// <summary>
        /// Stores multiple new items into the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnAddItems event.</remarks>
        /// <param name="NewItems">Items to be added.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void AddItemsAsync(T[] NewItems, string ClientID) {
            // The async variant runs the same path as AddItems. It only discards the return value.
            AddItems(NewItems, ClientID, "AddItems", new EventCallbackMulti<T>(this.RaiseOnAddItems));
        }
        /// <summary>
        /// Stores multiple new items into the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnAddItems event.  The operator ID of the collection is used as 
        /// client ID.</remarks>
        /// <param name="NewItems">Items to be added.</param>
        public void AddItemsAsync(T[] NewItems) {
            AddItems(NewItems, this._ID, "AddItems", new EventCallbackMulti<T>(this.RaiseOnAddItems));
        }
        #endregion
        #region Get Item Events and Functions
        /// <summary>
        /// Is raised when a single item was requested from the collection.
        /// </summary>
        public event EventsEvent OnGetItem;
        /// <summary>
        /// Requests an item from the collection.
        /// </summary>
        /// <param name="ID">Key of recieved item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The single item.</returns>
        public T GetItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            // Without a proxy, the request is answered locally. With a proxy, it is forwarded and
            // the result arrives later through the event.
            if (this._ServiceProxy == null)
            {
                // A missing ID yields default(T), which is null for reference types. That value is
                // still passed to the callback and broadcast.
                T tmpItem = _Items.ContainsKey(ID) ? this._Items[ID] : default(T);
                // Unlike the edit and release paths, the get callback fires for every client ID.
                if (EventCallback != null)
                    EventCallback.Invoke(tmpItem);
                // Broadcasting happens only for calls made under this collection's own ID and only
                // on the server side. Calls on behalf of other clients are answered without a
                // broadcast.
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItem);
                return tmpItem;
            }
            else
            {
                // The forwarded argument order, ID then client ID, must match the parameter order
                // the server side expects for this function name.
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID });
                // In proxy mode the return value is always default. Callers must take the result
                // from the OnGetItem event.
                return default(T);
            }
        }
        /// <summary>
        /// Requests an item from the collection.
        /// </summary>
        /// <param name="ID">Key of recieved item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The single item.</returns>
        public T GetItem(string ID, string ClientID)
        {
            return GetItem(ID, ClientID, "GetItem", new EventCallbackSingle<T>(this.RaiseOnGetItem));
        }
        /// <summary>
        /// Requests an item from the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ID">Key of recieved item.</param>
        /// <returns>The single item.</returns>
        public T GetItem(string ID)
        {
            return GetItem(ID, this._ID, "GetItem", new EventCallbackSingle<T>(this.RaiseOnGetItem));
        }
        /// <summary>
        /// Requests an item from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnGetItem event.</remarks>
        /// <param name="ID">Key of recieved item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void GetItemAsync(string ID, string ClientID) {
            GetItem(ID, ClientID, "GetItem", new EventCallbackSingle<T>(RaiseOnGetItem));
        }
        /// <summary>
        /// Requests an item from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnGetItem event. The operator ID of the collection is used as
        /// client ID.</remarks>
        /// <param name="ID">Key of recieved item.</param>
        public void GetItemAsync(string ID) {
            GetItem(ID, this._ID, "GetItem", new EventCallbackSingle<T>(RaiseOnGetItem));
        }
        /// <summary>
        /// Is raised, when multiple items were requested from the collection.
        /// </summary>
        public event EventsEvent OnGetItems;
        /// <summary>
        /// Requests multiple items from the collection.
        /// </summary>
        /// <remarks>The whole collection is returned if no key array is provided.</remarks>
        /// <param name="IDs">Keys of recieved items or null, if all items are to be recieved.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The requested items.</returns>
        public T[] GetItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                T[] tmpItems;
                // A null key array means all items, taken as a snapshot through ItemArray.
                if (IDs == null)
                    tmpItems = this.ItemArray;
                else
                {
                    List<T> Items = new List<T>();
                    // Unknown IDs are skipped, so the result can be shorter than the key array.
                    // Duplicate IDs return the same item more than once.
                    foreach (string ID in IDs)
                        if (this._Items.ContainsKey(ID))
                            Items.Add(this._Items[ID]);
                    tmpItems = Items.ToArray();
                }
                if (EventCallback != null)
                    EventCallback.Invoke(tmpItems);
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItems);
                return tmpItems;
            }
            else
            {
                // IDs may be null here, and is forwarded as null so the server returns all items.
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID });
                // In proxy mode this always returns null, not an empty array.
                return null;
            }
        }
        /// <summary>
        /// Requests multiple items from the collection.
        /// </summary>
        /// <remarks>Specify null for the key array to retrieve all items.</remarks>
        /// <param name="IDs">Keys of recieved items or null, if all items are to be recieved.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The requested items.</returns>
        public T[] GetItems(string[] IDs, string ClientID)
        {
            return GetItems(IDs, ClientID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests multiple items from the collection.
        /// </summary>
        /// <remarks>Specify null for the key array to retrieve all items.
        /// The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">Keys of recieved items or null, if all items are to be recieved.</param>
        /// <returns>The requested items.</returns>
        public T[] GetItems(string[] IDs)
        {
            return GetItems(IDs, this._ID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests all items from the collection.
        /// </summary>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The requested items.</returns>
        public T[] GetItems(string ClientID)
        {
            return GetItems(null, ClientID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests all items from the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <returns>The requested items.</returns>
        public T[] GetItems()
        {
            return GetItems(null, this._ID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests multiple items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnGetItems event. Specify null for the key array to retrieve all
        /// items.</remarks>
        /// <param name="IDs">Keys of recieved items or null, if all items are to be recieved.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void GetItemsAsync(string[] IDs, string ClientID) {
            GetItems(IDs, ClientID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests multiple items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnGetItems event.
        /// Specify null for the key array to retrieve all items.</remarks>
        /// <param name="IDs">Keys of recieved items or null, if all items are to be recieved.</param>
        public void GetItemsAsync(string[] IDs) {
            GetItems(IDs, this._ID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests all items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnGetItems event.</remarks>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void GetItemsAsync(string ClientID) {
            GetItems(null, ClientID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        /// <summary>
        /// Requests all items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnGetItems event. The operator ID of the collection is used as
        /// client ID.</remarks>
        public void GetItemsAsync() {
            GetItems(null, this._ID, "GetItems", new EventCallbackMulti<T>(RaiseOnGetItems));
        }
        #endregion
        #region Edit Event Functions
        /// <summary>
        /// Is raised when a single item was requested to be edited.
        /// </summary>
        public event EventsEvent OnEditItem;
        /// <summary>
        /// Edits a single item.
        /// </summary>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="IntendedOperation">The intended operation on the item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected item.</returns>
        public T EditItem(string ID, EditOperationType IntendedOperation, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                T tmpItem = default(T);
                // A missing ID leaves tmpItem at default, and the callback below still receives
                // it.
                if (_Items.ContainsKey(ID))
                {
                    tmpItem = this._Items[ID];
                    // The item is returned whether or not the edit state change was accepted. Only
                    // an accepted change records the intended operation, so callers must inspect
                    // the item's edit state to know if they hold it.
                    if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                        tmpItem.EditState.IntendedOperation = IntendedOperation;
                }
                // The callback fires only for this collection's own ID, or for any ID when
                // RaiseClientInfoEvents is set. No broadcast is made on the edit path.
                if (ClientID == this._ID || this._RaiseClientInfoEvents) EventCallback(tmpItem);
                return tmpItem;
            }
            else
            {
                // Edit, update-style and release calls are forwarded with the extra true flag.
                // Get, add and delete calls are forwarded without it.
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, IntendedOperation, ClientID }, true);
                // In proxy mode the return value is always default. The result arrives through
                // OnEditItem.
                return default(T);
            }
        }
        /// <summary>
        /// Edits a single item.
        /// </summary>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected item.</returns>
        public T EditItem(string ID, EditOperationType IntendedOperation, string ClientID)
        {
            return EditItem(ID, IntendedOperation, ClientID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client id.</remarks>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="IntendedOperation">The intended operation on the item.</param>
        /// <returns>The selected item.</returns>
        public T EditItem(string ID, EditOperationType IntendedOperation)
        {
            return EditItem(ID, IntendedOperation, this._ID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item, with unspecified intended operation.
        /// </summary>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected item.</returns>
        public T EditItem(string ID, string ClientID)
        {
            // NoneVisible is the intended operation used when the caller names none.
            return EditItem(ID, EditOperationType.NoneVisible, ClientID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item, with unspecified intended operation.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client id.</remarks>
        /// <param name="ID">Key of selected item.</param>
        /// <returns>The selected item.</returns>
        public T EditItem(string ID)
        {
            return EditItem(ID, EditOperationType.NoneVisible, this._ID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItem event.</remarks>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="IntendedOperation">The intended operation on the item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void EditItemAsync(string ID, EditOperationType IntendedOperation, string ClientID) {
            EditItem(ID, IntendedOperation, ClientID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItem event. The operator ID of the collection is used as 
        /// client ID.</remarks>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="IntendedOperation">The intended operation on the item.</param>
        public void EditItemAsync(string ID, EditOperationType IntendedOperation) {
            EditItem(ID, IntendedOperation, this._ID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item, with unspecified intended operation.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItem event.</remarks>
        /// <param name="ID">Key of selected item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void EditItemAsync(string ID, string ClientID) {
            EditItem(ID, EditOperationType.NoneVisible, ClientID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Edits a single item, with unspecified intended operation.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the 
        /// OnEditItem event. The operator ID of the collection is used
        /// as client ID.</remarks>
        /// <param name="ID">Key of selected item.</param>
        public void EditItemAsync(string ID) {
            EditItem(ID, EditOperationType.NoneVisible, this._ID, "EditItem", new EventCallbackSingle<T>(RaiseOnEditItem));
        }
        /// <summary>
        /// Is raised when multiple items were requested to be edited.
        /// </summary>
        public event EventsEvent OnEditItems;
        /// <summary>
        /// Edits multiple items.
        /// </summary>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="IntendedOperation">The intended operation on the items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected items.</returns>
        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                // The key array is enumerated directly, so a null array is not treated as "all
                // items" here, unlike GetItems.
                foreach (string ID in IDs)
                    if (this._Items.ContainsKey(ID))
                    {
                        T tmpItem = this._Items[ID];
                        // Items whose edit state refuses the change are still added to the result.
                        // The returned array holds every found item, locked or not.
                        if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Edit))
                            tmpItem.EditState.IntendedOperation = IntendedOperation;
                        Items.Add(tmpItem);
                    }
                T[] tmpItems = Items.ToArray();
                // Same callback rule as the single-item edit: own ID, or RaiseClientInfoEvents.
                if (ClientID == this._ID || this._RaiseClientInfoEvents) EventCallback(tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, IntendedOperation, ClientID }, true);
                return null;
            }
        }
        /// <summary>
        /// Edits multiple items.
        /// </summary>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected items.</returns>
        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation, string ClientID)
        {
            return EditItems(IDs, IntendedOperation, ClientID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="IntendedOperation">The intended operation on the items.</param>
        /// <returns>The selected items.</returns>
        public T[] EditItems(string[] IDs, EditOperationType IntendedOperation)
        {
            return EditItems(IDs, IntendedOperation, this._ID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items, with unspecified intended operation.
        /// </summary>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The selected items.</returns>
        public T[] EditItems(string[] IDs, string ClientID)
        {
            return EditItems(IDs, EditOperationType.NoneVisible, ClientID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items, with unspecified intended operation.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        /// <returns>The selected items.</returns>
        public T[] EditItems(string[] IDs)
        {
            return EditItems(IDs, EditOperationType.NoneVisible, this._ID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItems event.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="IntendedOperation">The intended operation on the items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void EditItemsAsync(string[] IDs, EditOperationType IntendedOperation, string ClientID) {
            EditItems(IDs, IntendedOperation, ClientID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItems event. The operator ID of the collection is used as 
        /// client ID.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="IntendedOperation">The intended operation on the items.</param>
        public void EditItemsAsync(string[] IDs, EditOperationType IntendedOperation) {
            EditItems(IDs, IntendedOperation, this._ID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items, with unspecified intended operation.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnEditItems event.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void EditItemsAsync(string[] IDs, string ClientID) {
            EditItems(IDs, EditOperationType.NoneVisible, ClientID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        /// <summary>
        /// Edits multiple items, with unspecified intended operation.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnEditItems 
        /// event. The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">Keys of selected items.</param>
        public void EditItemsAsync(string[] IDs) {
            EditItems(IDs, EditOperationType.NoneVisible, this._ID, "EditItems", new EventCallbackMulti<T>(RaiseOnEditItems));
        }
        #endregion
        #region Update Event Functions
        /// <summary>
        /// Is raised when a single item is updated in the collection.
        /// </summary>
        public event EventsEvent OnUpdateItem;
        /// <summary>
        /// Updates a previously stored event.
        /// </summary>
        /// <param name="ModifiedItem">The updated item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The updated event.</returns>
        public T UpdateItem(T ModifiedItem, string ClientID)
        {
            return UpdateItem(ModifiedItem, ClientID, "UpdateItem", new EventCallbackSingle<T>(this.RaiseOnUpdateItem));
        }
        /// <summary>
        /// Updates a previously stored event.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ModifiedItem">The updated item.</param>
        /// <returns>The updated event.</returns>
        public T UpdateItem(T ModifiedItem)
        {
            return UpdateItem(ModifiedItem, this._ID, "UpdateItem", new EventCallbackSingle<T>(this.RaiseOnUpdateItem));
        }
        /// <summary>
        /// Updates a previously stored event.
        /// </summary>
        /// <param name="ModifiedItem">The updated item.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void UpdateItemAsync(T ModifiedItem, string ClientID) {
            UpdateItem(ModifiedItem, ClientID, "UpdateItem", new EventCallbackSingle<T>(RaiseOnUpdateItem));
        }
        /// <summary>
        /// Updates a previously stored event.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnUpdateItem event. The operator ID of the collection is used as 
        /// client ID.</remarks>
        /// <param name="ModifiedItem">The updated item.</param>
        public void UpdateItemAsync(T ModifiedItem) {
            UpdateItem(ModifiedItem, this._ID, "UpdateItem", new EventCallbackSingle<T>(RaiseOnUpdateItem));
        }
        /// <summary>
        /// Is raised when multiple items are updated in the collection.
        /// </summary>
        public event EventsEvent OnUpdateItems;
        /// <summary>
        /// Updates previously stored events.
        /// </summary>
        /// <param name="ModifiedItems">The updated items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The updated events.</returns>
        public T[] UpdateItems(T[] ModifiedItems, string ClientID)
        {
            return UpdateItems(ModifiedItems, ClientID, "UpdateItems", new EventCallbackMulti<T>(this.RaiseOnUpdateItems));
        }
        /// <summary>
        /// Updates previously stored events.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ModifiedItems">The updated items.</param>
        /// <returns>The updated events.</returns>
        public T[] UpdateItems(T[] ModifiedItems)
        {
            return UpdateItems(ModifiedItems, this._ID, "UpdateItems", new EventCallbackMulti<T>(this.RaiseOnUpdateItems));
        }
        /// <summary>
        /// Updates previously stored events.
        /// </summary>
        /// <param name="ModifiedItems">The updated items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void UpdateItemsAsync(T[] ModifiedItems, string ClientID) {
            UpdateItems(ModifiedItems, ClientID, "UpdateItems", new EventCallbackMulti<T>(RaiseOnUpdateItems));
        }
        /// <summary>
        /// Updates previously stored events.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnUpdateItems
        /// event. The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ModifiedItems">The updated items.</param>
        public void UpdateItemsAsync(T[] ModifiedItems) {
            UpdateItems(ModifiedItems, this._ID, "UpdateItems", new EventCallbackMulti<T>(RaiseOnUpdateItems));
        }
        #endregion
        #region Release Event Functions
        /// <summary>
        /// Is raised when an item is released from being edited.
        /// </summary>
        public event EventsEvent OnReleaseItem;
        /// <summary>
        /// Releases a single item from being edited.
        /// </summary>
        /// <param name="ID">ID of the item to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>null, if the item was not previously edited.</returns>
        public T ReleaseItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                // The item is returned only if it exists and its edit state accepts the release.
                if (this._Items.ContainsKey(ID))
                {
                    T tmpItem = this._Items[ID];
                    if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                    {
                        // On success, the callback receives the released item under the same
                        // own-ID or RaiseClientInfoEvents rule.
                        if (ClientID == this._ID || this._RaiseClientInfoEvents) EventCallback(tmpItem);
                        return tmpItem;
                    }
                }
                // A missing item and a refused release are reported the same way: default(T) to
                // the callback and to the caller.
                if (ClientID == this._ID || this._RaiseClientInfoEvents) EventCallback(default(T));
                return default(T);
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID }, true);
                return default(T);
            }
        }
        /// <summary>
        /// Releases a single item from being edited.
        /// </summary>
        /// <param name="ID">ID of the item to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>null, if the item was not previously edited.</returns>
        public T ReleaseItem(string ID, string ClientID)
        {
            return ReleaseItem(ID, ClientID, "ReleaseItem", new EventCallbackSingle<T>(RaiseOnReleaseItem));
        }
        /// <summary>
        /// Releases a single item from being edited.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ID">ID of the item to be released.</param>
        /// <returns>null, if the item was not previously edited.</returns>
        public T ReleaseItem(string ID)
        {
            return ReleaseItem(ID, this._ID, "ReleaseItem", new EventCallbackSingle<T>(RaiseOnReleaseItem));
        }
        /// <summary>
        /// Releases a single item from being edited.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnReleaseItem
        /// event.</remarks>
        /// <param name="ID">ID of the item to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void ReleaseItemAsync(string ID, string ClientID) {
            ReleaseItem(ID, ClientID, "ReleaseItem", new EventCallbackSingle<T>(RaiseOnReleaseItem));
        }
        /// <summary>
        /// Releases a single item from being edited.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnReleaseItem
        /// event. The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ID">ID of the item to be released.</param>
        public void ReleaseItemAsync(string ID) {
            ReleaseItem(ID, this._ID, "ReleaseItem", new EventCallbackSingle<T>(RaiseOnReleaseItem));
        }
        /// <summary>
        /// Is raised when items are released from being edited.
        /// </summary>
        public event EventsEvent OnReleaseItems;
        /// <summary>
        /// Releases multiple items from being edited.
        /// </summary>
        /// <param name="IDs">IDs of the items to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>null in each place of the array, if the item was not previously edited.</returns>
        public T[] ReleaseItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                // A null key array produces an empty result instead of releasing everything.
                if (IDs != null)
                    foreach (string ID in IDs)
                        if (_Items.ContainsKey(ID))
                        {
                            T tmpItem = this._Items[ID];
                            // Only items whose release was accepted are returned. The array holds
                            // no nulls and can be shorter than the key array.
                            if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Release))
                                Items.Add(tmpItem);
                        }
                T[] tmpItems = Items.ToArray();
                // The callback is raised even when no item was released, with an empty array.
                if (ClientID == this._ID || this._RaiseClientInfoEvents) EventCallback(tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID }, true);
                return null;
            }
        }
        /// <summary>
        /// Releases multiple items from being edited.
        /// </summary>
        /// <param name="IDs">IDs of the items to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>null in each place of the array, if the item was not previously edited.</returns>
        public T[] ReleaseItems(string[] IDs, string ClientID)
        {
            return ReleaseItems(IDs, ClientID, "ReleaseItems", new EventCallbackMulti<T>(RaiseOnReleaseItems));
        }
        /// <summary>
        /// Releases multiple items from being edited.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">IDs of the items to be released.</param>
        /// <returns>null in each place of the array, if the item was not previously edited.</returns>
        public T[] ReleaseItems(string[] IDs)
        {
            return ReleaseItems(IDs, this._ID, "ReleaseItems", new EventCallbackMulti<T>(RaiseOnReleaseItems));
        }
        /// <summary>
        /// Releases multiple items from being edited.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnReleaseItems event.</remarks>
        /// <param name="IDs">IDs of the items to be released.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void ReleaseItemsAsync(string[] IDs, string ClientID) {
            ReleaseItems(IDs, ClientID, "ReleaseItems", new EventCallbackMulti<T>(RaiseOnReleaseItems));
        }
        /// <summary>
        /// Releases multiple items from being edited.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnReleaseItems  event. The operator ID of the collection is used
        /// as client ID.</remarks>
        /// <param name="IDs">IDs of the items to be released.</param>
        public void ReleaseItemsAsync(string[] IDs) {
            ReleaseItems(IDs, this._ID, "ReleaseItems", new EventCallbackMulti<T>(RaiseOnReleaseItems));
        }
        #endregion
        #region Delete Event Functions
        /// <summary>
        /// Is raised when one item is deleted from the collection.
        /// </summary>
        public event EventsEvent OnDeleteItem;
        /// <summary>
        /// Deletes one item from the collection.
        /// </summary>
        /// <param name="ID">ID of item to be deleted.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted item or null.</returns>
        public T DeleteItem(string ID, string ClientID, string CallerName, EventCallbackSingle<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                T tmpItem;
                if (_Items.ContainsKey(ID))
                {
                    tmpItem = this._Items[ID];
                    // The delete goes ahead only if the item's edit state accepts it. Otherwise
                    // the item stays and default is reported.
                    if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                    {
                        // The item is removed before the callback runs, so handlers already see
                        // the collection without it.
                        this._Items.Remove(ID);
                        // Unlike edit and release, the delete callback fires for every client ID.
                        EventCallback(tmpItem);
                        // Only deletes made under this collection's own ID are broadcast by the
                        // server.
                        if (ClientID == this._ID && this._ServiceStub != null)
                            this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItem);
                        return tmpItem;
                    }
                }
                // A missing item and a refused delete both report default(T) to the callback.
                EventCallback(default(T));
                return default(T);
            }
            else
            {
                // Delete is forwarded without the extra flag used for edit and release.
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { ID, ClientID });
                return default(T);
            }
        }
        /// <summary>
        /// Deletes one item from the collection.
        /// </summary>
        /// <param name="ID">ID of item to be deleted.</param>
        /// <returns>The deleted item or null.</returns>
        public T DeleteItem(string ID, string ClientID)
        {
            return DeleteItem(ID, ClientID, "DeleteItem", new EventCallbackSingle<T>(RaiseOnDeleteItem));
        }
        /// <summary>
        /// Deletes one item from the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ID">ID of item to be deleted.</param>
        /// <returns>The deleted item or null.</returns>
        public T DeleteItem(string ID)
        {
            return DeleteItem(ID, this._ID, "DeleteItem", new EventCallbackSingle<T>(RaiseOnDeleteItem));
        }
        /// <summary>
        /// Deletes one item from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnDeleteItem
        /// event.</remarks>
        /// <param name="ID">ID of item to be deleted.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void DeleteItemAsync(string ID, string ClientID) {
            DeleteItem(ID, ClientID, "DeleteItem", new EventCallbackSingle<T>(RaiseOnDeleteItem));
        }
        /// <summary>
        /// Deletes one item from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnDeleteItem
        /// event. The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ID">ID of item to be deleted.</param>
        public void DeleteItemAsync(string ID) {
            DeleteItem(ID, this._ID, "DeleteItem", new EventCallbackSingle<T>(RaiseOnDeleteItem));
        }
        /// <summary>
        /// Is raised when multiple items are deleted from the collection.
        /// </summary>
        public event EventsEvent OnDeleteItems;
        /// <summary>
        /// Deletes multiple items from the collection.
        /// </summary>
        /// <param name="IDs">IDs of item to be deleted.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted items or null.</returns>
        public T[] DeleteItems(string[] IDs, string ClientID, string CallerName, EventCallbackMulti<T> EventCallback)
        {
            if (this._ServiceProxy == null)
            {
                List<T> Items = new List<T>();
                // The key array is enumerated directly, so a null array is not accepted here.
                foreach (string ID in IDs)
                    if (this._Items.ContainsKey(ID))
                    {
                        T tmpItem = this._Items[ID];
                        // Items that refuse deletion are left in place and left out of the result.
                        if (tmpItem.EditState.ApplyStateChange(ClientID, EditOperationType.Delete))
                        {
                            // Removing by key while enumerating the key array is allowed, because
                            // the loop iterates IDs, not the dictionary.
                            this._Items.Remove(ID);
                            Items.Add(tmpItem);
                        }
                    }
                T[] tmpItems = Items.ToArray();
                // The callback always fires, with an empty array when nothing was deleted.
                EventCallback(tmpItems);
                // This follows the same broadcast rule as single delete: own ID and server side
                // only.
                if (ClientID == this._ID && this._ServiceStub != null)
                    this._ServiceStub.BroadcastFunctionResult(CallerName, tmpItems);
                return tmpItems;
            }
            else
            {
                this._ServiceProxy.ForwardFunctionCall(CallerName, new object[] { IDs, ClientID });
                // In proxy mode this returns null. The deleted items arrive through OnDeleteItems.
                return null;
            }
        }
        /// <summary>
        /// Deletes multiple items from the collection.
        /// </summary>
        /// <param name="IDs">IDs of item to be deleted.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted items or null.</returns>
        public T[] DeleteItems(string[] IDs, string ClientID)
        {
            return DeleteItems(IDs, ClientID, "DeleteItems", new EventCallbackMulti<T>(RaiseOnDeleteItems));
        }
        /// <summary>
        /// Deletes multiple items from the collection.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="IDs">IDs of item to be deleted.</param>
        /// <returns>The deleted items or null.</returns>
        public T[] DeleteItems(string[] IDs)
        {
            return DeleteItems(IDs, this._ID, "DeleteItems", new EventCallbackMulti<T>(RaiseOnDeleteItems));
        }
        /// <summary>
        /// Deletes multiple items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnDeleteItems event.</remarks>
        /// <param name="IDs">IDs of item to be deleted.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void DeleteItemsAsync(string[] IDs, string ClientID) {
            DeleteItems(IDs, ClientID, "DeleteItems", new EventCallbackMulti<T>(RaiseOnDeleteItems));
        }
        /// <summary>
        /// Deletes multiple items from the collection.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the
        /// OnDeleteItems event. The operator ID of the collection is used
        /// as client ID.</remarks>
        /// <param name="IDs">IDs of item to be deleted.</param>
        public void DeleteItemsAsync(string[] IDs) {
            DeleteItems(IDs, this._ID, "DeleteItems", new EventCallbackMulti<T>(RaiseOnDeleteItems));
        }
        #endregion
        #region Clear Function Events
        /// <summary>
        /// Is raised when items are cleared from the collection.
        /// </summary>
        public event EventsEvent OnClearItems;
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <param name="ClearanceBehaviour">Determines whether to delete
        /// all items or only released items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted items.</returns>
        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
        {
            return ClearItems(ClearanceBehaviour, ClientID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ClearanceBehaviour">Determines whether to delete
        /// all items or only released items.</param>
        /// <returns>The deleted items.</returns>
        public T[] ClearItems(ClearanceBehaviourType ClearanceBehaviour)
        {
            return ClearItems(ClearanceBehaviour, this._ID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        /// <returns>The deleted items.</returns>
        public T[] ClearItems(string ClientID)
        {
            // Without an explicit behaviour, Clear is used.
            return ClearItems(ClearanceBehaviourType.Clear, ClientID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>The operator ID of the collection is used as client ID.</remarks>
        /// <returns>The deleted items.</returns>
        public T[] ClearItems()
        {
            // Both the default behaviour, Clear, and the collection's own ID are applied.
            return ClearItems(ClearanceBehaviourType.Clear, this._ID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnClearItems event.</remarks>
        /// <param name="ClearanceBehaviour">Determines whether to delete
        /// all items or only released items.</param>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void ClearItemsAsync(ClearanceBehaviourType ClearanceBehaviour, string ClientID) {
            ClearItems(ClearanceBehaviour, ClientID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnClearItems
        /// event. The operator ID of the collection is used as client ID.</remarks>
        /// <param name="ClearanceBehaviour">Determines whether to delete
        /// all items or only released items.</param>
        public void ClearItemsAsync(ClearanceBehaviourType ClearanceBehaviour) {
            ClearItems(ClearanceBehaviour, this._ID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnClearItems event.</remarks>
        /// <param name="ClientID">ID of operator performing operation on collection.</param>
        public void ClearItemsAsync(string ClientID) {
            ClearItems(ClearanceBehaviourType.Clear, ClientID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        /// <summary>
        /// Clears all items automatically.
        /// </summary>
        /// <remarks>This call recieves the result asynchronously via the OnClearItems event.
        /// By default, clears the collection. The operator ID of the collection is used
        /// as client ID.</remarks>
        public void ClearItemsAsync() {
            ClearItems(ClearanceBehaviourType.Clear, this._ID, "ClearItems", new EventCallbackMulti<T>(RaiseOnClearItems));
        }
        #endregion
        #endregion
    }
}
