/*
 * Holds the live state of one data point in a partial class implementing ILiveDataPoint: its
 * values, timestamps, quality and range flags, plus identity and configuration fields. Every
 * member is an auto-property with no logic, so callers set and read each field directly. The only
 * work done here is giving each new instance its own identifier.
 */
using VALTABEX.Interface;
using VALTABEX.Interface.Project.Configuration.Data;
using VALTABEX.Interface.Project.Data;
using VALTABEX.Interface.Project.Data.Live;
using System;
using DataExecutionType = VALTABEX.Interface.Project.Data.DataExecutionType;
using DataPointUseType = VALTABEX.Interface.Project.Data.Live.DataPointUseType;

namespace VALTABEX.Project.Data.Live
{
    public partial class HistoryRecord : ILiveDataPoint
    {
        public HistoryRecord()
        {
            // Guid.NewGuid gives each instance a distinct ID string, but the setter stays public,
            // so a later assignment replaces it.
            ID = Guid.NewGuid().ToString();
        }

        public double DBCycleSync { get; set; }
        public double DBNextCycle { get; set; }
        public string Formula { get; set; }
        public string LastHistVal { get; set; }
        public string LastVal { get; set; }
        public int LegacyIndex { get; set; }
        public string OPCTag { get; set; }
        public bool OutOfRangeA { get; set; }
        public bool OutOfRangeM { get; set; }
        public int Quality { get; set; }
        public bool SyncValues { get; set; }
        public double Timestamp { get; set; }
        public bool ValueBool { get; set; }
        public double ValueDouble { get; set; }
        public DataPointValueState ValueState { get; set; }
        public string ValueString { get; set; }
        public DataPointUseType ValueUse { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns it.
        /// </summary>
        public IConfigurationDataPoint ConfigReference { get; set; }

        public bool Active { get; set; }
        public DataExecutionType ExecutionType { get; set; }
        public string Name { get; set; }
        public string ServerLocation { get; set; }
        public string AssemblyInfo { get; set; }
        public DateTime CreationTime { get; set; }
        public string ID { get; set; }
        public int DataType { get; set; }

        #region IBCONObject
        public event VALTABEXError OnError;
        #endregion
    }
}
