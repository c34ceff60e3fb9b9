namespace VALTABEX.Interface
{
	/// <summary>
	/// Root of every VALTABEX object: projects, collections, items and communication parts.
	/// </summary>
	public interface IBCONObject
	{
		string ID { get; }
	}
}
