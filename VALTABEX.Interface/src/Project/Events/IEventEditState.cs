/*
 * Edit state of an event item: state type, intended operation, LockedUntil time and editor ID.
 * ApplyStateChange returns a bool, and its three-argument overload adds a TestOnly flag.
 */
using System;

namespace VALTABEX.Interface.Project.Events
{
    public interface IEventEditState : IEventCore
    {
        EditStateType StateType { get; set; }
        EditOperationType IntendedOperation { get; set; }
        DateTime LockedUntil { get; set; }
        string EditorID { get; set; }

        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation, bool TestOnly);
        bool ApplyStateChange(string ClientID, EditOperationType RequestedOperation);
    }
}
