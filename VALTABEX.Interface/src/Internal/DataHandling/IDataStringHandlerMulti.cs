namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides Strings based multi-item Data and string handling to a single VALTABEX object. NON-generic version, but most compatible one.
    /// </summary>
    public interface IDataStringHandlerMulti : IDataHandlingCore
    {
        #region IDataStringHandlerMulti functions

        /// <summary>
        /// Each data string is one item whose columns are split by ColumnSeparator and read using
        /// FormatString; the results come back as strings.
        /// </summary>
        string[] AddItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString);
        /// <summary>
        /// The Async variants return void, so their results must come back through other channels.
        /// </summary>
        void AddItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString);

        /// <summary>
        /// RealUpdate and AddToHistory are passed through to the implementation for each updated
        /// item.
        /// </summary>
        string[] UpdateItemsFromDataStrings(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory);
        void UpdateItemsFromDataStringsAsync(string[] Data, string ColumnSeparator, string FormatString, bool RealUpdate, bool AddToHistory);

        string[] GetItemsAsDataStrings(string[] IDs, string FormatString);
        void GetItemsAsDataStringsAsync(string[] IDs, string FormatString);

        #endregion
    }
}
