using System;
using System.Runtime.Serialization;
using System.Diagnostics;

namespace VALTABEX.Project.Events
{
	#region VALTABEXProjectEvents Functionality

	[Serializable()]
	public class VALTABEXProjectEvents : VALTABEX.Project.Events.EventCore, VALTABEX.Interface.Project.Events.IBCONProjectEvents, VALTABEX.Interface.Project.Events.IEventCore, VALTABEX.Interface.Project.IProjectCore, VALTABEX.Interface.IBCONObject, ISerializable
	{
		private VALTABEX.Interface.Project.Events.Alarm.IDataAlarms _DataAlarms = null;
		private VALTABEX.Interface.Project.Events.Log.ISystemEvents _SystemEvents = null;

		/// <summary>
		/// Constructor
		/// </summary>
		public VALTABEXProjectEvents()
			: base()
		{
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		internal VALTABEXProjectEvents(SerializationInfo FieldData, StreamingContext Context)
			: base(FieldData, Context)
		{
			// If reading either field fails, a warning is logged and both fields may stay null;
			// the lazy getters then create fresh collections on first access.
			try
			{
				this._DataAlarms = (VALTABEX.Interface.Project.Events.Alarm.IDataAlarms)FieldData.GetValue("_DataAlarms", typeof(VALTABEX.Interface.Project.Events.Alarm.IDataAlarms));
				this._SystemEvents = (VALTABEX.Interface.Project.Events.Log.ISystemEvents)FieldData.GetValue("_SystemEvents", typeof(VALTABEX.Interface.Project.Events.Log.ISystemEvents));
			}
			catch (System.Exception ex)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
			}
		}

		/// <summary>
		/// Serialization method
		/// </summary>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{

			// The base data goes first, and the keys below must match those read in the
			// deserialization constructor.
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_DataAlarms", this._DataAlarms);
			FieldData.AddValue("_SystemEvents", this._SystemEvents);

		}

		/// <summary>
		/// Returns a reference to the child collection containing the alarm definitions
		/// </summary>
		public VALTABEX.Interface.Project.Events.Alarm.IDataAlarms DataAlarms
		{
			get
			{
				try
				{
					// The collection is created on first access. If the factory throws, the
					// message goes only to debug output and null is returned, which is why callers
					// test the property for null.
					if (this._DataAlarms == null)
					{
						this._DataAlarms = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Project.Events.Alarm.IDataAlarms>();
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
				return this._DataAlarms;
			}
		}

		/// <summary>
		/// Returns a reference to the collection of system events
		/// </summary>
		public VALTABEX.Interface.Project.Events.Log.ISystemEvents SystemEvents
		{
			get
			{
				try
				{
					// The same lazy creation applies here: a factory failure yields null instead
					// of an exception.
					if (this._SystemEvents == null)
					{
						this._SystemEvents = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Project.Events.Log.ISystemEvents>();
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Debug.WriteLine(ex.Message);
				}
				return this._SystemEvents;
			}
		}

		/// <summary>
		/// Performs runtime preparations for all subsidiary collections, prior to opening
		/// </summary>
		/// <param name="ApplicationRole">Specifies whether we are a project server or a client</param>
		/// <param name="ServerLocation">Optional server location</param>
		/// <param name="ImpersonationID">Optional impersonation name</param>
		public void SetupChildCollections(VALTABEX.Interface.Project.VALTABEXProjectType ApplicationRole, string ServerLocation, string PreferredLocalIP, string ImpersonationID)
		{

			// The role is tested as a flag, so any value that includes the ProjectServer bit takes
			// the server path, even if other bits are set.
			if ((ApplicationRole & VALTABEX.Interface.Project.VALTABEXProjectType.ProjectServer) == VALTABEX.Interface.Project.VALTABEXProjectType.ProjectServer)
			{

				// We are a project server, so spawn stubs
				if (this.DataAlarms != null)
				{
					// On the server each collection has its proxy cleared before it gets a stub,
					// so one collection never carries both. The preferred IP has to be set before
					// EnableClientHandling starts serving clients.
					this.DataAlarms.ServiceProxy = null;
					this.DataAlarms.ServiceStub = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceStub>();
					if (!string.IsNullOrEmpty(PreferredLocalIP))
						this.DataAlarms.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					this._DataAlarms.ServiceStub.EnableClientHandling();
					// The History sub-collection gets its own stub, with the same preferred IP, so
					// that it can be served separately.
					if (this._DataAlarms.History != null)
					{
						this._DataAlarms.History.ServiceProxy = null;
						this._DataAlarms.History.ServiceStub = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceStub>();
						if (!string.IsNullOrEmpty(PreferredLocalIP))
							this._DataAlarms.History.ServiceStub.PreferredLocalIP = PreferredLocalIP;
						this._DataAlarms.History.ServiceStub.EnableClientHandling();
					}
				}
				if (this.SystemEvents != null)
				{
					this.SystemEvents.ServiceProxy = null;
					this.SystemEvents.ServiceStub = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceStub>();
					if (!string.IsNullOrEmpty(PreferredLocalIP))
						this.SystemEvents.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					this._SystemEvents.ServiceStub.EnableClientHandling();
					if (this._SystemEvents.History != null)
					{
						this._SystemEvents.History.ServiceProxy = null;
						this._SystemEvents.History.ServiceStub = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceStub>();
						if (!string.IsNullOrEmpty(PreferredLocalIP))
							this._SystemEvents.History.ServiceStub.PreferredLocalIP = PreferredLocalIP;
						this._SystemEvents.History.ServiceStub.EnableClientHandling();
					}
				}
			}
			else
			{
				// We are not a server, so spawn proxies
				if (this.DataAlarms != null)
				{
					// On a client the impersonation name is applied before the proxy is created
					// and attached, and the stub is cleared so the collection only talks through
					// the proxy.
					this._DataAlarms.Impersonate(ImpersonationID);
					this.DataAlarms.ServiceStub = null;
					this.DataAlarms.ServiceProxy = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceProxy>();
					if (!string.IsNullOrEmpty(PreferredLocalIP))
						this.DataAlarms.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					// Client caching is switched on before the attach, so the cache is already in
					// effect once the server connection exists. The History collections do not set
					// this flag.
					this._DataAlarms.MaintainClientCache = true;
					// ServerLocation is used only on this client path, and the server path ignores
					// it.
					this._DataAlarms.ServiceProxy.AttachToServer(ServerLocation);
					if (this._DataAlarms.History != null)
					{
						this._DataAlarms.History.Impersonate(ImpersonationID);
						this._DataAlarms.History.ServiceStub = null;
						this._DataAlarms.History.ServiceProxy = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceProxy>();
						if (!string.IsNullOrEmpty(PreferredLocalIP))
							this._DataAlarms.History.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
						this._DataAlarms.History.ServiceProxy.AttachToServer(ServerLocation);
					}
				}
				if (this.SystemEvents != null)
				{
					this._SystemEvents.Impersonate(ImpersonationID);
					this.SystemEvents.ServiceStub = null;
					this.SystemEvents.ServiceProxy = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceProxy>();
					if (!string.IsNullOrEmpty(PreferredLocalIP))
						this.SystemEvents.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					this._SystemEvents.MaintainClientCache = true;
					this._SystemEvents.ServiceProxy.AttachToServer(ServerLocation);
					if (this._SystemEvents.History != null)
					{
						this._SystemEvents.History.Impersonate(ImpersonationID);
						this._SystemEvents.History.ServiceStub = null;
						this._SystemEvents.History.ServiceProxy = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Internal.Communication.IServiceProxy>();
						if (!string.IsNullOrEmpty(PreferredLocalIP))
							this._SystemEvents.History.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
						this._SystemEvents.History.ServiceProxy.AttachToServer(ServerLocation);
					}
				}
			}

		}

		/// <summary>
		/// Conducts actions necessary after a collection has been closed, such as detaching proxies, etc.
		/// </summary>
		public void ResetChildCollections()
		{
			// Only proxies are detached and cleared, so stubs created on the server path are left
			// as they are. Each proxy is detached from the server before its reference is dropped.
			if (this.DataAlarms.ServiceProxy != null)
			{
				this.DataAlarms.ServiceProxy.DetachFromServer();
				this.DataAlarms.ServiceProxy = null;
			}
			if (this.DataAlarms.History.ServiceProxy != null)
			{
				this.DataAlarms.History.ServiceProxy.DetachFromServer();
				this.DataAlarms.History.ServiceProxy = null;
			}
			if (this.SystemEvents.ServiceProxy != null)
			{
				this.SystemEvents.ServiceProxy.DetachFromServer();
				this.SystemEvents.ServiceProxy = null;
			}
			if (this.SystemEvents.History.ServiceProxy != null)
			{
				this.SystemEvents.History.ServiceProxy.DetachFromServer();
				this.SystemEvents.History.ServiceProxy = null;
			}
		}

	}

	#endregion

	#region EventEditState Functionality

	[Serializable()]
	public class EventEditState : VALTABEX.Project.Events.EventCore, VALTABEX.Interface.Project.Events.IEventEditState, VALTABEX.Interface.Project.Events.IEventCore, VALTABEX.Interface.Project.IProjectCore, VALTABEX.Interface.IBCONObject, ISerializable
	{
		/// <summary>
		/// A new edit state starts read-only, with no intended operation and no editor.
		/// </summary>
		private VALTABEX.Interface.Project.EditStateType _StateType = VALTABEX.Interface.Project.EditStateType.Readonly;
		private VALTABEX.Interface.Project.EditOperationType _IntendedOperation = VALTABEX.Interface.Project.EditOperationType.None;
		/// <summary>
		/// The default lies in the past and is marked UTC, so it compares as expired against
		/// DateTime.UtcNow.
		/// </summary>
		private DateTime _LockedUntil = DateTime.SpecifyKind(new DateTime(2000, 1, 1), DateTimeKind.Utc);
		private string _EditorID = string.Empty;

		/// <summary>
		/// Constructor
		/// </summary>
		public EventEditState() :
			base()
		{
		}

		/// <summary>
		/// Deserialization constructor
		/// </summary>
		internal EventEditState(SerializationInfo FieldData, StreamingContext Context) :
			base(FieldData, Context)
		{
			try
			{
				// These keys must match the names written in GetObjectData. If one is missing, the
				// fields from that point on keep their defaults, such as Readonly and the past UTC
				// lock time.
				this._StateType = (VALTABEX.Interface.Project.EditStateType)FieldData.GetValue("_StateType", typeof(VALTABEX.Interface.Project.EditStateType));
				this._IntendedOperation = (VALTABEX.Interface.Project.EditOperationType)FieldData.GetValue("_IntendedOperation", typeof(VALTABEX.Interface.Project.EditOperationType));
				this._LockedUntil = (DateTime)FieldData.GetValue("_LockedUntil", typeof(DateTime));
				this._EditorID = (string)FieldData.GetValue("_EditorID", typeof(string));
			}
			catch (System.Exception ex)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
			}

		}

		/// <summary>
		/// Serialization method
		/// </summary>
		public void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_StateType", this._StateType);
			FieldData.AddValue("_IntendedOperation", this._IntendedOperation);
			FieldData.AddValue("_LockedUntil", this._LockedUntil);
			FieldData.AddValue("_EditorID", this._EditorID);
		}

		/// <summary>
		/// Returns or sets the current state of the object
		/// </summary>
		public VALTABEX.Interface.Project.EditStateType StateType
		{
			get
			{
				return this._StateType;
			}
			set
			{
				this._StateType = value;
			}
		}

		/// <summary>
		/// Returns or sets the operation that will be performed on the next save (for client use only)
		/// </summary>
		public VALTABEX.Interface.Project.EditOperationType IntendedOperation
		{
			get
			{
				return this._IntendedOperation;
			}
			set
			{
				this._IntendedOperation = value;
			}
		}

		/// <summary>
		/// Stores a time stamp for later external use (so the client can periodically re-assert
		/// a modification request to maintain the lock).
		/// </summary>
		public DateTime LockedUntil
		{
			get
			{
				return this._LockedUntil;
			}
			set
			{
				this._LockedUntil = value;
			}
		}

		/// <summary>
		/// Stores a string that uniquely identifies a client workstation, so that edit state
		/// operations may be gated for a particular client
		/// </summary>
		public string EditorID
		{
			get
			{
				return this._EditorID;
			}
			set
			{
				this._EditorID = value;
			}
		}

		/// <summary>
		/// Changes the state of the object in a client context, depending on the operation
		/// passed
		/// </summary>
		/// <param name="ClientID">The identifier for the calling client</param>
		/// <param name="RequestedOperation">The state operation desired</param>
		/// <param name="TestOnly">If true, requests a dry run to determine if the operation could succeed</param>
		/// <returns>True if the operation succeeded, and false if it could not be performed</returns>
		public bool ApplyStateChange(string ClientID, VALTABEX.Interface.Project.EditOperationType RequestedOperation, bool TestOnly)
		{
			// The state is read once, and every branch below tests this copy.
			VALTABEX.Interface.Project.EditStateType CurrentStateType = this._StateType;
			switch (RequestedOperation)
			{
				case VALTABEX.Interface.Project.EditOperationType.None:
					{
						return false;
					}

				// Requesting a lock on a readonly object is OK, as is requesting an edit state on your own lock
				//	(which simply updates the timestamp), or taking over a lock that has expired
				case VALTABEX.Interface.Project.EditOperationType.RequestLock:
					{
						// A lock is granted in three cases: the object is read-only, the caller
						// already holds it (which only renews the timestamp), or another client's
						// lock has passed its LockedUntil time and is taken over. Any other case
						// returns false and leaves the state untouched.
						if (CurrentStateType == VALTABEX.Interface.Project.EditStateType.Readonly || (CurrentStateType == VALTABEX.Interface.Project.EditStateType.Edited && this._EditorID == ClientID) ||
							(CurrentStateType == VALTABEX.Interface.Project.EditStateType.Edited && (this._LockedUntil < DateTime.UtcNow)))
						{
							// With TestOnly the same checks run and the same result is returned,
							// but no field is written.
							if (!TestOnly)
							{
								this._StateType = VALTABEX.Interface.Project.EditStateType.Edited;
								// The lock lasts five minutes from the moment of the call, in UTC;
								// a lock taken at 10:00:00 UTC holds until 10:05:00 UTC unless it
								// is refreshed before then.
								this._LockedUntil = DateTime.UtcNow.AddMinutes(5.0f);
								this._EditorID = ClientID;
							}
							return true;
						}
						else
						{
							return false;
						}
					}

				// You had better be the one who locked an object in order to save it!
				case VALTABEX.Interface.Project.EditOperationType.Save:
					{
						// Save only checks that the caller holds an unexpired lock and changes no
						// state, so TestOnly makes no difference here.
						if (CurrentStateType == VALTABEX.Interface.Project.EditStateType.Edited && this._EditorID == ClientID && this._LockedUntil > DateTime.UtcNow)
						{
							return true;
						}
						else
						{
							return false;
						}
					}

				// You have to already have a lock in order to refresh it
				case VALTABEX.Interface.Project.EditOperationType.RefreshLock:
					{
						// A refresh needs an unexpired lock held by the caller. Once the time has
						// passed, RefreshLock fails and the client has to go through RequestLock
						// again, where another client may take the lock first.
						if (CurrentStateType == VALTABEX.Interface.Project.EditStateType.Edited && this._EditorID == ClientID && this._LockedUntil > DateTime.UtcNow)
						{
							if (!TestOnly)
							{
								this._LockedUntil = DateTime.UtcNow.AddMinutes(5.0f);
							}
							return true;
						}
						else
						{
							return false;
						}
					}

				// You have to already have a lock in order to release it, too
				case VALTABEX.Interface.Project.EditOperationType.ReleaseLock:
					{
						// Only the current, unexpired holder may release. An expired lock stays
						// Edited until someone takes it over through RequestLock.
						if (CurrentStateType == VALTABEX.Interface.Project.EditStateType.Edited && this._EditorID == ClientID && this._LockedUntil > DateTime.UtcNow)
						{
							if (!TestOnly)
							{
								this._StateType = VALTABEX.Interface.Project.EditStateType.Readonly;
								this._LockedUntil = new DateTime(2000, 1, 1);
								this._EditorID = "";
							}
							return true;
						}
						else
						{
							return false;
						}
					}
			}

			// Operation values that no case handles end up here and are refused.
			return false;
		}

		/// <summary>
		/// Changes the state of the object in a client context, depending on the operation
		/// passed
		/// </summary>
		/// <param name="ClientID">The identifier for the calling client</param>
		/// <param name="RequestedOperation">The state operation desired</param>
		/// <returns>True if the operation succeeded, and false if it could not be performed</returns>
		public bool ApplyStateChange(string ClientID, VALTABEX.Interface.Project.EditOperationType RequestedOperation)
		{
			// This overload always applies the change and never performs a dry run.
			return this.ApplyStateChange(ClientID, RequestedOperation, false);
		}
	}

	#endregion

}
