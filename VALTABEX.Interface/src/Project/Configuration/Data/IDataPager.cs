/*
 * Splits an item array into pages of PageSize items, then returns one page, or one item by page
 * and index.
 */
namespace VALTABEX.Interface.Project.Configuration.Data
{
	public interface IDataPager<T> : IConfigurationCore where T : IConfigurationBase
    {
		int ItemCount { get; }
		int PageCount { get; }
		int PageSize { get; set; }
		int CreatePagination(T[] ItemArray, int PageSize);
		int CreatePagination(T[] ItemArray);
		T[] GetPage(int Page);
		T GetItem(int Page, int ItemIndex);
	}
}
