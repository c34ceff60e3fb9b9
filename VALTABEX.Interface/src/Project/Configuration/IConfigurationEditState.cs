/*
 * Declares the lock record of a configuration item: its state, the intended operation, the lock
 * expiry time and the editor ID, all changed through ApplyStateChange.
 */
using System;

namespace VALTABEX.Interface.Project.Configuration
{
    public interface IConfigurationEditState : IConfigurationCore
    {
        #region IConfigurationEditState properties

        EditStateType StateType { get; set; }
        EditOperationType IntendedOperation { get; set; }
        DateTime LockedUntil { get; set; }
        string EditorID { get; set; }
        #endregion

        #region IConfigurationEditState functions

        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly);
        /// <summary>
        /// This overload omits TestOnly, so the implementation sets that flag.
        /// </summary>
        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation);

        #endregion

    }
}
