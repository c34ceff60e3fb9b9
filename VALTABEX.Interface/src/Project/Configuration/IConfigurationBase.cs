/*
 * Declares what each configuration item carries: an active flag, a name, an edit state, the last
 * exception, a usage count, key-value Storage, a database ID and a Deleted flag. It also brings
 * revision and shadow copy support.
 */
using System;
using VALTABEX.Interface.Internal.DataHandling;

namespace VALTABEX.Interface.Project.Configuration
{
    public interface IConfigurationBase : IConfigurationCore, IRevisionable, IShadowCopySupport
    {
        #region IConfigurationBase properties

        bool Active { get; set; }
        string Name { get; set; }
        IConfigurationEditState EditState { get; set; }

        Exception LastException { get; }
        int Usage { get; set; }
        IStorageCollection Storage { get; }

        long DatabaseID { get; set; }
        bool Deleted { get; set; }
        #endregion
    }

}
