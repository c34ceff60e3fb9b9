namespace VALTABEX.Interface.Internal.Communication
{
	/// <summary>
	/// Hands the item that a collection operation worked on to the collection's RaiseOn... method.
	/// </summary>
	public delegate void EventCallbackSingle<T>(T Item);
}
