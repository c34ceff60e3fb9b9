using System;
using System.Collections.Generic;
using BPMI = VALTABEX.Interface.Project;

namespace VALTABEX.Project.Extensions.Portal._00_Core.Web
{
    /// <summary>
    /// Object carrier as used to serialize an ILiveDataPoint for transmission
    /// </summary>
    public class LiveDataPointCarrier
    {
        /// <summary>
        /// Gets or Sets the ID property
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// Gets or Sets the DbCycleSync property
        /// </summary>
        public double DBCycleSync { get; set; }
        /// <summary>
        /// Gets or Sets the DbNextCycle property
        /// </summary>
        public double DBNextCycle { get; set; }
        /// <summary>
        /// Gets or Sets the Formula property
        /// </summary>
        public string Formula { get; set; }
        /// <summary>
        /// Gets or Sets the LastHistVal property
        /// </summary>
        public string LastHistVal { get; set; }
        /// <summary>
        /// Gets or Sets the LastVal property
        /// </summary>
        public string LastVal { get; set; }
        /// <summary>
        /// Gets or Sets the LegacyIndex property
        /// </summary>
        public int LegacyIndex { get; set; }
        /// <summary>
        /// Gets or Sets the OpcTag property
        /// </summary>
        public string OPCTag { get; set; }
        /// <summary>
        /// Gets or Sets the OutOfRangeAlarm property
        /// </summary>
        public bool OutOfRangeA { get; set; }
        /// <summary>
        /// Gets or Sets the OutOfRangeMeasureTran property
        /// </summary>
        public bool OutOfRangeM { get; set; }
        /// <summary>
        /// Gets or Sets the Quality property
        /// </summary>
        public int Quality { get; set; }
        /// <summary>
        /// Gets or Sets the SyncValues property
        /// </summary>
        public bool SyncValues { get; set; }
        /// <summary>
        /// Gets or Sets the Timestamp property
        /// </summary>
        public double Timestamp { get; set; }
        /// <summary>
        /// Gets or Sets the ValueBool property
        /// </summary>
        public bool ValueBool { get; set; }
        /// <summary>
        /// Gets or Sets the ValueDouble property
        /// </summary>
        public double ValueDouble { get; set; }
        /// <summary>
        /// Gets or Sets the ValueState property
        /// </summary>
        public BPMI.Data.Live.DataPointValueState ValueState { get; set; }
        /// <summary>
        /// Gets or Sets the ValueString property
        /// </summary>
        public string ValueString { get; set; }
        /// <summary>
        /// Gets or Sets the ValueUse property
        /// </summary>
        public BPMI.Data.Live.DataPointUseType ValueUse { get; set; }
        /// <summary>
        /// Gets or Sets the ChangedProperties property
        /// </summary>
        public IEnumerable<string> ChangedProperties { get; set; }
    }
}
