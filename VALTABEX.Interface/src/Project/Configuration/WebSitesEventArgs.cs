using System;
using VALTABEX.Interface.Project.Configuration.Web;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on WebSites; the other one stays null.
	/// </summary>
	public class WebSitesEventArgs : EventArgs
	{
		public readonly IWebSite WebSite;
		public readonly IWebSite[] WebSites;

		public WebSitesEventArgs(IWebSite WebSite)
		{
			this.WebSite = WebSite;
		}

		public WebSitesEventArgs(IWebSite[] WebSites)
		{
			this.WebSites = WebSites;
		}
	}
}
