using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
using VALTABEX.Project.Extensions.BACnetConnect.Properties;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using static VALTABEX.Project.Extensions.Connectivity.DAE.Tools;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace VALTABEX.Project.Extensions.BACnetConnect
{
    /// <summary>
    /// Hält die für die Erweiterung relevanten Einstellungsdaten (geladen aus ".config")
    /// </summary>
    public class ExtensionSettings
    {
        /// <summary>
        /// Port des lokalen HTTP-Servers (gemäß .config)
        /// </summary>
        /// <remarks>
        /// (Default: 0) 
        /// </remarks>
        public int HttpPort { get; set; }

        /// <summary>
        /// Virtueller Pfad zum lokalen HTTP-Server (gemäß .config)
        /// </summary>
        public string VirtualPath { get; set; }

        /// <summary>
        /// Lokaler Pfadname der auszuliefernden Dateien
        /// </summary>
        public string LocalResourcePath { get; set; }

        /// <summary>
        /// Name der Default-Datei der WebApp
        /// </summary>
        public string DefaultFile { get; set; }

        /// <summary>
        /// Sprachkennung bei komfortvollerem Sprachmanagement (gemäß .config)
        /// </summary>
        public string DefaultLanguage { get; set; }

        /// <summary>
        /// BACnetDeviceId des Konnektors (Default, gemäß .config)
        /// <remarks>
        /// Kann über die WebApp bzw. über die Erweiterung ("INI") noch geändert werden.
        /// </remarks>
        /// </summary>
        public int BACnetDeviceId { get; set; }

        /// <summary>
        /// BACnetDeviceName des Konnektors (Default, gemäß .config)
        /// </summary>
        public string BACnetDeviceName { get; set; }

        /// <summary>
        /// Bei mehreren Netzwerkadaptern muss auf einen (mehr oder weniger) beschränkt werden können (gemäß .config)
        /// </summary>
        public string BACnetLocalIp { get; set; }

        /// <summary>
        /// Subnetzmasked z.B. "255.255.255.0" (gemäß .config)
        /// </summary>
        public string BACnetSubnetMask { get; set; }

        /// <summary>
        /// BACnet-Port, auf dem gehört wird (gemäß .config)
        /// </summary>
        public int BACnetPort { get; set; }

        /// <summary>
        /// BACnetNetworkNumber des Konnektors (Ethernet) (gemäß .config)
        /// </summary>
        public int BACnetNetworkNumber { get; set; }

        /// <summary>
        /// Alte (WebAccess) oder neue (Niagara N4) Adressierung (gemäß .config)
        /// </summary>
        public BACnetTagAddressingSchemes BACnetTagAddressingScheme { get; set; }

        /// <summary>
        /// Default BACnet-Schreibpriorität für Konnektorobjeke (gemäß .config)
        /// </summary>
        public int BACnetWritePriority { get; set; }

        /// <summary>
        /// Winkel Unter-/Überschreitung zur Erkennung von Suchresultaten/Objekten in fernen Geräten (gemäß .config)
        /// <remarks>
        /// Mit -/+1 wird immer nur das OnlyLocalNetwork gesucht, so dass es unwahrscheinlich ist, ferne Objekte zu finden.
        /// Mit -1/ -1 werden alle Objekte akzeptiert, auch wenn sie in fremden Netzwerken liegen.
        /// SONST: Diese Angaben entscheiden, was an Objekten im akzeptiert wird / in der KategorieFazade sichtbar ist:
        /// [Deviceadr.Net/Deviceadr] [Objektname]    z.B.
        ///    "Device65000.1/65001.201 AI201 FerneFühlertemperetur201"
        /// Default: "-1/-1"
        /// </remarks>
        /// </summary>
        public int BACnetAcceptLowLimit { get; set; }

        /// <summary>
        /// s.a. BACnetAcceptLowLimit
        /// </summary>
        public int BACnetAcceptHighLimit { get; set; }

        /// <summary>
        /// Mit "AcceptRange.All" alles annehmen (unabhängig von acceptLowLimit/ acceptHighLimit) oder mit
        ///    "AcceptRange.OnlyLocalNetwork" nach Adressen filtern.
        /// </summary>
        public string BACnetAcceptRanges { get; set; }

        /// <summary>
        /// BBMD-Partner für Netzkommunikation im strukturierten Netz (Format: "<BBMD_IP>:<BBMD_#/BACportPort>")
        /// Falls das Applikationsnetz nicht "abgelinkt ist", ansonsten: leeres Array.
        /// </summary>
        /// <remarks>
        /// Info zu BBMD: https://bacnetinternational.org/joomla/index.php/white-papers-2/84-bbmds-that-make-sense?highlight=WyJiYm1kIl0=
        /// Erklärung:
        /// Der BBMD ist relevant, wenn ein "#" angegeben wurde, der eine "andere" Port-ID ergäbe, als sie tatsächlich
        /// verwendet wird. In diesem Fall ist nämlich klar, dass MIT sehr grosser Wahrscheinlichkeit Subnetze "entfernt"
        /// umgesetzt wurden, d.h. Ethernet-Ports als via BACnet/BBMD zu transportierende Strecken behandelt wurden.
        /// BBMDs fragen dann alle Partner vor Weiterleitung von lokalen Broadcasts ab ("Baumstruktur").
        /// </remarks>
        public string[] BBMDLocations { get; set; }

        /// <summary>
        /// Maximale Anzahl an BBMD-Mitgliedern im BBMD-Cluster (gemäß .config)
        /// </summary>
        public int BBMDMaxForeignDevices { get; set; }

        /// <summary>
        /// Falls "true" bleiben Subscriptions (BACnet-COV) bei Abbruch der Lizenz im Projekt eingetragen (Default) (gemäß .config)
        /// </summary>
        public bool PersistSubscriptions { get; set; }

        /// <summary>
        /// Konnektor spricht mit anderen B2ValtaBex-Instanzen. Für den Multiserverbetrieb. (gemäß .config)
        /// </summary>
        public string B2ValtabexLocalIp { get; set; }

        /// <summary>
        /// B2ValtaBex-Port im Multiserverbetrieb. Requests kommen an "<B2ValtabexLocalIp>:<B2ValtabexLocalPort>/<Port/propGroupName>/<Methode>" (gemäß .config)
        /// </summary>
        public int B2ValtabexLocalPort { get; set; }

        /// <summary>
        /// WhoIs-Wiederholung nach 0..n min (5 ist Default), bei 0 nur Administrator-Trigger (vgl. WhoIs ohne "all"-Parameter) (gemäß .config)
        /// </summary>
        public int NetworkAutoScanPeriod { get; set; }

        /// <summary>
        /// GlobalBroadcast im ApplicationNetwork bzw. suche der Zeitserver im Netzwerk (0..n min) (gemäß .config)
        ///  0  = Zeitserversuche in diesem BAC-Netzwerk nie (Default)
        /// 15  = nach 15 min im ApplicationNetwork suchen
        /// </summary>
        public int TimeSyncPeriod { get; set; }

        /// <summary>
        /// Abmelden aller Subscriptions beim Herunterfahren (Default: false) (gemäß .config)
        /// </summary>
        public bool UnsubscribeOnShutdown { get; set; }

        /// <summary>
        /// Separator im String Value (Default: leer, d.h. Separator der aktuellen Kultur) (gemäß .config)
        /// </summary>
        public string NumberDecimalSeparator { get; set; }

        /// <summary>
        /// Falls Dezimaltrennzeichen vom Fernsystem nicht akzeptiert wird (Default: kein Ersatz) (gemäß .config)
        /// </summary>
        public string BadValueReplacementString { get; set; }

        /// <summary>
        /// Art der Datenabholung in Abhängigkeit der Änderungshäufigkeit im 
        /// (Erklärung s.a. Online-Hilfe DAE) (gemäß .config)
        /// </summary>
        public ValueDistributionKind ValueDistribution { get; set; }

        /// <summary>
        /// Log-Level (Ausgabe einer Abrufhistorie zu Diagnosezwecken; gemäß .config)
        /// "Information", "Warning", "Error", "None";   Default: "None"
        /// </summary>
        public LogLevels LogLevel { get; set; }

        /// <summary>
        /// Ordner für .txt- BACnetRequest/-Response-Log-Dateien. (gemäß .config)
        /// Wenn "" oder null ist werden die Logs im Temp-Ordner gesammelt, sonst in dem angegebenen.
        /// </summary>
        public string LogFolder { get; set; }

        /// <summary>
        /// Langsam-Langsam-Kategorie in der WebApp/790-X (Default: leer) (gemäß .config)
        /// </summary>
        public string[] SlowPollingProperties { get; set; }

        /// <summary>
        /// Zeitfenster der Langsam-Langsam-Kategorie in der WebApp/ 790-X (min. 60s) (Default: 300) (gemäß .config)
        /// </summary>
        public int SlowPollingTime
        {
            get
            {
                return _SlowPollingTime;
            }
            set
            {
                // Math.Max enforces the 60-second floor, including for zero and negative values:
                // 45 becomes 60, -1 becomes 60, and 120 stays 120.
                _SlowPollingTime = Math.Max(value, 60);
            }
        }
        /// <summary>
        /// The only constructor always assigns SlowPollingTime, so this initial value is replaced
        /// on every construction. It mirrors the documented default of 300.
        /// </summary>
        private int _SlowPollingTime = 300;

        /// <summary>
        /// Langsam-Schnelll-Kategorie in der WebApp/ 790-X.   Default:  "Property_doorAlarmState,Property_doorStatus,Property_enable,Property_eventState,Property_exceptionSchedule,Property_localDate,Property_localTime,Property_outOfService,Property_presentValue,Property_priorityArray,Property_recordCount,Property_statusFlags,Property_weeklySchedule"
        /// </summary>
        public string[] FastPollingProperties { get; set; }

        /// <summary>
        /// Zeitfenster der Langsam-Schnell-Kategorie in der WebApp/ 790-X (min. 5s) (Default: 15) (gemäß .config)
        /// </summary>
        public int FastPollingTime
        {
            get
            {
                return _FastPollingTime;
            }
            set
            {
                // Math.Max enforces the 5-second floor: 3 becomes 5, 0 becomes 5, and 15 stays 15.
                _FastPollingTime = Math.Max(value, 5);
            }
        }
        /// <summary>
        /// The constructor always overwrites this value. 15 matches the default used when loading.
        /// </summary>
        private int _FastPollingTime = 15;

        /// <summary>
        /// Intervall für die erneute Subscription in s (gemäß .config)
        /// </summary>
        public int ResubscriptionInterval { get; set; }

        /// <summary>
        /// Modus für Datenübertragung (gemäß .config)
        /// </summary>
        public bool UseJsonCompression { get; set; }

        /// <summary>
        /// BACnet-Standard-Timeouts (gemäß .config)
        /// </summary>
        public int BACnetReadDurability { get; set; }

        /// <summary>
        /// Nimmt die erweiterten Menüpunkte auf, was der Administration bzw. der 
        /// Fehleranalyse dient. (Default: "false") (gemäß .config)
        /// </summary>
        public bool AdvancedMenu { get; set; }

        /// <summary>
        /// WebApp-Nutzername (gemäß .config)
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// WebApp-Passwort (gemäß .config)
        /// </summary>
        public string Pass { get; set; }

        public ExtensionSettings(int httpPort,
                                              string virtualPath,
                                              string localResourcePath,
                                              string defaultFile,
                                              string defaultLanguage,
                                              int bacNetDeviceId,
                                              string bacNetDeviceName,
                                              string bacNetLocalIp,
                                              string bacNetSubnetMask,
                                              int bacNetPort,
                                              int bacNetNetworkNumber,
                                              BACnetTagAddressingSchemes bacNetTagAddressingScheme,
                                              int bacNetWritePriority,
                                              int bacNetAcceptLowLimit,
                                              int bacNetAcceptHighLimit,
                                              string bacNetAcceptRanges,
                                              string[] bbmdLocations,
                                              int bbmdMaxForeignDevices,
                                              bool persistSubscriptions,
                                              string b2ValtabexLocalIp,
                                              int b2ValtabexLocalPort,
                                              int networkAutoScanPeriod,
                                              int timeSyncPeriod,
                                              bool unsubscribeOnShutdown,
                                              string numberDecimalSeparator,
                                              string badValueReplacementString,
                                              ValueDistributionKind valueDistribution,
                                              LogLevels logLevel,
                                              string logFolder, 
                                              string[] slowPollingProperties,
                                              int slowPollingTime,
                                              string[] fastPollingProperties,
                                              int fastPollingTime,
                                              int resubscriptionInterval,
                                              bool useJsonCompression,
                                              int bacNetReadDurability,
                                              bool advancedMenu,
                                              string user,
                                              string pass)
        {
            // Assignments go through the property setters, so SlowPollingTime and FastPollingTime
            // are clamped here too: a slowPollingTime of 30 becomes 60, and a fastPollingTime of 2
            // becomes 5. The arrays are stored as passed, not copied.
            HttpPort = httpPort;
            VirtualPath = virtualPath;
            LocalResourcePath = localResourcePath;
            DefaultFile = defaultFile;
            DefaultLanguage = defaultLanguage;
            BACnetDeviceId = bacNetDeviceId;
            BACnetDeviceName = bacNetDeviceName;
            BACnetLocalIp = bacNetLocalIp;
            BACnetSubnetMask = bacNetSubnetMask;
            BACnetPort = bacNetPort;
            BACnetNetworkNumber = bacNetNetworkNumber;
            BACnetTagAddressingScheme = bacNetTagAddressingScheme;
            BACnetWritePriority = bacNetWritePriority;
            BACnetAcceptLowLimit = bacNetAcceptLowLimit;
            BACnetAcceptHighLimit = bacNetAcceptHighLimit;
            BACnetAcceptRanges = bacNetAcceptRanges;
            BBMDLocations = bbmdLocations;
            BBMDMaxForeignDevices = bbmdMaxForeignDevices;
            PersistSubscriptions = persistSubscriptions;
            B2ValtabexLocalIp = b2ValtabexLocalIp;
            B2ValtabexLocalPort = b2ValtabexLocalPort;
            NetworkAutoScanPeriod = networkAutoScanPeriod;
            TimeSyncPeriod = timeSyncPeriod;
            UnsubscribeOnShutdown = unsubscribeOnShutdown;
            NumberDecimalSeparator = numberDecimalSeparator;
            BadValueReplacementString = badValueReplacementString;
            ValueDistribution = valueDistribution;
            LogLevel = logLevel;
            LogFolder = logFolder;
            // The caller's array is kept by reference; later changes to its elements are visible
            // through this property.
            SlowPollingProperties = slowPollingProperties;
            SlowPollingTime = slowPollingTime;
            FastPollingProperties = fastPollingProperties;
            FastPollingTime = fastPollingTime;
            ResubscriptionInterval = resubscriptionInterval;
            UseJsonCompression = useJsonCompression;
            BACnetReadDurability = bacNetReadDurability;
            AdvancedMenu = advancedMenu;
            User = user;
            Pass = pass;
        }

        /// <summary>
        /// Erstellt ein ExtensionSettings-Objekt anhand der entsprechenden Properties im ".config"-Datei
        /// </summary>
        /// <remarks>
        /// Entnimmt die Daten aus der Property-Klasse, die beim Deployment
        /// von VS aus der ".config"-Datei erstellt wird, wenn man bei den Property-Einstellungen aktiv
        /// den "generate..."-Schalter anklickt.
        /// </remarks>
        /// <returns></returns>
        public static ExtensionSettings BuildFromConfig()
        {
            // Each setting name is paired with a default literal. The same literals are repeated
            // in LoadFromFile and in the property remarks. Change them together, or a missing
            // entry will give different values depending on which path loaded it.
            int httpPort = Settings.Default.ReadNumber(nameof(HttpPort), 0);

            string virtualPath = Settings.Default.ReadString(nameof(VirtualPath), "bacnet2b-con");

            string localResourcePath = Settings.Default.ReadString(nameof(LocalResourcePath), @".\www");

            string defaultFile = Settings.Default.ReadString(nameof(DefaultFile), "index.html");

            string defaultLanguage = Settings.Default.ReadString(nameof(DefaultLanguage), "de");

            int bacNetDeviceId = Settings.Default.ReadNumber(nameof(BACnetDeviceId), 333333);

            string bacNetDeviceName = Settings.Default.ReadString(nameof(BACnetDeviceName), "BACnet2B-CON");

            string bacNetLocalIp = Settings.Default.ReadString(nameof(BACnetLocalIp), string.Empty);

            string bacNetSubnetMask = Settings.Default.ReadString(nameof(BACnetSubnetMask), "255.255.255.0");

            // 47808 is the standard BACnet/IP UDP port.
            int bacNetPort = Settings.Default.ReadNumber(nameof(BACnetPort), 47808);

            int bacNetNetworkNumber = Settings.Default.ReadNumber(nameof(BACnetNetworkNumber), 1);

            // Enum settings are read as int and cast in the constructor call below, without a
            // range check.
            int bacNetTagAddressingScheme = Settings.Default.ReadNumber(nameof(BACnetTagAddressingScheme), (int)BACnetTagAddressingSchemes.NiagaraN4);

            // BACnet command priorities run from 1 (highest) to 16 (lowest), so 16 is the lowest.
            int bacNetWritePriority = Settings.Default.ReadNumber(nameof(BACnetWritePriority), 16);

            // Both limits default to -1, which according to the property remarks accepts all
            // objects, including those in other networks.
            int bacNetAcceptLowLimit = Settings.Default.ReadNumber(nameof(BACnetAcceptLowLimit), -1);

            int bacNetAcceptHighLimit = Settings.Default.ReadNumber(nameof(BACnetAcceptHighLimit), -1);

            string bacNetAcceptRanges = Settings.Default.ReadString(nameof(BACnetAcceptRanges), AcceptRange.All);

            string bbmdLocations = Settings.Default.ReadString(nameof(BBMDLocations), string.Empty);

            // Split(',') on an empty string yields { "" }, so without a configured value
            // BBMDLocations holds one empty entry, not zero.
            string[] bbmdLocationsParts = bbmdLocations.Split(',');

            int bbmdMaxForeignDevices = Settings.Default.ReadNumber(nameof(BBMDMaxForeignDevices), 0);

            bool persistSubscriptions = Settings.Default.ReadBool(nameof(PersistSubscriptions), true);

            string b2ValtabexLocalIp = Settings.Default.ReadString(nameof(B2ValtabexLocalIp), string.Empty);

            int b2ValtabexLocalPort = Settings.Default.ReadNumber(nameof(B2ValtabexLocalPort), 55501);

            // This is in minutes according to the property remarks; 0 leaves scanning to the
            // administrator trigger.
            int networkAutoScanPeriod = Settings.Default.ReadNumber(nameof(NetworkAutoScanPeriod), 5);

            // 0 means time servers are never searched for, according to the property remarks.
            int timeSyncPeriod = Settings.Default.ReadNumber(nameof(TimeSyncPeriod), 0);

            bool unsubscribeOnShutdown = Settings.Default.ReadBool(nameof(UnsubscribeOnShutdown), false);

            string numberDecimalSeparator = Settings.Default.ReadString(nameof(NumberDecimalSeparator), string.Empty);

            string badValueReplacementString = Settings.Default.ReadString(nameof(BadValueReplacementString), string.Empty);

            int valueDistribution = Settings.Default.ReadNumber(nameof(ValueDistribution), (int)ValueDistributionKind.Accelerated);

            int logLevel = Settings.Default.ReadNumber(nameof(LogLevel), (int)LogLevels.None);

            string logFolder = Settings.Default.ReadString(nameof(LogFolder), string.Empty);

            string slowPollingProperties = Settings.Default.ReadString(nameof(SlowPollingProperties), string.Empty);

            // An empty value gives { "" } here as well, not an empty array.
            string[] slowPollingPropertiesParts = slowPollingProperties.Split(',');

            // Values below 60 passed here are raised to 60 by the setter in the constructor.
            int slowPollingTime = Settings.Default.ReadNumber(nameof(SlowPollingTime), 300);

            string fastPollingProperties = Settings.Default.ReadString(nameof(FastPollingProperties),
                                                                    "Property_doorAlarmState,Property_doorStatus,Property_enable,Property_eventState,Property_exceptionSchedule,Property_localDate,Property_localTime,Property_outOfService,Property_presentValue,Property_priorityArray,Property_recordCount,Property_statusFlags,Property_weeklySchedule");

            // The default list has 13 comma-separated names, so it splits into 13 entries.
            string[] fastPollingPropertiesParts = fastPollingProperties.Split(',');

            // Values below 5 passed here are raised to 5 by the setter in the constructor.
            int fastPollingTime = Settings.Default.ReadNumber(nameof(FastPollingTime), 15);

            // According to the property remarks this is in seconds, so 600 means resubscribing
            // every 10 minutes.
            int resubscriptionInterval = Settings.Default.ReadNumber(nameof(ResubscriptionInterval), 600);

            bool useJsonCompression = Settings.Default.ReadBool(nameof(UseJsonCompression), true);

            int bacNetReadDurability = Settings.Default.ReadNumber(nameof(BACnetReadDurability), 500);

            bool advancedMenu = Settings.Default.ReadBool(nameof(AdvancedMenu), false);

            string user = Settings.Default.ReadString(nameof(User), "admin");

            string pass = Settings.Default.ReadString(nameof(Pass), "admin");

            // The parameter order must match the constructor exactly. Many neighbouring parameters
            // share a type, so a swap compiles without error.
            ExtensionSettings extensionSettings = new ExtensionSettings(httpPort,
                                                                                                          virtualPath,
                                                                                                          localResourcePath,
                                                                                                          defaultFile,
                                                                                                          defaultLanguage,
                                                                                                          bacNetDeviceId,
                                                                                                          bacNetDeviceName,
                                                                                                          bacNetLocalIp,
                                                                                                          bacNetSubnetMask,
                                                                                                          bacNetPort,
                                                                                                          bacNetNetworkNumber,
                                                                                                          (BACnetTagAddressingSchemes)bacNetTagAddressingScheme,
                                                                                                          bacNetWritePriority,
                                                                                                          bacNetAcceptLowLimit,
                                                                                                          bacNetAcceptHighLimit,
                                                                                                          bacNetAcceptRanges,
                                                                                                          bbmdLocationsParts,
                                                                                                          bbmdMaxForeignDevices,
                                                                                                          persistSubscriptions,
                                                                                                          b2ValtabexLocalIp,
                                                                                                          b2ValtabexLocalPort,
                                                                                                          networkAutoScanPeriod,
                                                                                                          timeSyncPeriod,
                                                                                                          unsubscribeOnShutdown,
                                                                                                          numberDecimalSeparator,
                                                                                                          badValueReplacementString,
                                                                                                          (ValueDistributionKind)valueDistribution,
                                                                                                          (LogLevels)logLevel,
                                                                                                          logFolder,
                                                                                                          slowPollingPropertiesParts,
                                                                                                          slowPollingTime,
                                                                                                          fastPollingPropertiesParts,
                                                                                                          fastPollingTime,
                                                                                                          resubscriptionInterval,
                                                                                                          useJsonCompression,
                                                                                                          bacNetReadDurability,
                                                                                                          advancedMenu,
                                                                                                          user,
                                                                                                          pass);

            return extensionSettings;
        }

        /// <summary>
        /// Überschreibt alle Einstellungen, die mit anderen Mechanismen (z.B. INI-Section von der Webapp) veränderlich sind
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool LoadFromFile(string fileName)
        {
            // Loading and every read share one try block. If anything throws, the method returns
            // false, and properties assigned before the failing read keep their new values while
            // later ones keep their old values.
            bool success = true;

            try
            {
                // XDocument.Load throws on a missing file or malformed XML. That ends in the catch
                // below before any property is touched.
                XDocument xDocument = XDocument.Load(fileName);

                /*-- Parameter-Section --*/

                this.HttpPort = xDocument.GetSettingsValue<int>(nameof(HttpPort), 0);

                this.VirtualPath = xDocument.GetSettingsValue<string>(nameof(VirtualPath), "bacnet2b-con");

                this.LocalResourcePath = xDocument.GetSettingsValue<string>(nameof(LocalResourcePath), @".\www");

                this.DefaultFile = xDocument.GetSettingsValue<string>(nameof(DefaultFile), "index.html");

                this.DefaultLanguage = xDocument.GetSettingsValue<string>(nameof(DefaultLanguage), "de");

                this.BACnetDeviceId = xDocument.GetSettingsValue<int>(nameof(BACnetDeviceId), 333333);

                this.BACnetDeviceName = xDocument.GetSettingsValue<string>(nameof(BACnetDeviceName), "BACnet2B-CON");

                this.BACnetLocalIp = xDocument.GetSettingsValue<string>(nameof(BACnetLocalIp), string.Empty);

                this.BACnetSubnetMask = xDocument.GetSettingsValue<string>(nameof(BACnetSubnetMask), "255.255.255.0");

                this.BACnetPort = xDocument.GetSettingsValue<int>(nameof(BACnetPort), 47808);

                this.BACnetNetworkNumber = xDocument.GetSettingsValue<int>(nameof(BACnetNetworkNumber), 1);

                // The int is cast to the enum without a range check, so a number with no matching
                // member is kept as that undefined value.
                this.BACnetTagAddressingScheme = (BACnetTagAddressingSchemes)xDocument.GetSettingsValue<int>(nameof(BACnetTagAddressingScheme), (int)BACnetTagAddressingSchemes.NiagaraN4);

                this.BACnetWritePriority = xDocument.GetSettingsValue<int>(nameof(BACnetWritePriority), 16);

                this.BACnetAcceptLowLimit = xDocument.GetSettingsValue<int>(nameof(BACnetAcceptLowLimit), -1);

                this.BACnetAcceptHighLimit = xDocument.GetSettingsValue<int>(nameof(BACnetAcceptHighLimit), -1);

                this.BACnetAcceptRanges = xDocument.GetSettingsValue<string>(nameof(BACnetAcceptRanges), AcceptRange.All);

                var bbmdLocations = xDocument.GetSettingsValue<string>(nameof(BBMDLocations), string.Empty);

                // Split(',') on an empty string returns a one-element array holding "", never an
                // empty array. For example, "" gives { "" } and "a,b" gives { "a", "b" }.
                this.BBMDLocations = bbmdLocations.Split(',');

                this.BBMDMaxForeignDevices = xDocument.GetSettingsValue<int>(nameof(BBMDMaxForeignDevices), 0);

                this.PersistSubscriptions = xDocument.GetSettingsValue<bool>(nameof(PersistSubscriptions), true);

                this.B2ValtabexLocalIp = xDocument.GetSettingsValue<string>(nameof(B2ValtabexLocalIp), string.Empty);

                this.B2ValtabexLocalPort = xDocument.GetSettingsValue<int>(nameof(B2ValtabexLocalPort), 55501);

                this.NetworkAutoScanPeriod = xDocument.GetSettingsValue<int>(nameof(NetworkAutoScanPeriod), 5);

                this.TimeSyncPeriod = xDocument.GetSettingsValue<int>(nameof(TimeSyncPeriod), 0);

                this.UnsubscribeOnShutdown = xDocument.GetSettingsValue<bool>(nameof(UnsubscribeOnShutdown), false);

                this.NumberDecimalSeparator = xDocument.GetSettingsValue<string>(nameof(NumberDecimalSeparator), string.Empty);

                this.BadValueReplacementString = xDocument.GetSettingsValue<string>(nameof(BadValueReplacementString), string.Empty);

                // The same unchecked int-to-enum cast applies as for BACnetTagAddressingScheme.
                this.ValueDistribution = (ValueDistributionKind)xDocument.GetSettingsValue<int>(nameof(ValueDistribution), (int)ValueDistributionKind.Accelerated);

                // The same unchecked int-to-enum cast applies here.
                this.LogLevel = (LogLevels)xDocument.GetSettingsValue<int>(nameof(LogLevel), (int)LogLevels.None);

                this.LogFolder = xDocument.GetSettingsValue<string>(nameof(LogFolder), string.Empty);
                
                string slowPollingProperties = xDocument.GetSettingsValue<string>(nameof(SlowPollingProperties), string.Empty);

                // As with BBMDLocations, an empty value becomes { "" } rather than an empty array.
                this.SlowPollingProperties = slowPollingProperties.Split(',');

                // This goes through the setter, so a file value below 60 is stored as 60. The file
                // keeps the lower value until SaveToFile writes the clamped one back.
                this.SlowPollingTime = xDocument.GetSettingsValue<int>(nameof(SlowPollingTime), 300);

                string fastPollingProperties = xDocument.GetSettingsValue<string>(nameof(FastPollingProperties),
                                                                        "Property_doorAlarmState,Property_doorStatus,Property_enable,Property_eventState,Property_exceptionSchedule,Property_localDate,Property_localTime,Property_outOfService,Property_presentValue,Property_priorityArray,Property_recordCount,Property_statusFlags,Property_weeklySchedule");

                // The comma list is split without trimming, so "a, b" gives { "a", " b" } with a
                // leading space.
                this.FastPollingProperties = fastPollingProperties.Split(',');

                // This goes through the setter, so a file value below 5 is stored as 5.
                this.FastPollingTime = xDocument.GetSettingsValue<int>(nameof(FastPollingTime), 15);

                this.ResubscriptionInterval = xDocument.GetSettingsValue<int>(nameof(ResubscriptionInterval), 600);

                this.UseJsonCompression = xDocument.GetSettingsValue<bool>(nameof(UseJsonCompression), true);

                this.BACnetReadDurability = xDocument.GetSettingsValue<int>(nameof(BACnetReadDurability), 500);
                
                this.AdvancedMenu = xDocument.GetSettingsValue<bool>(nameof(AdvancedMenu), false);

                // User and Pass are read here but not written by SaveToFile. Their values in the
                // file change only by editing the file.
                this.User = xDocument.GetSettingsValue<string>(nameof(User), "admin");

                this.Pass = xDocument.GetSettingsValue<string>(nameof(Pass), "admin");
            }
            catch
            {
                // Nothing is logged here, unlike in SaveToFile; the caller only sees false.
                success = false;
            }

            // The result is true only if the load and every read completed without an exception.
            return success;
        }

        /// <summary>
        /// Lädt die Parameter aus der ini-Datei der Extension.
        /// </summary>
        /// <returns>Erfolg als bool.</returns>
        public bool LoadFromFile()
        {
            // Einstellungs-Datei ermitteln
            var frameworkSettingsFile = $@"{Extension.ExecutingAssembly}.config";

            // Einstellungen laden
            return this.LoadFromFile(frameworkSettingsFile);
        }

        /// <summary>
        /// Speichert Einstellungen, die weiterhin vorhanden bleiben sollen (z.B. auch von der Webapp überschreibbar)
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool SaveToFile(string fileName)
        {
            // The existing file is loaded first, so it must already exist. Entries that are not
            // set below stay in the document as they were. Any failure is logged with the method
            // name and returns false.
            bool success = true;

            try
            {
                XDocument xDocument = XDocument.Load(fileName);

                /*-- Parameter-Section --*/

                xDocument.SetSettingsValue<int>(nameof(HttpPort), this.HttpPort);

                xDocument.SetSettingsValue<string>(nameof(VirtualPath), this.VirtualPath);

                xDocument.SetSettingsValue<string>(nameof(LocalResourcePath), this.LocalResourcePath);

                xDocument.SetSettingsValue<string>(nameof(DefaultFile), this.DefaultFile);

                xDocument.SetSettingsValue<string>(nameof(DefaultLanguage), this.DefaultLanguage);

                xDocument.SetSettingsValue<int>(nameof(BACnetDeviceId), this.BACnetDeviceId);

                xDocument.SetSettingsValue<string>(nameof(BACnetDeviceName), this.BACnetDeviceName);

                xDocument.SetSettingsValue<string>(nameof(BACnetLocalIp), this.BACnetLocalIp);

                xDocument.SetSettingsValue<string>(nameof(BACnetSubnetMask), this.BACnetSubnetMask);

                xDocument.SetSettingsValue<int>(nameof(BACnetPort), this.BACnetPort);

                xDocument.SetSettingsValue<int>(nameof(BACnetNetworkNumber), this.BACnetNetworkNumber);

                xDocument.SetSettingsValue<int>(nameof(BACnetTagAddressingScheme), (int)this.BACnetTagAddressingScheme);

                xDocument.SetSettingsValue<int>(nameof(BACnetWritePriority), this.BACnetWritePriority);

                xDocument.SetSettingsValue<int>(nameof(BACnetAcceptLowLimit), this.BACnetAcceptLowLimit);

                xDocument.SetSettingsValue<int>(nameof(BACnetAcceptHighLimit), this.BACnetAcceptHighLimit);

                xDocument.SetSettingsValue<string>(nameof(BACnetAcceptRanges), this.BACnetAcceptRanges);

                // string.Join throws ArgumentNullException for a null array, which ends in the
                // catch. An array { "" } produced by loading joins back to "", so an empty value
                // round-trips unchanged.
                var xStr = string.Join(",", this.BBMDLocations);
                xDocument.SetSettingsValue<string>(nameof(BBMDLocations), xStr);

                xDocument.SetSettingsValue<int>(nameof(BBMDMaxForeignDevices), this.BBMDMaxForeignDevices);

                xDocument.SetSettingsValue<bool>(nameof(PersistSubscriptions), this.PersistSubscriptions);

                xDocument.SetSettingsValue<string>(nameof(B2ValtabexLocalIp), this.B2ValtabexLocalIp);

                xDocument.SetSettingsValue<int>(nameof(B2ValtabexLocalPort), this.B2ValtabexLocalPort);

                xDocument.SetSettingsValue<int>(nameof(NetworkAutoScanPeriod), this.NetworkAutoScanPeriod);

                xDocument.SetSettingsValue<int>(nameof(TimeSyncPeriod), this.TimeSyncPeriod);

                xDocument.SetSettingsValue<bool>(nameof(UnsubscribeOnShutdown), this.UnsubscribeOnShutdown);

                xDocument.SetSettingsValue<string>(nameof(NumberDecimalSeparator), this.NumberDecimalSeparator);

                xDocument.SetSettingsValue<string>(nameof(BadValueReplacementString), this.BadValueReplacementString);

                xDocument.SetSettingsValue<int>(nameof(ValueDistribution), (int)this.ValueDistribution);

                xDocument.SetSettingsValue<int>(nameof(LogLevel), (int)this.LogLevel);

                xDocument.SetSettingsValue<string>(nameof(LogFolder), this.LogFolder);

                // As with BBMDLocations, a null array throws here and { "" } is written back as
                // "".
                xStr = string.Join(",", this.SlowPollingProperties);
                xDocument.SetSettingsValue<string>(nameof(SlowPollingProperties), xStr);

                xDocument.SetSettingsValue<int>(nameof(SlowPollingTime), this.SlowPollingTime);

                // The elements are joined with "," and no spaces, matching the Split(',') used
                // when loading.
                xStr = string.Join(",", this.FastPollingProperties);
                xDocument.SetSettingsValue<string>(nameof(FastPollingProperties), xStr);

                xDocument.SetSettingsValue<int>(nameof(FastPollingTime), this.FastPollingTime);

                xDocument.SetSettingsValue<int>(nameof(ResubscriptionInterval), this.ResubscriptionInterval);

                xDocument.SetSettingsValue<bool>(nameof(UseJsonCompression), this.UseJsonCompression);

                xDocument.SetSettingsValue<int>(nameof(BACnetReadDurability), this.BACnetReadDurability);

                // User and Pass are deliberately not among the values written, so the file keeps
                // whatever login entries it already holds.
                xDocument.SetSettingsValue<bool>(nameof(AdvancedMenu), this.AdvancedMenu);
        
                
                // Saving is the last step, so an exception in any earlier set call leaves the file
                // on disk unchanged.
                xDocument.Save(fileName);
            }
            catch (Exception xEx)
            {
                // GetCurrentMethod inside this method yields "SaveToFile", so a log entry reads
                // like "[SaveToFile] " followed by the exception message.
                string xMethodPrefix = $"[{MethodBase.GetCurrentMethod().Name}] ";

                DebugEngine.CreateLogEntry(xMethodPrefix + xEx.Message, EventLogEntryType.Error);

                success = false;
            }

            // The result is true only if the file was loaded, every value was set and the file was
            // saved.
            return success;
        }

        /// <summary>
        /// Speichert Einstellungen, die bei der Laufzeit bleibenden Zustand haben.
        /// </summary>
        /// <returns>Erfolg als bool.</returns>
        public bool SaveToFile()
        {
            // Einstellungs-Datei ermitteln
            var frameworkSettingsFile = $@"{Extension.ExecutingAssembly}.config";

            // Einstellungen speichern
            return this.SaveToFile(frameworkSettingsFile);
        }

        /// <summary>
        /// Kopiert Wert aus anderem Objekt, ansonsten bleibt das Objekt unangetastet
        /// </summary>
        /// <param name="source"></param>
        public void ApplyAll(ExtensionSettings source, BACnetConnector hostingConnector)
        {
            /*-- Parameter-Section --*/

            HttpPort                                       = source.HttpPort;

            // ApplyAll copies every setting except User and Pass, which keep this object's values.
            // The polling times go through their setters, but source already holds clamped values,
            // so nothing changes there. Array properties are assigned by reference, not copied.
            VirtualPath                                  = source.VirtualPath;
            LocalResourcePath           = source.LocalResourcePath;
            DefaultFile                            = source.DefaultFile;
            DefaultLanguage              = source.DefaultLanguage;

            BACnetDeviceId                    = source.BACnetDeviceId;
            BACnetDeviceName             = source.BACnetDeviceName;

            BACnetLocalIp                      = source.BACnetLocalIp;
            BACnetSubnetMask              = source.BACnetSubnetMask;
            BACnetPort                               = source.BACnetPort;
            BACnetNetworkNumber     = source.BACnetNetworkNumber;

            // Bei Adressverfahrenswechsel: Cache löschen
            if (this.BACnetTagAddressingScheme != source.BACnetTagAddressingScheme)
            {
                // The scheme is compared before the assignment below overwrites it. If the
                // assignment moved above this check, both sides would always be equal and the
                // cache would never be flagged for deletion. hostingConnector is only dereferenced
                // on this branch, so a null connector fails only when the scheme actually changes.
                hostingConnector.setStartupInstruction("DeleteCache", "true");
            }
            // This must stay after the comparison above. Its old value is what decides whether the
            // "DeleteCache" startup instruction is set.
            this.BACnetTagAddressingScheme = source.BACnetTagAddressingScheme;

            BACnetWritePriority         = source.BACnetWritePriority;
            BACnetAcceptLowLimit       = source.BACnetAcceptLowLimit;
            BACnetAcceptHighLimit      = source.BACnetAcceptHighLimit;
            BACnetAcceptRanges          = source.BACnetAcceptRanges;

            // The array reference is shared with source, not copied, so changing an element in
            // either object affects both.
            BBMDLocations                    = source.BBMDLocations;
            BBMDMaxForeignDevices     = source.BBMDMaxForeignDevices;

            PersistSubscriptions          = source.PersistSubscriptions;
            B2ValtabexLocalIp                       = source.B2ValtabexLocalIp;
            B2ValtabexLocalPort                       = source.B2ValtabexLocalPort;

            NetworkAutoScanPeriod      = source.NetworkAutoScanPeriod;
            TimeSyncPeriod                            = source.TimeSyncPeriod;

            UnsubscribeOnShutdown        = source.UnsubscribeOnShutdown;
            NumberDecimalSeparator         = source.NumberDecimalSeparator;
            BadValueReplacementString = source.BadValueReplacementString;
            ValueDistribution                     = source.ValueDistribution;

            LogLevel                                         = source.LogLevel;
            LogFolder                                    = source.LogFolder;

            // Both polling property arrays are shared with source by reference, just like
            // BBMDLocations.
            SlowPollingProperties = source.SlowPollingProperties;
            // The value is assigned through the setter. Since source already holds values of at
            // least 60 and 5, the clamping in the setters changes nothing here.
            SlowPollingTime           = source.SlowPollingTime;
            FastPollingProperties  = source.FastPollingProperties;
            FastPollingTime             = source.FastPollingTime;

            ResubscriptionInterval = source.ResubscriptionInterval;
            UseJsonCompression         = source.UseJsonCompression;
            BACnetReadDurability      = source.BACnetReadDurability;
            AdvancedMenu                      = source.AdvancedMenu;


            /*-- Übergreifende Wirkung --*/
            NumberFormat.NumberDecimalSeparator  = string.IsNullOrEmpty(source.NumberDecimalSeparator) ? NumberFormatInfo.CurrentInfo.NumberDecimalSeparator : source.NumberDecimalSeparator;
            // These calls run only after every field is copied, and they read from source, which
            // by now matches this object. The separator line above falls back to the current
            // culture's separator when the configured one is null or empty: "," under de-DE, "."
            // under en-US.
            SimpleBACnetProperty.SetUpStaticBehaviour(source);
            // The value is passed through as is, including null or an empty string.
            DebugEngine.ProjectLogFolder  = source.LogFolder;
        }
    }
}
