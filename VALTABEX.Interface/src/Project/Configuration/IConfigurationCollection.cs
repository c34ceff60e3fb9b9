/*
 * Declares what each configuration collection of IConfigurationBase items shares. That is: items
 * by key and as an array, a folder to keep them in, a service proxy and stub, access levels with
 * an operator manager, impersonation, and export and import through a file or a byte array. Shadow
 * copy support comes from IShadowCopyCollection.
 */
using System;
using System.Collections.Generic;
using VALTABEX.Interface.Internal.Communication;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Internal.DataHandling;

namespace VALTABEX.Interface.Project.Configuration
{
    /// <summary>
    /// Defines the common properties and functions of a configuration collection consisting of IGenericObjects, G = Generic. Access level : FULL
    /// </summary>
    public interface IConfigurationCollection<T> : IConfigurationCore, IShadowCopyCollection<T>
        where T : IConfigurationBase
    {
        #region IConfigurationCollection events

        event ConfigurationEvent OnCollectionChange;

        #endregion   


        #region IConfigurationCollection properties

        /// <summary>
        /// The folder is typed to IConfigurationBase instead of T, so one folder type fits every
        /// collection.
        /// </summary>
        IDataFolder<IConfigurationBase> ConfigurationFolder { get; set; }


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
        bool SerializeItems { get; set; }


        #endregion

        #region IConfigurationCollection functions

        string Impersonate(string OperatorID);

        /// <summary>
        /// The file overloads return a bool; the parameterless export returns the bytes themselves,
        /// which ImportItems(byte[]) accepts.
        /// </summary>
        bool ExportItems(string FileName);
        byte[] ExportItems();
        bool ImportItems(string FileName);
        bool ImportItems(byte[] Serialization);

        
        #endregion

    }
}
