using System;
using VALTABEX.Interface.Project.Data.Services;

namespace VALTABEX.Interface.Project.Data
{
	/// <summary>
	/// Carries the item or the items of an operation on RemoteServices; the other one stays null.
	/// </summary>
	public class RemoteServicesEventArgs : EventArgs
	{
		public readonly IRemoteService RemoteService;
		public readonly IRemoteService[] RemoteServices;

		public RemoteServicesEventArgs(IRemoteService RemoteService)
		{
			this.RemoteService = RemoteService;
		}

		public RemoteServicesEventArgs(IRemoteService[] RemoteServices)
		{
			this.RemoteServices = RemoteServices;
		}
	}
}
