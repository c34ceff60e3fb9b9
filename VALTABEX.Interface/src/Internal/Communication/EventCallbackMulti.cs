namespace VALTABEX.Interface.Internal.Communication
{
	/// <summary>
	/// Hands the items that a collection operation worked on to the collection's RaiseOn... method.
	/// </summary>
	public delegate void EventCallbackMulti<T>(T[] Items);
}
