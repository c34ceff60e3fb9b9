/*
 * Handler signature: the sender plus ServiceProxyEventArgs.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public delegate void ServiceProxyEvent(object sender, ServiceProxyEventArgs e);
}
