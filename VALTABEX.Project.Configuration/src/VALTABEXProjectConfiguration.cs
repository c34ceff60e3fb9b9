/*
 * Holds one project's configuration collections (operators, access profiles, alarm, data point,
 * message, timer, exception date, user record, web site and instruction collections) plus an
 * enabled-module value, and carries them through binary serialization under fixed key names. A
 * collection that was not restored from serialized state is created on first access through its
 * getter by ObjectFactory, and a creation failure is stored in _LastException instead of being
 * thrown. SetupChildCollections then wires every collection for one role. On a server, each
 * collection gets the shared operator collection and a fresh service stub that accepts clients; on
 * a client, each gets impersonation, a client cache and a service proxy attached to the server
 * location. ResetChildCollections undoes the proxy side by detaching and dropping each proxy.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using VALTABEX.Interface;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Configuration.Instructions;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.User;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Static;
using VALTABEX.Project.Configuration.Access;
using VALTABEX.Project.Configuration.Alarm;
using VALTABEX.Project.Configuration.Data;
using VALTABEX.Project.Configuration.Instructions;
using VALTABEX.Project.Configuration.Message;
using VALTABEX.Project.Configuration.Timer;
using VALTABEX.Project.Configuration.User;
using VALTABEX.Project.Configuration.Web;

namespace VALTABEX.Project.Configuration
{
	/// <summary>
	/// Common interface for the project configuration shared between the server and client instance.
	/// </summary>
	[Serializable]
	public class VALTABEXProjectConfiguration: ConfigurationCore ,IBCONProjectConfiguration
	{
		/// <summary>
		/// Not lazily created like the collections below, so it keeps the default value of
		/// FunctionModuleType until the setter runs or deserialization restores it.
		/// </summary>
		private FunctionModuleType _EnabledFunctionModules;
		/// <summary>
		/// Each collection field starts null and is filled either by the deserialization
		/// constructor or on first read of its getter. Some getter names differ from their field:
		/// _AccessManager holds the IOperators collection, _AlarmPrograms backs AlarmHandler, and
		/// _WebServer holds the IWebSites collection.
		/// </summary>
		private IAccessProfiles _AccessProfiles;
		private IOperators _AccessManager;
		private IAlarmDevices _AlarmDevices;
		private IAlarmPrograms _AlarmPrograms;
		private IAlarmServers _AlarmServer;
		private IConfigurationDataPoints _DataPoints;
		private IMessageProfiles _MessageProfiles;
		private IMessagePrograms _MessagePrograms;
		private ITimerProfiles _TimerProfiles;
		private ITimerPrograms _TimerPrograms;
		private IExceptionDatePrograms _ExceptionDatePrograms;
		private IConfigurationUserRecords _UserRecords;
		private IWebSites _WebServer;
		private IInstructions _Instructions;
		
		/// <summary>
		/// Stores the last exception generated during processing. Please use this property to debug any issue which might arise with the framework.
		/// </summary>
		protected Exception _LastException;

		/// <summary>
		/// Initializes the instance with default values
		/// </summary>
		public VALTABEXProjectConfiguration()
		{
		}

		/// <summary>
		/// Activates the current instance from binary state
		/// </summary>
		/// <param name="FieldData">Serialized field data</param>
		/// <param name="Context">Information regarding the source or destination of a serialized stream.</param>
		internal VALTABEXProjectConfiguration(SerializationInfo FieldData,
			StreamingContext Context):base(FieldData,Context)
		{
			// One try block covers every read, so the first failing GetValue skips all later
			// assignments. For example, if the "_DataPoints" key is absent, GetValue throws at
			// that step. _AccessManager, _AccessProfiles and _AlarmPrograms are already restored,
			// while the fields from _ExceptionDatePrograms onward stay null and
			// _EnabledFunctionModules keeps its default.
			try
			{
				// Each key string must match the one written in GetObjectData. SerializationInfo
				// looks values up by name, so the read order here need not follow the write order,
				// but a renamed key on one side makes GetValue throw.
				_AccessManager = (IOperators)FieldData.GetValue("_AccessManager",typeof(IOperators));
				_AccessProfiles = (IAccessProfiles)FieldData.GetValue("_AccessProfiles",typeof(IAccessProfiles));
				_AlarmPrograms = (IAlarmPrograms)FieldData.GetValue("_AlarmPrograms",typeof(IAlarmPrograms));
				_DataPoints = (IConfigurationDataPoints)FieldData.GetValue("_DataPoints",typeof(IConfigurationDataPoints));
				_ExceptionDatePrograms = (IExceptionDatePrograms)FieldData.GetValue("_ExceptionDatePrograms",typeof(IExceptionDatePrograms));
				_MessageProfiles = (IMessageProfiles)FieldData.GetValue("_MessageProfiles",typeof(IMessageProfiles));
				_MessagePrograms = (IMessagePrograms)FieldData.GetValue("_MessagePrograms",typeof(IMessagePrograms));
				_TimerProfiles = (ITimerProfiles)FieldData.GetValue("_TimerProfiles",typeof(ITimerProfiles));
				_TimerPrograms = (ITimerPrograms)FieldData.GetValue("_TimerPrograms",typeof(ITimerPrograms));
				_UserRecords = (IConfigurationUserRecords)FieldData.GetValue("_UserRecords",typeof(IConfigurationUserRecords));
				_WebServer = (IWebSites)FieldData.GetValue("_WebServer",typeof(IWebSites));
				_AlarmDevices = (IAlarmDevices)FieldData.GetValue("_AlarmDevices",typeof(IAlarmDevices));
				_AlarmServer = (IAlarmServers)FieldData.GetValue("_AlarmServer",typeof(IAlarmServers));
				// Read near the end of the block, so any earlier failure leaves the enabled
				// modules at their default instead of the stored value.
				_EnabledFunctionModules = (FunctionModuleType)FieldData.GetValue("_EnabledFunctionModules",typeof(FunctionModuleType));
				_Instructions = (IInstructions)FieldData.GetValue("_Instructions",typeof(IInstructions));
			}
			catch(Exception e)
			{
				// The failure is only logged as a warning and not rethrown, so the object is still
				// constructed. Collections left null are recreated empty by their getters on first
				// access, which means their stored contents are not recovered.
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message,System.Diagnostics.EventLogEntryType.Warning);
			}
		}

		#region ISerializable Implementation
		/// <summary>
		/// Serializes the current instance to binary state
		/// </summary>
		/// <param name="FieldData">Serialized field data</param>
		/// <param name="Context">Information regarding the source or destination of a serialized stream</param>
		[SecurityPermissionAttribute(SecurityAction.LinkDemand,Flags=SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo FieldData,StreamingContext Context)
		{
			// The base state is written first into the same SerializationInfo. The deserialization
			// constructor reads it back through base(FieldData, Context), so the base and derived
			// key names share one namespace and must not collide.
			base.GetObjectData(FieldData,Context);
			// The backing fields are written directly rather than through the getters, so a
			// collection never accessed is stored as null and is not created just to be
			// serialized.
			FieldData.AddValue("_AccessManager",_AccessManager);
			FieldData.AddValue("_AccessProfiles",_AccessProfiles);
			FieldData.AddValue("_AlarmPrograms",_AlarmPrograms);
			FieldData.AddValue("_ExceptionDatePrograms",_ExceptionDatePrograms);
			FieldData.AddValue("_DataPoints",_DataPoints);
			FieldData.AddValue("_MessageProfiles",_MessageProfiles);
			FieldData.AddValue("_MessagePrograms",_MessagePrograms);
			FieldData.AddValue("_TimerProfiles",_TimerProfiles);
			FieldData.AddValue("_TimerPrograms",_TimerPrograms);
			FieldData.AddValue("_UserRecords",_UserRecords);
			FieldData.AddValue("_WebServer",_WebServer);
			FieldData.AddValue("_AlarmDevices",_AlarmDevices);
			FieldData.AddValue("_AlarmServer",_AlarmServer);
			FieldData.AddValue("_EnabledFunctionModules",_EnabledFunctionModules);
			FieldData.AddValue("_Instructions",_Instructions);
		}
		#endregion

		/// <summary>
		/// Retrieves or stores the enabled modules
		/// </summary>
		public FunctionModuleType EnabledFunctionModules
		{
			get
			{
				return _EnabledFunctionModules;
			}
			set
			{
				// The value is stored as given without any check, and it is written out by
				// GetObjectData.
				_EnabledFunctionModules = value;
			}
		}
		/// <summary>
		/// Retrieves the access profile instances
		/// </summary>
		public IAccessProfiles AccessProfiles
		{
			// Lazy creation: the field is filled by ObjectFactory only while it is null, so a
			// restored or earlier-created instance is returned unchanged. If CreateInstance
			// throws, the exception replaces _LastException and the getter returns null. The next
			// read tries the creation again. The other collection getters below follow this same
			// pattern.
			get
			{
				try
				{
					if(_AccessProfiles == null)
					{
						// Assigned straight into the field, so every later read and
						// SetupChildCollections work on this one instance.
						_AccessProfiles = ObjectFactory.CreateInstance<IAccessProfiles>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _AccessProfiles;
			}
		}
		/// <summary>
		/// Retrieves the operator instances
		/// </summary>
		public IOperators AccessManager
		{
			// Returns the operator collection that the server branch of SetupChildCollections
			// hands to every other collection as its AccessManager.
			get
			{
				try
				{
					if(_AccessManager == null)
					{
						// A fresh, empty operator collection appears here if none was restored,
						// and other collections then share this instance through their
						// AccessManager.
						_AccessManager = ObjectFactory.CreateInstance<IOperators>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _AccessManager;
			}
		}
		/// <summary>
		/// Retrieves the alarm device instances
		/// </summary>
		public IAlarmDevices AlarmDevices
		{
			get
			{
				try
				{
					if(_AlarmDevices == null)
					{
						_AlarmDevices = ObjectFactory.CreateInstance<IAlarmDevices>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _AlarmDevices;
			}
		}
		/// <summary>
		/// Retrieves the alarm instances
		/// </summary>
		public IAlarmPrograms AlarmHandler
		{
			// Backed by _AlarmPrograms despite the property name, which is why
			// SetupChildCollections mixes AlarmHandler and _AlarmPrograms when wiring this
			// collection.
			get
			{
				try
				{
					if(_AlarmPrograms == null)
					{
						_AlarmPrograms = ObjectFactory.CreateInstance<IAlarmPrograms>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _AlarmPrograms;
			}
		}
		/// <summary>
		/// Retrieves the alarm server instances
		/// </summary>
		public IAlarmServers AlarmServer
		{
			// Same lazy pattern, for the alarm server collection held in _AlarmServer.
			get
			{
				try
				{
					if(_AlarmServer == null)
					{
						_AlarmServer = ObjectFactory.CreateInstance<IAlarmServers>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _AlarmServer;
			}
		}
		/// <summary>
		/// Retrieves the data point instances
		/// </summary>
		public IConfigurationDataPoints DataPoints
		{
			// Returns the data point collection in _DataPoints, created on first access when not
			// restored.
			get
			{
				try
				{
					if(_DataPoints == null)
					{
						_DataPoints = ObjectFactory.CreateInstance<IConfigurationDataPoints>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _DataPoints;
			}
		}
		/// <summary>
		/// Retrieves the message profile instances
		/// </summary>
		public IMessageProfiles MessageProfiles
		{
			// Same lazy pattern, for _MessageProfiles.
			get
			{
				try
				{
					if(_MessageProfiles == null)
					{
						_MessageProfiles = ObjectFactory.CreateInstance<IMessageProfiles>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _MessageProfiles;
			}
		}
		/// <summary>
		/// Retrieves the message program instances
		/// </summary>
		public IMessagePrograms MessagePrograms
		{
			// Same lazy pattern, for _MessagePrograms.
			get
			{
				try
				{
					if(_MessagePrograms == null)
					{
						_MessagePrograms = ObjectFactory.CreateInstance<IMessagePrograms>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _MessagePrograms;
			}
		}
		/// <summary>
		/// Retrieves the timer profiles
		/// </summary>
		public ITimerProfiles TimerProfiles
		{
			// Same lazy pattern, for _TimerProfiles.
			get
			{
				try
				{
					if(_TimerProfiles == null)
					{
						_TimerProfiles = ObjectFactory.CreateInstance<ITimerProfiles>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _TimerProfiles;
			}
		}
		/// <summary>
		/// Retrieves the timer program instances
		/// </summary>
		public ITimerPrograms TimerPrograms
		{
			// Same lazy pattern, for _TimerPrograms.
			get
			{
				try
				{
					if(_TimerPrograms == null)
					{
						_TimerPrograms = ObjectFactory.CreateInstance<ITimerPrograms>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _TimerPrograms;
			}
		}
		/// <summary>
		/// Retrieves the exception date program instances
		/// </summary>
		public IExceptionDatePrograms ExceptionDatePrograms
		{
			// Same lazy pattern, for _ExceptionDatePrograms.
			get
			{
				try
				{
					if(_ExceptionDatePrograms == null)
					{
						_ExceptionDatePrograms = ObjectFactory.CreateInstance<IExceptionDatePrograms>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _ExceptionDatePrograms;
			}
		}
		/// <summary>
		/// Retrieves the user records
		/// </summary>
		public IConfigurationUserRecords UserRecords
		{
			// Same lazy pattern, for _UserRecords.
			get
			{
				try
				{
					if(_UserRecords == null)
					{
						_UserRecords = ObjectFactory.CreateInstance<IConfigurationUserRecords>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _UserRecords;
			}
		}
		/// <summary>
		/// Retrieves the web site instances
		/// </summary>
		public IWebSites WebServer
		{
			// Backed by _WebServer, which holds an IWebSites collection rather than a single
			// server object.
			get
			{
				try
				{
					if(_WebServer == null)
					{
						_WebServer = ObjectFactory.CreateInstance<IWebSites>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _WebServer;
			}
		}
		/// <summary>
		/// Retrieves the instruction instances
		/// </summary>
		public IInstructions Instructions
		{
			// Same lazy pattern, for _Instructions; it is the last collection wired in both
			// branches of SetupChildCollections.
			get
			{
				try
				{
					if(_Instructions == null)
					{
						_Instructions = ObjectFactory.CreateInstance<IInstructions>();
					}
				}
				catch(Exception e)
				{
					_LastException = e;
				}
				return _Instructions;
			}
		}

		/// <summary>
		/// Attaches all existing child collection instances to a server
		/// </summary>
		/// <param name="ApplicationRole">Contains the role of the current VALTABEX server application</param>
		/// <param name="ServerLocation">Remote location of the central VALTABEX server</param>
		/// <param name="PreferredLocalIP">For multi-homed hosts, the preferred local IP address can be specified here</param>
		/// <param name="ImpersonationID">Specify a unique identification for the impersonation target here if the server application is a client</param>
		public void SetupChildCollections(VALTABEXProjectType ApplicationRole,string ServerLocation,string PreferredLocalIP,string ImpersonationID)
		{
			// Bit test on the role flags: the server branch runs whenever the WCFServer bit is
			// set, even if other bits are set too. A role without that bit takes the client
			// branch.
			if((ApplicationRole & VALTABEXProjectType.WCFServer) == VALTABEXProjectType.WCFServer)
			{
				// The server checks every caller against the project's operators
				AccessProfiles.AccessManager = AccessManager;
				AlarmDevices.AccessManager = AccessManager;
				AlarmHandler.AccessManager = AccessManager;
				AlarmServer.AccessManager = AccessManager;
				DataPoints.AccessManager = AccessManager;
				MessageProfiles.AccessManager = AccessManager;
				MessagePrograms.AccessManager = AccessManager;
				ExceptionDatePrograms.AccessManager = AccessManager;
				TimerProfiles.AccessManager = AccessManager;
				TimerPrograms.AccessManager = AccessManager;
				UserRecords.AccessManager = AccessManager;
				WebServer.AccessManager = AccessManager;
				// The client branch makes no such assignment, so AccessManager references are set
				// only in the server role.
				Instructions.AccessManager = AccessManager;
				//Create new communication for server
				if(AccessProfiles != null)
				{
					// Clears the proxy reference so that, in the server role, the collection holds
					// only a service stub.
					AccessProfiles.ServiceProxy = null;
					// A new stub is created on every call, replacing any stub from an earlier
					// setup call.
					AccessProfiles.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					// The preferred local address is applied only when non-empty; with null or ""
					// the stub keeps whatever default it has.
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AccessProfiles.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					// Reached through the backing field, which is the same object the getter just
					// returned because the surrounding check found it non-null. Client handling is
					// enabled only after the address has been set.
					_AccessProfiles.ServiceStub.EnableClientHandling();
				}
				// The operator collection gets its own stub just like the others, even though it
				// was not given an AccessManager above.
				if(AccessManager != null)
				{
					AccessManager.ServiceProxy = null;
					AccessManager.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AccessManager.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_AccessManager.ServiceStub.EnableClientHandling();
				}
				if(AlarmDevices != null)
				{
					AlarmDevices.ServiceProxy = null;
					AlarmDevices.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AlarmDevices.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_AlarmDevices.ServiceStub.EnableClientHandling();
				}
				if(AlarmHandler != null)
				{
					AlarmHandler.ServiceProxy = null;
					AlarmHandler.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AlarmHandler.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					// Uses _AlarmPrograms because that field backs AlarmHandler.
					_AlarmPrograms.ServiceStub.EnableClientHandling();
				}
				if(AlarmServer != null)
				{
					AlarmServer.ServiceProxy = null;
					AlarmServer.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AlarmServer.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_AlarmServer.ServiceStub.EnableClientHandling();
				}
				if(DataPoints != null)
				{
					DataPoints.ServiceProxy = null;
					DataPoints.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) DataPoints.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_DataPoints.ServiceStub.EnableClientHandling();
				}
				if(MessageProfiles != null)
				{
					MessageProfiles.ServiceProxy = null;
					MessageProfiles.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) MessageProfiles.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_MessageProfiles.ServiceStub.EnableClientHandling();
				}
				if(MessagePrograms != null)
				{
					MessagePrograms.ServiceProxy = null;
					MessagePrograms.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) MessagePrograms.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_MessagePrograms.ServiceStub.EnableClientHandling();
				}
				if(ExceptionDatePrograms != null)
				{
					ExceptionDatePrograms.ServiceProxy = null;
					ExceptionDatePrograms.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) ExceptionDatePrograms.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_ExceptionDatePrograms.ServiceStub.EnableClientHandling();
				}
				if(TimerProfiles != null)
				{
					TimerProfiles.ServiceProxy = null;
					TimerProfiles.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) TimerProfiles.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_TimerProfiles.ServiceStub.EnableClientHandling();
				}
				if(TimerPrograms != null)
				{
					TimerPrograms.ServiceProxy = null;
					TimerPrograms.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) TimerPrograms.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_TimerPrograms.ServiceStub.EnableClientHandling();
				}
				if(UserRecords != null)
				{
					UserRecords.ServiceProxy = null;
					UserRecords.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) UserRecords.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					_UserRecords.ServiceStub.EnableClientHandling();
				}
				if(WebServer != null)
				{
					WebServer.ServiceProxy = null;
					WebServer.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) WebServer.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					// _WebServer is the field behind WebServer, so this enables the same stub that
					// was created two lines above.
					_WebServer.ServiceStub.EnableClientHandling();
				}
				if(Instructions != null)
				{
					Instructions.ServiceProxy = null;
					Instructions.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) Instructions.ServiceStub.PreferredLocalIP = PreferredLocalIP;
					// Last collection in the server branch; each collection gets an independent
					// stub instance from ObjectFactory.
					_Instructions.ServiceStub.EnableClientHandling();
				}
			}
			else
			{
				//Create new communication for client
				if(AccessProfiles != null)
				{
					// Impersonation is set first, ahead of the stub and proxy swap and ahead of
					// AttachToServer. ImpersonationID is passed as given, without a check for null
					// or empty.
					_AccessProfiles.Impersonate(ImpersonationID);
					AccessProfiles.ServiceStub = null;
					// A new proxy is created on each call. The earlier proxy is replaced without
					// this method calling DetachFromServer on it; only ResetChildCollections
					// detaches.
					AccessProfiles.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AccessProfiles.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					// The client cache flag is set before the proxy is attached, following the
					// same order for every collection in this branch.
					_AccessProfiles.MaintainClientCache = true;
					// ServerLocation is passed unchecked to each collection's proxy, so all
					// collections attach to the same location.
					_AccessProfiles.ServiceProxy.AttachToServer(ServerLocation);
				}
				if(AccessManager != null)
				{
					// The operator collection is impersonated and attached like every other
					// collection in the client role.
					_AccessManager.Impersonate(ImpersonationID);
					AccessManager.ServiceStub = null;
					AccessManager.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AccessManager.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					_AccessManager.MaintainClientCache = true;
					_AccessManager.ServiceProxy.AttachToServer(ServerLocation);
				}
				if(AlarmDevices != null)
				{
					_AlarmDevices.Impersonate(ImpersonationID);
					AlarmDevices.ServiceStub = null;
					AlarmDevices.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) AlarmDevices.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					_AlarmDevices.MaintainClientCache = true;
					_AlarmDevices.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (AlarmHandler != null)
                {
                    // AlarmHandler and _AlarmPrograms refer to the same collection, so the
                    // property and the field are used interchangeably here.
                    _AlarmPrograms.Impersonate(ImpersonationID);
                    AlarmHandler.ServiceStub = null;
                    AlarmHandler.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) AlarmHandler.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _AlarmPrograms.MaintainClientCache = true;
                    _AlarmPrograms.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (AlarmServer != null)
                {
                    _AlarmServer.Impersonate(ImpersonationID);
                    AlarmServer.ServiceStub = null;
                    AlarmServer.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) AlarmServer.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _AlarmServer.MaintainClientCache = true;
                    _AlarmServer.ServiceProxy.AttachToServer(ServerLocation);
                }
                // The data point collection is attached in the same order of steps: impersonate,
                // swap stub for proxy, set the address, enable the cache, attach.
                if (DataPoints != null)
                {
                    _DataPoints.Impersonate(ImpersonationID);
                    DataPoints.ServiceStub = null;
                    DataPoints.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) DataPoints.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _DataPoints.MaintainClientCache = true;
                    _DataPoints.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (MessageProfiles != null)
                {
                    _MessageProfiles.Impersonate(ImpersonationID);
                    MessageProfiles.ServiceStub = null;
                    MessageProfiles.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) MessageProfiles.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _MessageProfiles.MaintainClientCache = true;
                    _MessageProfiles.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (MessagePrograms != null)
                {
                    _MessagePrograms.Impersonate(ImpersonationID);
                    MessagePrograms.ServiceStub = null;
                    MessagePrograms.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) MessagePrograms.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _MessagePrograms.MaintainClientCache = true;
                    _MessagePrograms.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (ExceptionDatePrograms != null)
                {
                    _ExceptionDatePrograms.Impersonate(ImpersonationID);
                    ExceptionDatePrograms.ServiceStub = null;
                    ExceptionDatePrograms.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) ExceptionDatePrograms.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _ExceptionDatePrograms.MaintainClientCache = true;
                    _ExceptionDatePrograms.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (TimerProfiles != null)
                {
                    _TimerProfiles.Impersonate(ImpersonationID);
                    TimerProfiles.ServiceStub = null;
                    TimerProfiles.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) TimerProfiles.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _TimerProfiles.MaintainClientCache = true;
                    _TimerProfiles.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (TimerPrograms != null)
                {
                    _TimerPrograms.Impersonate(ImpersonationID);
                    TimerPrograms.ServiceStub = null;
                    TimerPrograms.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) TimerPrograms.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _TimerPrograms.MaintainClientCache = true;
                    _TimerPrograms.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (UserRecords != null)
                {
                    _UserRecords.Impersonate(ImpersonationID);
                    UserRecords.ServiceStub = null;
                    UserRecords.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) UserRecords.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _UserRecords.MaintainClientCache = true;
                    _UserRecords.ServiceProxy.AttachToServer(ServerLocation);
                }
                if (WebServer != null)
                {
                    // _WebServer backs the WebServer property, so these steps act on the IWebSites
                    // collection.
                    _WebServer.Impersonate(ImpersonationID);
                    WebServer.ServiceStub = null;
                    WebServer.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
                    if (!String.IsNullOrEmpty(PreferredLocalIP)) WebServer.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
                    _WebServer.MaintainClientCache = true;
                    _WebServer.ServiceProxy.AttachToServer(ServerLocation);
                }
				if(Instructions != null)
				{
					_Instructions.Impersonate(ImpersonationID);
					Instructions.ServiceStub = null;
					Instructions.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
					if(!String.IsNullOrEmpty(PreferredLocalIP)) Instructions.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
					_Instructions.MaintainClientCache = true;
					// Last attach of the client branch. If an AttachToServer call throws, it
					// propagates out of this method and the remaining collections stay unattached.
					_Instructions.ServiceProxy.AttachToServer(ServerLocation);
				}
            }
        }

        /// <summary>
        /// Resets all child collections 
        /// </summary>
        public void ResetChildCollections()
        {
            // Only proxies are detached and cleared; service stubs created in the server role are
            // left in place. Each getter is read without a null check here, so each collection
            // must be obtainable, and a collection never created so far is created just to be
            // inspected.
            if (AccessProfiles.ServiceProxy != null)
            {
                AccessProfiles.ServiceProxy.DetachFromServer();
                // Clearing the reference after detaching means a second call finds null and skips
                // this collection. For example, calling ResetChildCollections twice detaches each
                // proxy only once.
                AccessProfiles.ServiceProxy = null;
            }
            if (AccessManager.ServiceProxy != null)
            {
                AccessManager.ServiceProxy.DetachFromServer();
                AccessManager.ServiceProxy = null;
            }
            if (AlarmDevices.ServiceProxy != null)
            {
                AlarmDevices.ServiceProxy.DetachFromServer();
                AlarmDevices.ServiceProxy = null;
            }
            if (AlarmHandler.ServiceProxy != null)
            {
                AlarmHandler.ServiceProxy.DetachFromServer();
                AlarmHandler.ServiceProxy = null;
            }
            if (AlarmServer.ServiceProxy != null)
            {
                AlarmServer.ServiceProxy.DetachFromServer();
                AlarmServer.ServiceProxy = null;
            }
            if (DataPoints.ServiceProxy != null)
            {
                DataPoints.ServiceProxy.DetachFromServer();
                DataPoints.ServiceProxy = null;
            }
            if (MessageProfiles.ServiceProxy != null)
            {
                MessageProfiles.ServiceProxy.DetachFromServer();
                MessageProfiles.ServiceProxy = null;
            }
            if (MessagePrograms.ServiceProxy != null)
            {
                MessagePrograms.ServiceProxy.DetachFromServer();
                MessagePrograms.ServiceProxy = null;
            }
            if (ExceptionDatePrograms.ServiceProxy != null)
            {
                ExceptionDatePrograms.ServiceProxy.DetachFromServer();
                ExceptionDatePrograms.ServiceProxy = null;
            }
            if (TimerProfiles.ServiceProxy != null)
            {
                TimerProfiles.ServiceProxy.DetachFromServer();
                TimerProfiles.ServiceProxy = null;
            }
            if (TimerPrograms.ServiceProxy != null)
            {
                TimerPrograms.ServiceProxy.DetachFromServer();
                TimerPrograms.ServiceProxy = null;
            }
            if (UserRecords.ServiceProxy != null)
            {
                UserRecords.ServiceProxy.DetachFromServer();
                UserRecords.ServiceProxy = null;
            }
            if (WebServer.ServiceProxy != null)
            {
                WebServer.ServiceProxy.DetachFromServer();
                WebServer.ServiceProxy = null;
            }
            // Last collection checked, in the same order as SetupChildCollections.
            if (Instructions.ServiceProxy != null)
            {
                Instructions.ServiceProxy.DetachFromServer();
                Instructions.ServiceProxy = null;
            }
        }


		/// <summary>
		/// Retrieves the last exception which was raised while handling a request. Please use this property to debug any issues with the framework
		/// </summary>
		public Exception LastException
		{
			get
			{
				// Holds only the most recent failure from a lazy getter, and each new failure
				// overwrites the previous one. Deserialization errors are written to the log
				// instead and never appear here.
				return _LastException;
			}
		}

	}
}
