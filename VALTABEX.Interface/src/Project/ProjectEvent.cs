/*
 * Handler signature: the sender plus ProjectEventArgs.
 */
namespace VALTABEX.Interface.Project
{
	#region Delegates

	public delegate void ProjectEvent(object sender, ProjectEventArgs e);

	#endregion
}
