using System.Collections.Generic;

namespace VALTABEX.Interface.Internal.Communication
{
	/// <summary>
	/// The clients registered at a ServiceStub, keyed by "location:client ID".
	/// </summary>
	public interface IMSMQClientCollection : IDictionary<string, IMSMQClient>
	{
		double MessageTimeout { get; set; }
		string[] ClientsInfo { get; }

		bool Broadcast(IServiceCommand Command);
		bool RespondSingle(string ClientKey, IServiceCommand Command);
	}
}
