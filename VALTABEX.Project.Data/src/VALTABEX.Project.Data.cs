using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Data.Services;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Data
{
	/// <summary>
	/// The live data of a project: its data points (with their history) and its remote services.
	/// </summary>
	[Serializable]
	public class VALTABEXProjectData : DataCore, IBCONProjectData
	{
		private ILiveDataPoints _DataPoints;
		private IRemoteServices _RemoteServices;

		public VALTABEXProjectData()
		{
		}

		internal VALTABEXProjectData(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_DataPoints = (ILiveDataPoints)FieldData.GetValue("_DataPoints", typeof(ILiveDataPoints));
				_RemoteServices = (IRemoteServices)FieldData.GetValue("_RemoteServices", typeof(IRemoteServices));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_DataPoints", _DataPoints);
			FieldData.AddValue("_RemoteServices", _RemoteServices);
		}

		/// <summary>
		/// Created on first access; null when it cannot be created.
		/// </summary>
		public ILiveDataPoints DataPoints
		{
			get
			{
				try
				{
					if (_DataPoints == null)
						_DataPoints = ObjectFactory.CreateInstance<ILiveDataPoints>();
				}
				catch (Exception Ex)
				{
					Debug.WriteLine(Ex.Message);
				}
				return _DataPoints;
			}
		}

		/// <summary>
		/// Created on first access; null when it cannot be created.
		/// </summary>
		public IRemoteServices RemoteServices
		{
			get
			{
				try
				{
					if (_RemoteServices == null)
						_RemoteServices = ObjectFactory.CreateInstance<IRemoteServices>();
				}
				catch (Exception Ex)
				{
					Debug.WriteLine(Ex.Message);
				}
				return _RemoteServices;
			}
		}

		/// <summary>
		/// A server gives each collection (and the data points' history) a stub that serves the
		/// clients; a client gives each a proxy attached to the server at ServerLocation, running
		/// as ImpersonationID.
		/// </summary>
		public void SetupChildCollections(VALTABEXProjectType ApplicationRole, string ServerLocation, string PreferredLocalIP, string ImpersonationID)
		{
			bool Server = (ApplicationRole & VALTABEXProjectType.ProjectServer) == VALTABEXProjectType.ProjectServer;
			if (DataPoints != null)
			{
				_SetupCollection(_DataPoints, Server, true, ServerLocation, PreferredLocalIP, ImpersonationID);
				if (_DataPoints.History != null)
					_SetupCollection(_DataPoints.History, Server, false, ServerLocation, PreferredLocalIP, ImpersonationID);
			}
			if (RemoteServices != null)
				_SetupCollection(_RemoteServices, Server, true, ServerLocation, PreferredLocalIP, ImpersonationID);
		}

		private static void _SetupCollection<T>(IDataCollection<T> Collection, bool Server, bool MaintainClientCache, string ServerLocation, string PreferredLocalIP, string ImpersonationID) where T : IDataBase
		{
			if (Server)
			{
				Collection.ServiceProxy = null;
				Collection.ServiceStub = ObjectFactory.CreateInstance<IServiceStub>();
				if (!string.IsNullOrEmpty(PreferredLocalIP))
					Collection.ServiceStub.PreferredLocalIP = PreferredLocalIP;
				Collection.ServiceStub.EnableClientHandling();
			}
			else
			{
				Collection.Impersonate(ImpersonationID);
				Collection.ServiceStub = null;
				Collection.ServiceProxy = ObjectFactory.CreateInstance<IServiceProxy>();
				if (!string.IsNullOrEmpty(PreferredLocalIP))
					Collection.ServiceProxy.PreferredLocalIP = PreferredLocalIP;
				Collection.MaintainClientCache = MaintainClientCache;
				Collection.ServiceProxy.AttachToServer(ServerLocation);
			}
		}

		/// <summary>
		/// Detaches the proxies of a client from its server; a server's stubs stay.
		/// </summary>
		public void ResetChildCollections()
		{
			_ResetCollection(DataPoints);
			_ResetCollection(DataPoints.History);
			_ResetCollection(RemoteServices);
		}

		private static void _ResetCollection<T>(IDataCollection<T> Collection) where T : IDataBase
		{
			if (Collection.ServiceProxy != null)
			{
				Collection.ServiceProxy.DetachFromServer();
				Collection.ServiceProxy = null;
			}
		}
	}
}
