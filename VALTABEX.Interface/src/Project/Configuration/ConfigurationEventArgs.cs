using System;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on Configuration; the other one stays null.
	/// </summary>
	public class ConfigurationEventArgs : EventArgs
	{
		public readonly IConfigurationBase Item;
		public readonly IConfigurationBase[] Items;

		public ConfigurationEventArgs(IConfigurationBase Item)
		{
			this.Item = Item;
		}

		public ConfigurationEventArgs(IConfigurationBase[] Items)
		{
			this.Items = Items;
		}
	}
}
