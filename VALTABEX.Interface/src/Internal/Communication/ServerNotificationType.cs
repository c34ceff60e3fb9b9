/*
 * Server notification kinds, numbered 0 to 10.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public enum ServerNotificationType : int
	{
		sntUnknown				= 0,
		sntServerStarted		= 1,
		sntServerAlive			= 2,
		sntServerHalted			= 3,
		sntServerCritical		= 4,
		sntServerClosing		= 5,
		sntClientAttached		= 6,
		sntClientDetached		= 7,
		/// <summary>
		/// These aliases share the values 6 and 7, so Enum.ToString may print either name for those
		/// values.
		/// </summary>
		RemoteClientConnected	= sntClientAttached,
		RemoteClientDisconnected	= sntClientDetached,
		sntDataRefresh			= 8,
		sntCommandError			= 9,
		sntProxyWarning			= 10,		// Server couldn't deliver message to client
	}
}
