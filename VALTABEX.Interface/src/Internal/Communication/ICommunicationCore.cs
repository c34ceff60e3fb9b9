namespace VALTABEX.Interface.Internal.Communication
{
	public interface ICommunicationCore : IInternalCore
	{
	}

	/// <summary>
	/// Implemented by collections hosted by a ServiceStub: the stub keeps the list of its peers
	/// here, the server first.
	/// </summary>
	public interface ICommunicationInformation
	{
		string[] PeerList { get; set; }
	}
}
