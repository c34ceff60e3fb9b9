/*
 * Declares two halves of queue messaging between peers: IMSMQClient sends service commands to one
 * peer's queue or to a multicast address, and IMSMQServer receives them on a local queue and
 * raises OnMessageReceived. Both get their identity through ICommunicationCore and expose their
 * local address and last exception.
 */
using System;

namespace VALTABEX.Interface.Internal.Communication
{
	/// <summary>
	/// Sends service commands to the queue of one peer.
	/// </summary>
	public interface IMSMQClient : ICommunicationCore
	{
		string LocalIP { get; }
		string PreferredLocalIP { get; set; }
		string LocalHostName { get; }
		double MessageTimeout { get; set; }
		DateTime LastBeacon { get; set; }
		int BeaconCount { get; }
		IMSMQServer MessageServerOfStub { get; set; }
		IMSMQServer MessageServerOfProxy { get; set; }
		Exception LastException { get; }

		bool SetupSendQueue(string ServerLocation, string QueueName);
		string SendMessage(IServiceCommand Command);
		bool SetupMulticastSender(string MulticastAddress);
		string MulticastMessage(IServiceCommand Command);
	}

	/// <summary>
	/// Receives service commands on a local queue.
	/// </summary>
	public interface IMSMQServer : ICommunicationCore
	{
		event MSMQServerEvent OnMessageReceived;

		string LocalIP { get; }
		string PreferredLocalIP { get; set; }
		string LocalHostName { get; }
		Exception LastException { get; }

		bool SetupReceiveQueue(string QueueName, string MulticastAddress, bool PurgeQueue, bool AutoRemove);
	}
}
