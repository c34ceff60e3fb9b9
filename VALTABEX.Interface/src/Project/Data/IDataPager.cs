/*
 * Splits an item array into pages of PageSize items; pages and items within a page are addressed
 * by int index.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region IDataPager

	public interface IDataPager<T> : IDataCore where T : IDataBase
	{
		int ItemCount {get;}
		int PageCount {get;}
		int PageSize {get; set;}
		
		int CreatePagination(T[] ItemArray);
		int CreatePagination(T[] ItemArray, int PageSize);
		T[] GetPage(int Page);
		T GetItem(int Page, int ItemIndex);
	}

	#endregion
}
