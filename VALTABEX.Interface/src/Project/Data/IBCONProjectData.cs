/*
 * Gives a project's data access: its live data points and remote services. It also declares calls
 * to set up child collections from an application role, server location, local IP and
 * impersonation ID, and to reset them.
 */
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Data.Services;
	

namespace VALTABEX.Interface.Project.Data
{ 
	#region IBCONProjectData

	public interface IBCONProjectData : IDataCore
	{
		ILiveDataPoints DataPoints {get;}
		IRemoteServices RemoteServices {get;}

		void SetupChildCollections(VALTABEXProjectType ApplicationRole, string ServerLocation, string PreferredLocalIP, string ImpersonationID);
		void ResetChildCollections();	
	}

	#endregion
}
