using System;

namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides Strings based single-item Data and string handling to a single VALTABEX object. Generic Version
    /// </summary>
    public interface IDataStringHandlerSingle<T> : IDataHandlingCore
    {
        #region IDataStringHandlerMulti functions

		/// <summary>
		/// Generic form of the single-item update; it returns the updated item as T.
		/// </summary>
		T UpdateItemFromDataString(string Data, string ColumnSeparator);
		T UpdateItemFromDataString(string Data); 

        #endregion
    }      
}
