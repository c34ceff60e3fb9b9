namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void MessageProgramsEvent(object sender, MessageProgramsEventArgs e);
}
