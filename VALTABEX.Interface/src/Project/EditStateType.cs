/*
 * Three lock states plus aliases; Unlocked, Readonly, StateUnlocked and Released all equal estNone
 * (0).
 */
namespace VALTABEX.Interface.Project
{
	public enum EditStateType : int
	{
		estNone					= 0,
		estLockedForEdit		= 1,
		estLockedBySystem		= 2,
		Unlocked = estNone, Readonly = estNone, StateUnlocked = estNone, Released = estNone,
		Locked = estLockedForEdit, Edited = estLockedForEdit, StateLocked = estLockedForEdit
	}
}
