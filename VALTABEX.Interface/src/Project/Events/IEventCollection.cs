/*
 * Generic contract for event collections such as alarms and system events. It exposes items by
 * string key and as an array, a client-server proxy and stub, access levels and permission, and
 * operator impersonation.
 */
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project.Configuration.Access;
using System;
using System.Collections.Generic;

namespace VALTABEX.Interface.Project.Events
{
    public interface IEventCollection<T> : IEventCore where T : IEventBase
    {
        IDictionary<string, T> Items { get; }
        T[] ItemArray { get; }
        Exception LastException { get; }

        // The runtime client-server interface
        IServiceProxy ServiceProxy { get; set; }
        IServiceStub ServiceStub { get; set; }

        // The Security Role, Client Information, and client Event management section
        IOperators AccessManager { get; set; }
        /// <summary>
        /// Read and write access levels are separate integers, set independently.
        /// </summary>
        int AccessLevelRead { get; set; }
        int AccessLevelWrite { get; set; }
        AccessPermissionType AccessPermission { get; set; }
        bool RaiseClientInfoEvents { get; set; }
        bool MaintainClientCache { get; set; }

        bool Active { get; set; }

        // The Impersonation section
        string Impersonate(string OperatorID);
    }
}
