/*
 * Imports native functions from B-CONDataStore.dll. The public wrapper passes its arguments
 * unchanged to storeDataByKey and discards the integer result, so callers receive no status.
 */
using System.Runtime.InteropServices;

namespace VALTABEX.Interface.Static.ExternalDLLAccess
{
	public static class VALTABEXDataStore
	{
		// native call of VC++ DLL
		[DllImport("B-CONDataStore.dll")]
		static extern private int storeDataByKey(string dataStore, string key, uint dataLength, byte[] data);
		public static void StoreDataByKeyWrapper(string datastore, string key, uint dataLength, byte[] data)
		{
			storeDataByKey(datastore, key, dataLength, data);
		}

		[DllImport("B-CONDataStore.dll")]
		static extern private int getDataByKeyDotNET(string dataStore, string key, byte[] data);
	}
}
