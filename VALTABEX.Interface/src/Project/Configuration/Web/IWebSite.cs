/*
 * A hosted web site: port and timeout, its hosting project, separate WAN and LAN locations with
 * their own ports, a virtual path, a client limit, its state and a default language.
 */
namespace VALTABEX.Interface.Project.Configuration.Web
{
	#region IWebSite

	public interface IWebSite : IConfigurationBase
	{
		string ClientAccess {get; set;}
		string VIs {get; set;}
		int Port {get; set;}
		int Timeout {get; set;}
		IBCONProject HostingProject {get; set;}
		string WANLocation {get; set;}
		int WANPort {get; set;}
		string LANLocation {get; set;}
		int LANPort {get; set;}
		string VirtualPath {get; set;}
		int MaximumClientCount {get; set;}
		SiteStateType SiteState {get; set;}
		string DefaultLanguage {get; set;}
	}

	#endregion
}
