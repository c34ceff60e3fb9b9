/*
 * Declares a data folder that adds PrepareMDB, which takes a file ID.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
    public interface IDataFileMDB<T> : IDataFolder<T>
        where T : IBCONObject
    {
        bool PrepareMDB(string FileID);
    }
}
