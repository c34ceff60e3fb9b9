/*
 * Describes one entry of a measurement point's AssignedDataPoints list, which is stored in the
 * JSON file. Each entry holds a data point ID, an add or subtract operator, a scale, an adjustment
 * value with its own operator, and a list position. Unknown = 0 is the default value of both
 * enums.
 */
using System;
using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration.WebHelper
{
    [Serializable]
    public class AssignedDataPoint
    {
        public enum AssigningOperator 
        { 
            Unknown = 0, 
            Add = 1, 
            Subtract = 2, 
        }
        public enum ValueAdjustementOperator 
        { 
            Unknown = 0, 
            Add = 1, 
            Subtract = 2, 
            Multiply = 3, 
            Divide = 4 
        }

        public string DatapointId { get; set; }
        public AssigningOperator Operator { get; set; }

        public double Scale { get; set; }
        
        public ValueAdjustementOperator ValueAdjustmentOperator { get; set; }
        public double ValueAdjustment { get; set; }
        public int ListPosition { get; set; }
    }
}
