/*
 * Declares a web server with Start and Stop, a managed set of URI prefixes, and an
 * OnRequestReceived event.
 */
namespace VALTABEX.Interface.Internal.Communication
{
	public interface IWebServer : ICommunicationCore
	{

		#region IWebServer events

		event WebServerEvent OnRequestReceived;

		#endregion

		#region IWebServer functions

		void AddPrefix(string URIprefix);
		void RemovePrefix(string URIprefix);
		void ClearPrefixes();
		void Start();
		void Stop();

		#endregion
	}
}
