/*
 * Holds the request that ModifyMeasurementPoint receives, where an empty ID means create. Both
 * alarm borders start as NaN, which is written as an empty formula field, and AssignedDataPoints
 * starts as an empty list rather than null.
 */
using System.Collections.Generic;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.WebHelper
{
    public class MeasurmentPointConfiguration
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }

        public double AlarmBorderBussinesDay { get; set; }
        public double AlarmBorderWeekend { get; set; }

        public List<AssignedDataPoint> AssignedDataPoints { get; set; }

        public MeasurmentPointConfiguration()
        { 
            AssignedDataPoints = new List<AssignedDataPoint>();
            AlarmBorderBussinesDay = double.NaN;
            AlarmBorderWeekend = double.NaN;
        }
    }
}
