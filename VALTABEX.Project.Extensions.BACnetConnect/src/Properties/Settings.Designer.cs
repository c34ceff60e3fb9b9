namespace VALTABEX.Project.Extensions.BACnetConnect.Properties {

  [System.CodeDom.Compiler.GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
  internal sealed partial class Settings : System.Configuration.ApplicationSettingsBase {

    private static Settings defaultInstance = ((Settings)(System.Configuration.SettingsBase.Synchronized(new Settings())));

    public static Settings Default {
      get {
        return defaultInstance;
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("0")]
    public int HttpPort {
      get {
        return ((int)(this["HttpPort"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("bacnet2b-con")]
    public string VirtualPath {
      get {
        return ((string)(this["VirtualPath"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue(".\\www")]
    public string LocalResourcePath {
      get {
        return ((string)(this["LocalResourcePath"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("index.html")]
    public string DefaultFile {
      get {
        return ((string)(this["DefaultFile"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("de")]
    public string DefaultLanguage {
      get {
        return ((string)(this["DefaultLanguage"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("333119")]
    public int BACnetDeviceId {
      get {
        return ((int)(this["BACnetDeviceId"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("BACnet2B-CON Test")]
    public string BACnetDeviceName {
      get {
        return ((string)(this["BACnetDeviceName"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("192.168.2.119")]
    public string BACnetLocalIp {
      get {
        return ((string)(this["BACnetLocalIp"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("255.255.255.0")]
    public string BACnetSubnetMask {
      get {
        return ((string)(this["BACnetSubnetMask"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("47808")]
    public int BACnetPort {
      get {
        return ((int)(this["BACnetPort"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("1")]
    public int BACnetNetworkNumber {
      get {
        return ((int)(this["BACnetNetworkNumber"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("7")]
    public int BACnetTagAddressingScheme {
      get {
        return ((int)(this["BACnetTagAddressingScheme"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("16")]
    public int BACnetWritePriority {
      get {
        return ((int)(this["BACnetWritePriority"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("-1")]
    public int BACnetAcceptLowLimit {
      get {
        return ((int)(this["BACnetAcceptLowLimit"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("-1")]
    public int BACnetAcceptHighLimit {
      get {
        return ((int)(this["BACnetAcceptHighLimit"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("0-4194302")]
    public string BACnetAcceptRanges {
      get {
        return ((string)(this["BACnetAcceptRanges"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string BBMDLocations {
      get {
        return ((string)(this["BBMDLocations"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("0")]
    public int BBMDMaxForeignDevices {
      get {
        return ((int)(this["BBMDMaxForeignDevices"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("True")]
    public bool PersistSubscriptions {
      get {
        return ((bool)(this["PersistSubscriptions"]));
      }
    }

    [System.Configuration.UserScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string Subscriptions {
      get {
        return ((string)(this["Subscriptions"]));
      }
      set {
        this["Subscriptions"] = value;
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("192.168.2.119")]
    public string B2ValtabexLocalIp {
      get {
        return ((string)(this["B2ValtabexLocalIp"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("55501")]
    public int B2ValtabexLocalPort {
      get {
        return ((int)(this["B2ValtabexLocalPort"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("5")]
    public int NetworkAutoScanPeriod {
      get {
        return ((int)(this["NetworkAutoScanPeriod"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("0")]
    public int TimeSyncPeriod {
      get {
        return ((int)(this["TimeSyncPeriod"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("False")]
    public bool UnsubscribeOnShutdown {
      get {
        return ((bool)(this["UnsubscribeOnShutdown"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string NumberDecimalSeparator {
      get {
        return ((string)(this["NumberDecimalSeparator"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string BadValueReplacementString {
      get {
        return ((string)(this["BadValueReplacementString"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("1")]
    public int ValueDistribution {
      get {
        return ((int)(this["ValueDistribution"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("0")]
    public int LogLevel {
      get {
        return ((int)(this["LogLevel"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string LogFolder {
      get {
        return ((string)(this["LogFolder"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string SlowPollingProperties {
      get {
        return ((string)(this["SlowPollingProperties"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("300")]
    public int SlowPollingTime {
      get {
        return ((int)(this["SlowPollingTime"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("Property_doorAlarmState,Property_doorStatus,Property_enable,Property_eventState,Property_exceptionSchedule,Property_localDate,Property_localTime,Property_outOfService,Property_presentValue,Property_priorityArray,Property_recordCount,Property_statusFlags,Property_weeklySchedule")]
    public string FastPollingProperties {
      get {
        return ((string)(this["FastPollingProperties"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("15")]
    public int FastPollingTime {
      get {
        return ((int)(this["FastPollingTime"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("300")]
    public int ResubscriptionInterval {
      get {
        return ((int)(this["ResubscriptionInterval"]));
      }
    }

    [System.Configuration.UserScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string NotificationSubscriptions {
      get {
        return ((string)(this["NotificationSubscriptions"]));
      }
      set {
        this["NotificationSubscriptions"] = value;
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("True")]
    public bool UseJsonCompression {
      get {
        return ((bool)(this["UseJsonCompression"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("500")]
    public int BACnetReadDurability {
      get {
        return ((int)(this["BACnetReadDurability"]));
      }
    }

    [System.Configuration.UserScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("")]
    public string InternalObjects {
      get {
        return ((string)(this["InternalObjects"]));
      }
      set {
        this["InternalObjects"] = value;
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("False")]
    public bool AdvancedMenu {
      get {
        return ((bool)(this["AdvancedMenu"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("admin")]
    public string User {
      get {
        return ((string)(this["User"]));
      }
    }

    [System.Configuration.ApplicationScopedSetting]
    [System.Diagnostics.DebuggerNonUserCode]
    [System.Configuration.DefaultSettingValue("admin")]
    public string Pass {
      get {
        return ((string)(this["Pass"]));
      }
    }
  }
}
