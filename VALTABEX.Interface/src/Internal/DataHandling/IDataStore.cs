/*
 * Declares a store of IBCONObject items that can be saved with or without overwrite, loaded by one
 * ID, by a list of IDs or all at once, and deleted. Each batch overload returns an array.
 */
namespace VALTABEX.Interface.Internal.DataHandling
{
    public interface IDataStore<T> : IDataHandlingCore
        where T : IBCONObject
    {
		#region IDataStore functions

        bool Save(T ItemToSave, bool Overwrite);
        bool Save(T ItemToSave);

        bool[] Save(T[] ItemsToSave, bool Overwrite);
        bool[] Save(T[] ItemsToSave);

		T Load(string ItemIdentifier);
        T[] Load(string[] ItemIdentifiers);
        T[] Load();

		bool Delete(string ItemIdentifier);
        bool[] Delete(string[] ItemIdentifiers);

		#endregion
	}
}
