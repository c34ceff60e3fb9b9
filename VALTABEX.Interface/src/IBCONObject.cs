namespace VALTABEX.Interface
{
	/// <summary>
	/// Root of every VALTABEX object: projects, collections, items and communication parts. Each
	/// one writes its own fields when serialized.
	/// </summary>
	public interface IBCONObject : System.Runtime.Serialization.ISerializable
	{
		string ID { get; }
	}
}
