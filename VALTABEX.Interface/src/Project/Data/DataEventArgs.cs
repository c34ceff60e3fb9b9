using System;

namespace VALTABEX.Interface.Project.Data
{
	/// <summary>
	/// Carries the item or the items of an operation on Data; the other one stays null.
	/// </summary>
	public class DataEventArgs : EventArgs
	{
		public readonly IDataBase Item;
		public readonly IDataBase[] Items;

		public DataEventArgs(IDataBase Item)
		{
			this.Item = Item;
		}

		public DataEventArgs(IDataBase[] Items)
		{
			this.Items = Items;
		}
	}
}
