namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void OperatorsEvent(object sender, OperatorsEventArgs e);
}
