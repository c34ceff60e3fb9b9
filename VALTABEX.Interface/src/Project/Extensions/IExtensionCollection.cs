/*
 * Generic contract for extension collections. It matches IEventCollection member for member, but
 * it is constrained to IExtensionBase and adds a ConfigurationFolder.
 */
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Configuration.Access;
using System;
using System.Collections.Generic;

namespace VALTABEX.Interface.Project.Extensions
{
    public interface IExtensionCollection<T> : IExtensionCore where T : IExtensionBase
    {
        /// <summary>
        /// The folder is typed to IExtensionBase rather than T, so it can hold any extension type,
        /// not only this collection's.
        /// </summary>
        IDataFolder<IExtensionBase> ConfigurationFolder { get; set; }
        IDictionary<string, T> Items { get; }
        T[] ItemArray { get; }
        Exception LastException { get; }

        // The runtime client-server interface
        IServiceProxy ServiceProxy { get; set; }
        IServiceStub ServiceStub { get; set; }

        // The Security Role, Client Information, and client Event management section
        IOperators AccessManager { get; set; }
        int AccessLevelRead { get; set; }
        int AccessLevelWrite { get; set; }
        AccessPermissionType AccessPermission { get; set; }
        bool RaiseClientInfoEvents { get; set; }
        bool MaintainClientCache { get; set; }

        /// <summary>
        /// This Active belongs to the collection and is separate from each item's own Active flag
        /// on IExtensionBase.
        /// </summary>
        bool Active { get; set; }

        // The Impersonation section
        string Impersonate(string OperatorID);
    }
}
