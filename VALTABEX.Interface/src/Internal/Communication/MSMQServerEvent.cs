/*
 * Handler signature: the sender plus MSMQServerEventArgs.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public delegate void MSMQServerEvent(object sender, MSMQServerEventArgs e);
}
