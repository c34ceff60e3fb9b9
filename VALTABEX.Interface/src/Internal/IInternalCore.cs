namespace VALTABEX.Interface.Internal
{
	/// <summary>
	/// Core of the internal parts: data handling and communication.
	/// </summary>
	public interface IInternalCore : IBCONObject
	{
	}
}
