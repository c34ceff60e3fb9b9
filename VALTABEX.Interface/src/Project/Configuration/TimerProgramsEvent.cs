namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void TimerProgramsEvent(object sender, TimerProgramsEventArgs e);
}
