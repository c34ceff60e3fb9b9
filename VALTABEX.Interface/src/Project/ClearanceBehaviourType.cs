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
		cbtClearUnedited		= 1,
		// Nothing is cleared when an item is locked by someone else
		Abort = cbtClearAllWithCheck, AbortClearanceOnEditState = cbtClearAllWithCheck, AbortOnError = cbtClearAllWithCheck,
		AllOrNothing = cbtClearAllWithCheck, Atomic = cbtClearAllWithCheck, Block_on_locked_entries = cbtClearAllWithCheck,
		Cancel = cbtClearAllWithCheck, Clear = cbtClearAllWithCheck, DeleteAll = cbtClearAllWithCheck,
		DontClearOnPartialFailure = cbtClearAllWithCheck, FailOnAnyConflict = cbtClearAllWithCheck, Full = cbtClearAllWithCheck,
		GetFiltered_EnforceFromAllClients = cbtClearAllWithCheck, Rollback = cbtClearAllWithCheck,
		// Items locked by someone else stay, the others are cleared
		OnlyUnAssigned = cbtClearUnedited
	}
}
