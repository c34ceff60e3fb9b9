namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides Strings based single-item Data and string handling to a single VALTABEX object. NON-generic version, but most compatible one.
    /// </summary>
    public interface IDataStringHandlerSingle : IDataHandlingCore
    {
        #region IDataStringHandlerMulti functions

        /// <summary>
        /// Updates one item from a single data string with columns split by ColumnSeparator.
        /// </summary>
        string UpdateItemFromDataString(string Data, string ColumnSeparator);
        void UpdateItemFromDataStringAsync(string Data, string ColumnSeparator);

        string UpdateItemFromDataString(string Data);
        void UpdateItemFromDataStringAsync(string Data);

        /// <summary>
        /// Formats the item as text; each {PropertyName} in FormatString is replaced by that value.
        /// </summary>
        string ToString(string FormatString);

        #endregion
    }
}
