/*
 * Same members as IEventEditState, but rooted in IExtensionCore. ApplyStateChange returns a bool,
 * and its three-argument overload adds a TestOnly flag.
 */
using System;

namespace VALTABEX.Interface.Project.Extensions
{
    public interface IExtensionEditState : IExtensionCore
    {
        EditStateType StateType { get; set; }
        EditOperationType IntendedOperation { get; set; }
        DateTime LockedUntil { get; set; }
        string EditorID { get; set; }

        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly);
        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation);
    }
}
