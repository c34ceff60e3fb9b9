/*
 * Packages a BACnet schedule's configuration into a serializable object, optionally with its
 * weekly or its exception schedule. The base constructor copies the shared settings and converts
 * the value table. The other two constructors chain to it and add one schedule each, so these
 * constructors never set both WeeklySchedule and ExceptionSchedule. The weekly constructor also
 * flattens all daily entries into one list tagged with their day index.
 */
using System;
using System.Collections.Generic;
using JsonNetWrapper;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.WebHelper
{
    using VALTABEX.Interface.Project.Configuration.Data.BACnet;

    [Serializable]
    public class BACnetSchedulerTransferObject
    {
        public string DatapointId { get; set; }

        public BACnetScheduleAppearance ScheduleAppearance { get; set; }

        public BACnetApplicationTagNumber NumericAppearanceDataType { get; set; }

        public bool AllowWriteNullValue { get; set; }

        public List<BACnetScheduleValueItemTransferObject> ValueTable { get; set; }

        public BACnetWeeklySchedule WeeklySchedule { get; set; }
        /// <summary>
        /// Set only by the weekly constructor and null otherwise.
        /// </summary>
        public List<AdvancedBacNetTimeValue> FullWeeklyScheduleValueItemList { get; set; }

        public BACnetExceptionSchedule ExceptionSchedule { get; set; }

        public BACnetSchedulerTransferObject(IBACnetSchedule configDp)
        {
            this.DatapointId = configDp.ID;
            this.ScheduleAppearance = configDp.ScheduleAppearance;
            this.AllowWriteNullValue = configDp.AllowWriteNullValue;
            // ValueTable is null when the configuration's value table is null, because
            // ToTransferObjectList returns null in that case.
            this.ValueTable = configDp.ValueTable.ToTransferObjectList();
            this.NumericAppearanceDataType = configDp.NumericAppearanceDataType;
        }

        public BACnetSchedulerTransferObject(IBACnetSchedule configDp, BACnetWeeklySchedule weeklySchedule) : this(configDp)
        {
            this.WeeklySchedule = weeklySchedule;
            this.FullWeeklyScheduleValueItemList = new List<AdvancedBacNetTimeValue>();

            // Walks the days in array order and their entries in stored order, copying each entry
            // with its day index. For example, two entries on day 0 and one on day 3 give a list
            // of three tagged 0, 0 and 3.
            for (int dayOfWeek = 0; dayOfWeek < this.WeeklySchedule.DailySchedules.Length; dayOfWeek++)
            {
                foreach (var bacnetTimeValue in this.WeeklySchedule.DailySchedules[dayOfWeek].TimeValues)
                {
                    this.FullWeeklyScheduleValueItemList.Add(new AdvancedBacNetTimeValue(bacnetTimeValue, dayOfWeek));
                }
            }
        }

        public BACnetSchedulerTransferObject(IBACnetSchedule configDp, BACnetExceptionSchedule exceptionSchedule) : this(configDp)
        {
            this.ExceptionSchedule = exceptionSchedule;
        }
    }
}
