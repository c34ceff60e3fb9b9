namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void MessageProfilesEvent(object sender, MessageProfilesEventArgs e);
}
