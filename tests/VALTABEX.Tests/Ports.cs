using System.Net;
using System.Net.Sockets;

namespace VALTABEX.Tests {

	/// <summary>A port on the loopback that nothing listens on when asked</summary>
	static class Ports {

		public static int Free() {
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
