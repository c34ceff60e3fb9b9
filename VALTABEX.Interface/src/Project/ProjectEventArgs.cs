using System;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// Data returned as part of project event.<br />
    /// </summary>
    public class ProjectEventArgs : EventArgs
    {
        /// <summary>
        /// IProjectBase
        /// </summary>
        public readonly IProjectBase Item;

        /// <summary>
        /// IProjectBase[]
        /// </summary>
        public readonly IProjectBase[] Items;

        /// <summary>
        /// -1= Item is null.<br />
        /// 1= Item is not null.<br />
        /// <see cref="IProjectBase"/>
        /// </summary>
        public readonly Int32 ItemResult = -1;
        /// <summary>
        /// -1= Items is null.<br />
        /// >=0 = Length of Items.<br />
        /// <see cref="IProjectBase"/>
        /// </summary>
        public readonly Int32 ItmesResult = -1;
        /// <summary>
        /// This time tells when the event was defined. To measure true event time, read the EventTime on method result instead.<br />
        /// </summary>
        public readonly DateTime EventTime = DateTime.UtcNow;

        /// <summary>
        /// Default object
        /// </summary>
        public ProjectEventArgs()
        { }
        /// <summary>
        /// ItemResult becomes 1 only for a non-null Item. Items stays null and ItmesResult stays
        /// -1.
        /// </summary>
        public ProjectEventArgs(IProjectBase Item)
        {
            this.Item = Item;
            if (Item != null)
                this.ItemResult = 1;
        }
        /// <summary>
        /// ItmesResult takes the array length, so an empty array gives 0. Item stays null and
        /// ItemResult stays -1.
        /// </summary>
        public ProjectEventArgs(IProjectBase[] Items)
        {
            this.Items = Items;
            if (Items != null)
                this.ItmesResult = Items.Length;
        }
    }
}
