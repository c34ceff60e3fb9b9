/*
 * Holds an item array and a page size and returns fixed-size slices of that array.
 * CreatePagination replaces the items and returns the page count, and GetPage and GetItem read
 * from the stored array. The items and the page size are serialized together with the base class
 * data.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Project.Configuration.Data
{
	/// <summary>
	/// Splits an array of items into pages of a fixed size.
	/// </summary>
	[Serializable]
	public class DataPager<T> : ConfigurationCore, IDataPager<T> where T : IConfigurationBase
	{
		private T[] _Items = new T[0];
		/// <summary>
		/// Starts at 100. The PageSize setter ignores values below 1, so this stays positive and
		/// PageCount never divides by zero.
		/// </summary>
		private int _PageSize = 100;

		public DataPager()
		{
		}

		protected DataPager(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			_Items = (T[])FieldData.GetValue("_Items", typeof(T[]));
			_PageSize = FieldData.GetInt32("_PageSize");
		}

		public override void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Items", _Items);
			FieldData.AddValue("_PageSize", _PageSize);
		}

		public int ItemCount
		{
			get { return _Items.Length; }
		}

		public int PageCount
		{
			// Ceiling division: 250 items at size 100 give (250 + 99) / 100 = 3 pages, and 0 items
			// give 0 pages.
			get { return (_Items.Length + _PageSize - 1) / _PageSize; }
		}

		public int PageSize
		{
			get { return _PageSize; }
			set { if (value > 0) _PageSize = value; }
		}

		public int CreatePagination(T[] ItemArray, int PageSize)
		{
			// The property setter applies here, so a size of zero or less keeps the previous page
			// size.
			this.PageSize = PageSize;
			return CreatePagination(ItemArray);
		}

		/// <summary>
		/// Returns the number of pages.
		/// </summary>
		public int CreatePagination(T[] ItemArray)
		{
			// Null becomes an empty array, so ItemCount, PageCount and GetPage keep working
			// afterwards.
			_Items = ItemArray ?? new T[0];
			return PageCount;
		}

		public T[] GetPage(int Page)
		{
			// Pages are zero-based. For page 2 of 250 items at size 100, 200 items are skipped and
			// the last 50 are returned. A page past the end yields an empty array.
			return _Items.Skip(Page * _PageSize).Take(_PageSize).ToArray();
		}

		public T GetItem(int Page, int ItemIndex)
		{
			// ElementAtOrDefault returns default(T) when the index falls outside that page.
			return GetPage(Page).ElementAtOrDefault(ItemIndex);
		}
	}
}
