using System;

namespace VALTABEX.Interface.Project.Events
{
	/// <summary>
	/// Carries the item or the items of an operation on Events; the other one stays null.
	/// </summary>
	public class EventsEventArgs : EventArgs
	{
		public readonly IEventBase Item;
		public readonly IEventBase[] Items;

		public EventsEventArgs(IEventBase Item)
		{
			this.Item = Item;
		}

		public EventsEventArgs(IEventBase[] Items)
		{
			this.Items = Items;
		}
	}
}
