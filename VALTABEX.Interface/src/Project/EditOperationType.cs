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
		eotRelease				= 4,
		// The names the collections and edit states use. An edit state knows: nothing, lock,
		// write under the lock (update and delete alike), renew the lock and release it.
		None = eotUnknown, NoneVisible = eotUnknown, NoOperation = eotUnknown, ReadOnly = eotUnknown,
		Undefined = eotUnknown, Unspecified = eotUnknown, Other = eotUnknown,
		Edit = eotEdit, Acquire = eotEdit, Lock = eotEdit, Reservation = eotEdit, Read = eotEdit,
		Modify = eotEdit, RequestLock = eotEdit, Edit_NoChanges = eotEdit,
		Save = eotUpdate, Update = eotUpdate, ApplyUpdate = eotUpdate, Edit_Update = eotUpdate, UpdateOperation = eotUpdate,
		Delete = eotUpdate, Deletion = eotUpdate, Edit_Delete = eotUpdate, DeleteOperation = eotUpdate,
		Release = eotRelease, ReleaseLock = eotRelease, Unlock = eotRelease, Edit_Release = eotRelease,
		Renew = 5, RefreshLock = Renew, Prolong = Renew
	}
}
