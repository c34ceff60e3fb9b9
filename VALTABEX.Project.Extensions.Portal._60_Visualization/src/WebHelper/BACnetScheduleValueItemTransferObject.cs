/*
 * Holds a serializable copy of one schedule value-table entry. Its data type, text and value are
 * taken from the configuration interface, so the entry can be serialized without that interface
 * object.
 */
namespace VALTABEX.Project.Extensions.Portal._60_Visualization.WebHelper
{
    using VALTABEX.Interface.Project.Configuration.Data.BACnet;
    using System;

    [Serializable]
    public class BACnetScheduleValueItemTransferObject
    {
        public BACnetApplicationTagNumber DataType { get; set; }
        public string Text { get; set; }
        public object Value { get; set; }

        public BACnetScheduleValueItemTransferObject(IBACnetScheduleValueItem valueItem)
        {
            this.DataType = valueItem.DataType;
            this.Text = valueItem.Text;
            this.Value = valueItem.Value;
        }
    }
}
