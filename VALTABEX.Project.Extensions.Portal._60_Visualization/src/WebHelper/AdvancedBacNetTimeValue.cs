/*
 * Extends a BACnet time-value entry with the index of the day it belongs to, so a whole week's
 * entries fit in one flat list.
 */
using JsonNetWrapper;
using System;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.WebHelper
{
    [Serializable]
    public class AdvancedBacNetTimeValue : BACnetTimeValue
    {
        public AdvancedBacNetTimeValue(BACnetTimeValue other)
        {
            // Copies each base field from the source. With this constructor, DayOfWeek stays 0.
            base.DataType = other.DataType;
            base.Hour = other.Hour;
            base.Minute = other.Minute;
            base.Second = other.Second;
            base.Value = other.Value;
        }

        public AdvancedBacNetTimeValue(BACnetTimeValue other, int dayOfWeek) : this(other)
        {
            DayOfWeek = dayOfWeek;
        }

        public int DayOfWeek { get; set; }
    }
}
