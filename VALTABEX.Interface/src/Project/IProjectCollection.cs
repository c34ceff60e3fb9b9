/*
 * Declares what a project collection holds: items by key and as an array, a folder to keep them
 * in, a service proxy and stub, access levels with an operator manager, client cache and event
 * switches, and impersonation. Unlike IConfigurationCollection, it has no export, import, shadow
 * copy or SerializeItems members.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Internal.Communication;

namespace VALTABEX.Interface.Project
{
    public interface IProjectCollection<T> : IProjectCore
        where T : IProjectBase
    {
        #region IProjectCollection properties

        IDataFolder<IProjectBase> ConfigurationFolder { get; set; }

        IDictionary<string, T> Items { get; }
        T[] ItemArray { get; }

        Exception LastException { get; }


        IServiceProxy ServiceProxy { get; set; }
        IServiceStub ServiceStub { get; set; }

        IOperators AccessManager { get; set; }
        int AccessLevelRead { get; set; }
        int AccessLevelWrite { get; set; }
        AccessPermissionType AccessPermission { get; set; }

        bool RaiseClientInfoEvents { get; set; }
        bool MaintainClientCache { get; set; }
        bool Active { get; set; }

        #endregion

        #region IConfigurationCollection functions

        string Impersonate(string OperatorID);

        #endregion

    }
}
