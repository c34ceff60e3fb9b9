/*
 * Handler signature: the sender plus VALTABEXProjectsEventArgs.
 */
namespace VALTABEX.Interface.Project
{
	public delegate void VALTABEXProjectsEvent(object sender, VALTABEXProjectsEventArgs e);
}
