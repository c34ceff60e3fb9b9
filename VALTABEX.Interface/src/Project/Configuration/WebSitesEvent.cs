namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void WebSitesEvent(object sender, WebSitesEventArgs e);
}
