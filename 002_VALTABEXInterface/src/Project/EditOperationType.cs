namespace VALTABEX.Interface.Project
{
	/// <summary>
	/// Operation a client intends when it locks an item for edit.
	/// </summary>
	public enum EditOperationType : int
	{
		eotUnknown				= 0,
		eotEdit					= 1,
		eotDelete				= 2,
		eotUpdate				= 3,
		eotRelease				= 4
	}
}
