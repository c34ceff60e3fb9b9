/*
 * Declares a client-side proxy that attaches to and detaches from a server location and forwards
 * function calls by name with their parameters. It raises OnServerNotification with
 * ServiceProxyEventArgs. Addressing is set through a multicast address, local and preferred IPs
 * and a hashed-addressing switch, and a message timeout applies.
 */
using System;

namespace VALTABEX.Interface.Internal.Communication
{
	public interface IServiceProxy : ICommunicationCore
	{
		#region IServiceProxy events

		event ServiceProxyEvent OnServerNotification;

		#endregion

		#region IServiceProxy properties

		Exception LastException { get; }
		string LocalQueuename { get; set; }
        string MulticastAddress { get; set; }
		object HostCollection { get; set; }
		double MessageTimeout { get; set; }
		string ServerInfo { get; }
        string LocalIP { get; }
        string PreferredLocalIP { get; set; }
        string LocalHostName { get; }
        bool UseHashedAddressing { get; set; }

		#endregion

		#region IServiceProxy functions

		/// <summary>
		/// The one-argument overload leaves out UseClientPersistance, so the implementation decides
		/// which value it applies.
		/// </summary>
		bool AttachToServer(string ServerLocation, bool UseClientPersistance);
		bool AttachToServer(string ServerLocation);
		bool DetachFromServer();
		string ForwardFunctionCall(string FunctionName, object[] Parameters, bool ExclusiveResponse);
		string ForwardFunctionCall(string FunctionName, object[] Parameters);
		
		#endregion
	}
}
