/*
 * Defines the configuration of a single data point and its enums: where its value comes from (OPC,
 * virtual, network, XML, BACnet, complex or Modbus), how it is typed and used, and a long list of
 * alarm, message, timer, history and database settings. These settings are held both as plain
 * fields and as setting objects. Beyond its properties, a point can copy itself, create a live
 * data point while drawing on license credits passed by reference, and count the credits it uses.
 */
using System;
using VALTABEX.Interface.Internal.DataHandling;
using VALTABEX.Interface.Project.Configuration.Data.Settings;
using VALTABEX.Interface.Project.Data.Live;

namespace VALTABEX.Interface.Project.Configuration.Data
{
    /// <summary>
    /// These are bit flags, so uses can be combined: dutBool | dutDouble is 6, and dutNone (0) has
    /// no bit set.
    /// </summary>
    [Flags]
    public enum DataPointUseType
    {
        dutNone = 0,
        dutAny = 1,
        dutBool = 2,
        dutDouble = 4,
        dutString = 8,
    };

    public enum DataExecutionType
    {
        detAny = 0,
        detOPC,
        detVirtual,
    }

    public enum DataPointObjectType
    {
        dotOPC = 0,
        dotVirtual,
        dotNetwork,
        dotXML,
        dotBACnet,
        dotComplex,
        dotModbus,
        /// <summary>
        /// Several names share values: BACnetObject and BACnetFolder are both dotBACnet (4), and
        /// Aggregate and COMPLEX are both dotComplex (5), so a switch may hold only one case for
        /// each. BACnetPersistentSubscribedDevice is set to 7, the next value after dotModbus (6).
        /// </summary>
        BACnetObject = dotBACnet,
        BACnetFolder = dotBACnet,
        Aggregate = dotComplex,
        COMPLEX = dotComplex,
        BACnetPersistentSubscribedDevice = 7,
    }

    /// <summary>
    /// The kind of value a data point's DataType number stands for; 0 is not set.
    /// </summary>
    public enum DataPointDataType
    {
        Boolean = 1,
        Integer = 2,
        Float = 3,
        String = 4,
    }

    /// <summary>
    /// Defines an interface to handle configuration items
    /// </summary>
    public interface IConfigurationDataPoint : IConfigurationBase, IDataStringHandlerSingleOfIConfigurationDataPoint, IDataHandlingCore 
    {
        void AdoptIDfromOPCTag();

        void WriteDataToDll();

        DataPointUseType ValueUse { get; set; }
        bool SyncValues { get; set; }
        int LegacyIndex { get; set; }
        DataExecutionType ExecutionType { get; set; }
        string ServerLocation { get; set; }
        string OPCTag { get; set; }
        string SymbolicName { get; set; }
        string Description { get; set; }
        string InitWriteValue { get; set; }
        string IPAddresses { get; set; }
        string Item { get; set; }
        string HASelection { get; set; }
        int Init { get; set; }
        /// <summary>
        /// Stored as a plain int rather than as DataPointDataType, so the type does not reject
        /// values outside 1 to 4, including 0.
        /// </summary>
        int DataType { get; set; }
        string Formula { get; set; }
        int InitRate { get; set; }
        int Access { get; set; }
        DataPointObjectType ObjectType { get; set; }
        bool AlarmHandler { get; set; }

        /// <summary>
        /// VI/Devices to react on alarm
        /// </summary>
        string AlarmVI_Name { get; set; }
        int AlarmPrio { get; set; }
        double AlarmRangeMax { get; set; }
        double AlarmRangeMin { get; set; }
        int AlarmType { get; set; }
        int AlarmDelay { get; set; }
        bool AlarmManagement { get; set; }
        bool AlarmWithObject { get; set; }
        bool AlarmHA { get; set; }
        int AlarmCheckObject { get; set; }
        int Time1KSV { get; set; }
        int Time2KSV { get; set; }
        string AlarmDesc { get; set; }

        bool MessageHandler { get; set; }
        bool MessageLogic { get; set; }

        bool Timer { get; set; }
        bool EnergyManager { get; set; }
        bool Detective { get; set; }
        bool History { get; set; }
        double HistMinOffset { get; set; }
        double HistOffsetPercent { get; set; }
        int DBCycle { get; set; }
        int DBCycleSync { get; set; }
        double ValOffsetPercent { get; set; }
        double ValOffsetAbsolute { get; set; }
        int DBDepth { get; set; }
        int DBDepthDays { get; set; }
        int HistType { get; set; }
        int HistTypeCycle { get; set; }
        int ServerIndex { get; set; }
        bool AlarmDelayState { get; set; }
        int Appearance { get; set; }
        bool KSV { get; set; }
        int DBValueSaveMode { get; set; }
        string[] Facilities { get; set; }
        int LicenseCredits { get; set; }
        IAlarmSetting AlarmSetting { get; set; }
        IMeasurementSetting MeasurementSetting { get; set; }
        string Unit { get; set; }
        bool NetworkDataPoint { get; set; }
        string NetworkLocation { get; set; }
        bool ReadOnly { get; set; }
        IHistorySetting HistorySetting { get; set; }
        string FurtherDescription { get; set; }
        IConfigurationDataPoint CreateCopy();
        /// <summary>
        /// RemainingLicenseCredits is passed by ref, so the call can change the caller's remaining
        /// credit balance while it builds the live point.
        /// </summary>
        ILiveDataPoint CreateLiveDataPoint(ref int RemainingLicenseCredits);
        /// <summary>
        /// ActiveOnly narrows which credits are counted; the collection has a matching overload
        /// that counts across an array of points.
        /// </summary>
        int CountLicenseCreditsUsed(bool ActiveOnly);
        void UpdateHistoryDatabaseID();
    }
}
