using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Interface.Internal.DataHandling
{
    /// <summary>
    /// Provides Strings based single-item Data and string handling to a single VALTABEX object. NON-generic version, but most compatible one.
    /// </summary>
    public interface IDataStringHandlerSingleOfIConfigurationDataPoint : IDataHandlingCore
    {
        #region IDataStringHandlerMulti functions

		/// <summary>
		/// Same contract as IDataStringHandlerSingle, but it returns the updated data point itself.
		/// </summary>
		IConfigurationDataPoint UpdateItemFromDataString(string Data, string ColumnSeparator);
		IConfigurationDataPoint UpdateItemFromDataString(string Data); 

        #endregion
    }
}
