namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void InstructionsEvent(object sender, InstructionsEventArgs e);
}
