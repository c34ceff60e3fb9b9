/*
 * Declares the collection contract for web sites. It covers add, delete, edit, get, release,
 * update and clear, each also in a form taking a ClientID. It adds InitializeSite and
 * SetSiteState, giving ten WebSitesEvent events, one per operation family. It inherits
 * IConfigurationCollection and IShadowCopyCollection over IWebSite.
 */
namespace VALTABEX.Interface.Project.Configuration.Web
{
	#region IWebSites

	public interface IWebSites : IConfigurationCollection<IWebSite>, IShadowCopyCollection<IWebSite>
	{
		#region Core

		event WebSitesEvent OnAddSite;
		event WebSitesEvent OnDeleteSite;
		event WebSitesEvent OnEditSite;
		event WebSitesEvent OnGetSite;
		event WebSitesEvent OnGetSites;
		event WebSitesEvent OnReleaseSite;
		event WebSitesEvent OnUpdateSite;
		event WebSitesEvent OnClearSites;
		event WebSitesEvent OnInitializeSite;
		event WebSitesEvent OnSetSiteState;

		IWebSite AddSite(IWebSite NewSite);

		IWebSite AddSite(IWebSite NewSite, string ClientID);


		IWebSite DeleteSite(string ID);

		IWebSite DeleteSite(string ID, string ClientID);


		IWebSite EditSite(string ID, EditOperationType IntendedOperation);

		IWebSite EditSite(string ID, EditOperationType IntendedOperation, string ClientID);

		IWebSite EditSite(string ID);

		IWebSite EditSite(string ID, string ClientID);


		IWebSite GetSite(string ID);

		IWebSite GetSite(string ID, string ClientID);


		IWebSite[] GetSites();

		IWebSite[] GetSites(string ClientID);


		IWebSite ReleaseSite(string ID);
		
		IWebSite ReleaseSite(string ID, string ClientID);


		IWebSite UpdateSite(IWebSite ModifiedSite);
		
		IWebSite UpdateSite(IWebSite ModifiedSite, string ClientID);


		IWebSite[] ClearSites();

		IWebSite[] ClearSites(ClearanceBehaviourType ClearanceBehaviour);	

		IWebSite[] ClearSites(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		IWebSite[] ClearSites(string ClientID);

	
		/// <summary>
		/// Sets the hosting project, LAN and WAN locations and ports, and the client limit in one
		/// call; IWebSite also exposes each of these as a property.
		/// </summary>
		IWebSite InitializeSite(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount);

		IWebSite InitializeSite(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount, string ClientID);


		/// <summary>
		/// SetSiteState takes a SiteStateType, whose aliases share values, so passing Active is the
		/// same as passing sstRunning (2).
		/// </summary>
		IWebSite SetSiteState(string ID, SiteStateType SiteState);

		IWebSite SetSiteState(string ID, SiteStateType SiteState, string ClientID);

		#endregion
	}

	#endregion
}
