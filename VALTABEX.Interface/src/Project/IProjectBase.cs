/*
 * Declares what each project shares: an active flag, a name, an edit state, the last exception, a
 * usage count and key-value Storage, with revision support.
 */
using System;
using VALTABEX.Interface.Internal.DataHandling;

namespace VALTABEX.Interface.Project
{
    public interface IProjectBase : IProjectCore, IRevisionable
    {
        #region IProjectBase properties

        bool Active { get; set; }
        string Name { get; set; }
        IProjectEditState EditState { get; set; }

        Exception LastException { get; }
        int Usage { get; set; }
        IStorageCollection Storage { get; }

        #endregion
    }
}
