/*
 * Declares a data store kept as files, with a folder, a file name base and extension, optional
 * backups, and compression settings.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
    public interface IDataFolder<T> : IDataStore<T>, ICompressedData
        where T : IBCONObject
    {
		#region IDataFolder properties

		bool MaintainBackups { get; set; }
		string FolderLocation { get; set; }
		string FileNameBase { get; set; }
		string FileExtension { get; set; }

		#endregion
	}
}
