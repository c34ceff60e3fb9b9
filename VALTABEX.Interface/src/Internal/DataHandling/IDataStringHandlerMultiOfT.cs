/*
 * Declares the parsing of one text block into many T items and the formatting of them back into
 * text. Adding and updating are separate operations. Column and line separators can be passed in
 * or left to the implementation. Every update overload has an Async twin that returns void instead
 * of the updated items, and the fullest overloads also take AdjustCollection and a ClientID.
 */
using System;

namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides Strings based multi-item Data and string handling to a single VALTABEX object. Generic Version
    /// </summary>
    public interface IDataStringHandlerMulti<T> : IDataHandlingCore
    {
        #region IDataStringHandler functions

        T[] AddItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator);
        T[] AddItemsFromDataString(string Data);

        T[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID);
        void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection, string ClientID);

        T[] UpdateItemsFromDataString(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection);
        void UpdateItemsFromDataStringAsync(string Data, string ColumnSeparator, string LineSeparator, bool AdjustCollection);

        T[] UpdateItemsFromDataString(string Data);
        void UpdateItemsFromDataStringAsync(string Data);

        /// <summary>
        /// This method takes a LineSeparator and returns a single string, while
        /// GetItemsAsDataStrings takes none and returns a string array.
        /// </summary>
        string GetItemsAsDataString(string FormatString, string LineSeparator);

        string[] GetItemsAsDataStrings(string FormatString);

        #endregion
    }
}
