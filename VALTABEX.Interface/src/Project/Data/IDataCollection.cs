/*
 * Generic contract for a data collection over IDataBase items. It bundles the items with service
 * proxy and stub, access manager, access levels, and switches for client events, caching and
 * serialization.
 */
using System;
using System.Collections.Generic;


namespace VALTABEX.Interface.Project.Data
{
	#region IDataCollection

	public interface IDataCollection<T> : IDataCore where T : IDataBase
	{
		/// <summary>
		/// Items is keyed by string; ItemArray exposes the same item type as an array.
		/// </summary>
		IDictionary<string, T> Items {get;}
		T[] ItemArray {get;}
		Exception LastException {get;}
		Interface.Internal.Communication.IServiceProxy ServiceProxy {get; set;}
		Interface.Internal.Communication.IServiceStub ServiceStub {get; set;}
		Configuration.Access.IOperators AccessManager {get; set;}
		int AccessLevelRead {get; set;}
		int AccessLevelWrite {get; set;}
		Configuration.Access.AccessPermissionType AccessPermission {get; set;}
		bool RaiseClientInfoEvents {get; set;}
		bool MaintainClientCache {get; set;}
		bool Active {get; set;}
		bool SerializeItems {get; set;}
		DataItemIdentificationType ItemIdentification {get; set;}


		string Impersonate(string OperatorID);
	}

	#endregion
}
