namespace VALTABEX.Interface.Project
{
	/// <summary>
	/// Specifies a clearance behaviour for collection clearance methods.
	/// </summary>
	public enum ClearanceBehaviourType : int
	{
		/// <summary>
		/// Chooses whether a clear removes all items after checks or only the items not being
		/// edited.
		/// </summary>
		cbtClearAllWithCheck	= 0,
		cbtClearUnedited		= 1
	}
}
