using VALTABEX.Interface.Internal.DataHandling;
using System;

namespace VALTABEX.Interface.Project.Extensions
{
    /// <summary>
    /// Same shape as IEventBase, with IExtensionEditState in place of IEventEditState, plus
    /// HandleValtabexState.
    /// </summary>
    public interface IExtensionBase : IExtensionCore, IRevisionable
    {
        bool Active { get; set; }
        string Name { get; set; }
        IExtensionEditState EditState { get; set; }
        Exception LastException { get; }
        int Usage { get; set; }
        IStorageCollection Storage { get; }
        void HandleValtabexState(IBCONProject Project, ValtabexState State);
    }
}
