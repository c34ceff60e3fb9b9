namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void TimerProfilesEvent(object sender, TimerProfilesEventArgs e);
}
