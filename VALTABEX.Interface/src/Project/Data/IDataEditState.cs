/*
 * Edit locking: a state, the intended operation, a lock expiry time and the editor's ID, changed
 * through ApplyStateChange.
 */
using System;


namespace VALTABEX.Interface.Project.Data
{
	#region EditStateType

	/// <summary>
	/// estUnlocked is 0, so a default EditStateType is unlocked.
	/// </summary>
	public enum EditStateType
	{
		estUnlocked = 0,
		estLocked = 1
	}
	
	#endregion	
	
	#region IDataEditState

	public interface IDataEditState : IDataCore
	{
		EditStateType StateType {get; set;}
		EditOperationType IntendedOperation {get; set;}
		DateTime LockedUntil {get; set;}
		string EditorID {get; set;}
		
		bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation);
		/// <summary>
		/// Both overloads return bool; this one adds a TestOnly flag to the same client and
		/// operation arguments.
		/// </summary>
		bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly);
	}

	#endregion
}
