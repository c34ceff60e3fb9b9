/*
 * Generic base for data collections keyed by string. It holds the items, the access settings, and
 * either a service proxy or a service stub, never both. The ServiceProxy and ServiceStub setters
 * give the assigned object the multicast address, a queue name built from the address base (and
 * _ID for the proxy), and this collection as HostCollection. GetObjectData writes every setting,
 * and writes the item dictionary only while SerializeItems is set. The deserializing constructor
 * reads everything back in the same order and assigns proxy and stub directly, bypassing the
 * setters' checks and naming.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Data
{
	/// <summary>
	/// Base of the data collections: the items, access management, and the stub (server) or
	/// proxy (client) that joins the collection to its peers. The collections raise their own
	/// events through RaiseOn... methods, which a client's proxy calls with the server's results.
	/// </summary>
	[Serializable]
	public abstract class DataCollection<T> : DataCore, IDataCollection<T> where T : IDataBase
	{
		#region Data members

		/// <summary>
		/// Field initializers run before any constructor body, so a deserialized collection that
		/// does not read items keeps this empty dictionary.
		/// </summary>
		protected IDictionary<string, T> _Items = new Dictionary<string, T>();
		protected bool _Active = true;
		protected int _AccessLevelRead;
		protected int _AccessLevelWrite;
		protected AccessPermissionType _AccessPermission = AccessPermissionType.ReadWrite;
		protected IOperators _AccessManager;
		protected bool _MaintainClientCache;
		protected bool _RaiseClientInfoEvents;
		protected bool _SerializeItems = true;
		protected DataItemIdentificationType _ItemIdentification = DataItemIdentificationType.ditGUID;
		protected IServiceProxy _ServiceProxy;
		protected IServiceStub _ServiceStub;
		protected string _MulticastAddress = string.Empty;
		/// <summary>
		/// Not serialized, so it is null after deserialization.
		/// </summary>
		[NonSerialized]
		protected Exception _LastException;
		/// <summary>
		/// Identity that Impersonate falls back to when given null or empty.
		/// </summary>
		private readonly string _NativeID;
		private readonly string _AddressBase;

		#endregion

		#region Constructors and serialization

		protected DataCollection()
		{
			// Takes the _ID that DataCore's constructor left as the collection's native identity.
			_NativeID = _ID;
			// "VALTABEX.Project.Data.Live.LiveDataPoints" gives the queue address base
			// "Data.Live.LiveDataPoints".
			_AddressBase = GetType().FullName.Replace("VALTABEX.Project.", "");
		}

		protected DataCollection(SerializationInfo FieldData, StreamingContext Context)
			: this(FieldData, Context, true)
		{
		}

		/// <summary>
		/// With DeserializeItems false the collection starts without items, whatever was written.
		/// </summary>
		protected DataCollection(SerializationInfo FieldData, StreamingContext Context, bool DeserializeItems)
			: base(FieldData, Context)
		{
			// Both readonly fields get a value before the try, so a stream without "_NativeID"
			// still leaves a usable identity and address base.
			_NativeID = _ID;
			_AddressBase = GetType().FullName.Replace("VALTABEX.Project.", "");
			// A failed read stops the rest and is logged as a warning. For example, a missing
			// "_ServiceStub" leaves the stub null, SerializeItems true and the items empty.
			try
			{
				_NativeID = FieldData.GetString("_NativeID");
				_Active = FieldData.GetBoolean("_Active");
				_AccessLevelRead = FieldData.GetInt32("_AccessLevelRead");
				_AccessLevelWrite = FieldData.GetInt32("_AccessLevelWrite");
				_AccessPermission = (AccessPermissionType)FieldData.GetValue("_AccessPermission", typeof(AccessPermissionType));
				_AccessManager = (IOperators)FieldData.GetValue("_AccessManager", typeof(IOperators));
				_MaintainClientCache = FieldData.GetBoolean("_MaintainClientCache");
				_RaiseClientInfoEvents = FieldData.GetBoolean("_RaiseClientInfoEvents");
				_ItemIdentification = (DataItemIdentificationType)FieldData.GetValue("_ItemIdentification", typeof(DataItemIdentificationType));
				_MulticastAddress = FieldData.GetString("_MulticastAddress");
				_ServiceProxy = (IServiceProxy)FieldData.GetValue("_ServiceProxy", typeof(IServiceProxy));
				_ServiceStub = (IServiceStub)FieldData.GetValue("_ServiceStub", typeof(IServiceStub));
				_SerializeItems = FieldData.GetBoolean("_SerializeItems");
				// The flag is read before the items because GetObjectData writes "_Items" only
				// while the flag is set; reading the key without it would throw.
				if (DeserializeItems && _SerializeItems)
					_Items = (IDictionary<string, T>)FieldData.GetValue("_Items", typeof(IDictionary<string, T>));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// The items are written only while SerializeItems is set.
		/// </summary>
		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_NativeID", _NativeID);
			FieldData.AddValue("_Active", _Active);
			FieldData.AddValue("_AccessLevelRead", _AccessLevelRead);
			FieldData.AddValue("_AccessLevelWrite", _AccessLevelWrite);
			FieldData.AddValue("_AccessPermission", _AccessPermission);
			FieldData.AddValue("_AccessManager", _AccessManager);
			FieldData.AddValue("_MaintainClientCache", _MaintainClientCache);
			FieldData.AddValue("_RaiseClientInfoEvents", _RaiseClientInfoEvents);
			FieldData.AddValue("_ItemIdentification", _ItemIdentification);
			FieldData.AddValue("_MulticastAddress", _MulticastAddress);
			FieldData.AddValue("_ServiceProxy", _ServiceProxy);
			FieldData.AddValue("_ServiceStub", _ServiceStub);
			FieldData.AddValue("_SerializeItems", _SerializeItems);
			// Mirrors the flag check in the deserializing constructor, so writer and reader agree
			// on whether "_Items" exists.
			if (_SerializeItems)
				FieldData.AddValue("_Items", _Items);
		}

		#endregion

		#region Properties

		public IDictionary<string, T> Items
		{
			get { return _Items; }
		}

		public T[] ItemArray
		{
			// Builds a new array on every get, in the dictionary's enumeration order.
			get { return _Items.Values.ToArray(); }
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

		public DataItemIdentificationType ItemIdentification
		{
			get { return _ItemIdentification; }
			set { _ItemIdentification = value; }
		}

		public int AccessLevelRead
		{
			get { return _AccessLevelRead; }
			// Negative values are ignored, so setting -1 keeps the previous level.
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
				// Turning the cache on needs a proxy already assigned; turning it off is always
				// allowed.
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
				// Proxy and stub exclude each other; to switch roles, assign null to the current
				// one first. Assigning null is always accepted.
				if (_ServiceStub != null && value != null)
					throw new Exception("Service stub function is enabled and prevents collection of being a service proxy at the same time.");
				_ServiceProxy = value;
				if (_ServiceProxy != null)
				{
					// The multicast address is handed over at assignment, so a later change to
					// _MulticastAddress does not reach this proxy.
					_ServiceProxy.MulticastAddress = _MulticastAddress;
					// With hashed addressing off, a VALTABEX.Project.Data.Live.LiveDataPoints
					// collection whose _ID is "A" gets
					// "[VALTABEX.Client][Data.Live.LiveDataPoints]{A}"; with it on, the address
					// base is replaced by its string hash code. _ID is taken at this moment, so a
					// later Impersonate leaves the name unchanged.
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
					// The server name has no identity part, so all stubs of one collection type
					// get the same queue name.
					_ServiceStub.LocalQueuename = "[VALTABEX.Server][" + (_ServiceStub.UseHashedAddressing ? _AddressBase.GetHashCode().ToString() : _AddressBase) + "]";
					_ServiceStub.HostCollection = this;
					// A collection acting as stub keeps no client cache, so the flag is cleared.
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
			// Returns the identity now in effect; for example, Impersonate("op7") gives "op7", and
			// Impersonate(null) afterwards gives the value in _NativeID.
			_ID = !string.IsNullOrEmpty(OperatorID) ? OperatorID : _NativeID;
			return _ID;
		}

		#endregion
	}
}
