/*
 * Base of each event item: activation, name, edit state, last exception, usage count and storage,
 * plus revisioning through IRevisionable.
 */
using VALTABEX.Interface.Internal.DataHandling;
using System;

namespace VALTABEX.Interface.Project.Events
{
    public interface IEventBase : IEventCore, IRevisionable
    {
        bool Active { get; set; }
        string Name { get; set; }
        IEventEditState EditState { get; set; }
        Exception LastException { get; }
        int Usage { get; set; }
        IStorageCollection Storage { get; }
    }
}
