/*
 * Declares a project's lock record with the same members as IConfigurationEditState: state,
 * intended operation, lock expiry and editor ID, changed through ApplyStateChange with an optional
 * TestOnly.
 */
using System;


namespace VALTABEX.Interface.Project
{
    public interface IProjectEditState : IProjectCore
    {
        #region IProjectEditState properties

        EditStateType StateType { get; set; }
        EditOperationType IntendedOperation { get; set; }
        DateTime LockedUntil { get; set; }
        string EditorID { get; set; }
        #endregion

        #region IProjectEditState functions

        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly);
        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation);

        #endregion

    }
}
