/*
 * Handler signature: the sender plus WebServerEventArgs.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public delegate void WebServerEvent(object sender, WebServerEventArgs e);
}
