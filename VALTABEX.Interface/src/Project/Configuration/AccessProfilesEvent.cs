/*
 * Handler signature: the sender plus AccessProfilesEventArgs.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public delegate void AccessProfilesEvent(object sender, AccessProfilesEventArgs e);
}
