/*
 * Holds the connector's device, object, property and subscription maps and the background work
 * that fills and restores them. Start queues startWorker, which clears the maps, runs startup-file
 * instructions, restores the cache, scans the network, recreates internal objects and gives
 * waiting properties a first read. Devices from I-Am broadcasts go through scanIAmQueueDevices,
 * which filters them under _DiscoveredDevicesLock. It then queues fetchAndSubscribeWorker on the
 * thread pool to read objects and restore persisted subscriptions, and may queue a fragmented
 * rescan of instance gaps. Subscriptions, notification subscribers and internal objects are kept
 * as compressed JSON in application settings, and most failures are logged into LastException
 * instead of thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.BACnetConnect.Properties;

using com.scadaengine.bacnet;

using Newtonsoft.Json;

using PropertiesSettings = VALTABEX.Project.Extensions.BACnetConnect.Properties.Settings;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector : Identity, IOnCOVHost, IOnEventHost
    {
        #region properties

        /// <summary>
        /// not necessary in this case
        /// </summary>
        public bool Ready { get; private set; }

        public DateTime StartupTime { get; private set; }

        /// <summary>
        /// Read for the accepted device instance limits and ranges and for whether subscriptions
        /// are persisted, so it must be set before discovery or rescans run, since those paths
        /// dereference it.
        /// </summary>
        public ExtensionSettings Settings { get; private set; }

        public string UsedBACnetLocalIp { get; private set; }

        /*
         * service
         */

        public IValueDistributor DefaultValueDistributor { get; internal set; }

        public IEventDistributor DefaultEventDistributor { get; internal set; }

        public IInformationDistributor DefaultInformationDistributor { get; internal set; }

        /*
         * device
         */

        /// <summary>
        /// The BACnet devices
        /// </summary>
        public ConcurrentDictionary<int, SimpleBACnetDevice> DiscoveredDevices
        {
            // Keyed by BACnet device instance number; scanIAmQueueDevices adds to it and
            // startWorker clears it, both under _DiscoveredDevicesLock, and ServerDevice looks its
            // instance up here.
            get;
            private set;
        }

        /// <summary>
        /// Set in UTC only when an instance is added for the first time, not when a known device
        /// announces a new address.
        /// </summary>
        public DateTime LatestDeviceDiscovery { get; private set; }

        /*
         * object
         */
        /// <summary>
        /// The BACnet objects - Tag-Object Pairs
        /// </summary>
        public ConcurrentDictionary<string, SimpleBACnetObject> TagMappedObjects
        {
            // Searched by tag when notification subscriptions are restored and filtered for
            // BACnetNotificationClass instances when they are stored; cleared on each start.
            get;
            private set;
        }

        /*
         * property
         */

        /// <summary>
        /// The BACnet properties keyed by tag
        /// </summary>
        public ConcurrentDictionary<string, SimpleBACnetProperty> TagMappedProperties
        {
            // startWorker walks a snapshot of these values to give properties in OnlineNoUpdate
            // quality their first read.
            get;
            private set;
        }

        /// <summary>
        /// The BACnet properties keyed by IBACnetPropertyAddress - not in use at the moment
        /// </summary>
        public Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty> AddressKeyedProperties
        {
            // A plain Dictionary, unlike the concurrent maps; here it is only cleared, inside the
            // locked reset in startWorker.
            get;
            private set;
        }

        /*
         * subscription
         */

        public ConcurrentDictionary<string, List<string>> Subscriptions
        {
            // Serialized as a whole by storeSubscriptions; loadSubscriptions reads the persisted
            // form back as a map from each key to an array of tags.
            get;
            private set;
        }

        /// <summary>
        /// Set at the end of doRegistrationHandling from what the registration object reports.
        /// </summary>
        public DriverRegistrationState RegistrationState
        {
            get;
            private set;
        }

        /// <summary>
        /// Resolved lazily: the module's local device instance is looked up in DiscoveredDevices
        /// and cached once found. Until that instance has been discovered the getter returns null
        /// and tries again on the next access.
        /// </summary>
        internal SimpleBACnetDevice ServerDevice
        {
            get
            {
                if (_ServerDevice == null)
                {
                    // BACnet industrial standard: 
                    // = ServerLocalDevice OBJECT_DEVICE_193, "Server Device"
                    CBACnetObjectContainer server = _BACnetModule.GetLocalDevice();
                    int serverDeviceId = server.GetInstance();

                    if (DiscoveredDevices.ContainsKey(serverDeviceId))
                    {
                        _ServerDevice = DiscoveredDevices[serverDeviceId];
                    }
                }

                return _ServerDevice;
            }
        }

        /// <summary>
        /// Overwritten by every caught failure in the workers and persistence methods, so it holds
        /// only the most recent one.
        /// </summary>
        public Exception LastException { get; private set; }

        /// <summary>
        /// The last BACnet error - resets when reading a value from a device
        /// </summary>
        public string LastBACnetError
        {
            get
            {
                // Read from the module on every access; nothing is cached here.
                return _BACnetModule.GetLastError();
            }
        }
        #endregion properties

        #region BACnet event handlers

        /// <summary>
        /// Sends the current UTC time through a UTC time synchronization service on each tick, and
        /// does nothing while the controller is stopping.
        /// </summary>
        private void timeSyncTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Controller.Stopping)
                return;

            CBACnetServiceUtcTimeSynchronization srv = new CBACnetServiceUtcTimeSynchronization();
            
            srv.GetTime().SetUTCNow();

            // A non-zero result from Execute counts as failure and is only logged as a warning.
            if (srv.Execute() != 0)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                string message = "Error while sending UTC time";
                DebugEngine.CreateLogEntry(logPrefix + message, EventLogEntryType.Warning);
            }
        }

        #endregion BACnet event handlers

        #region BACnet communication

        /// <summary>
        /// Handles the registration
        /// </summary>
        private void doRegistrationHandling()
        {
            // Writes the evaluation and full request codes next to the assembly, each only when
            // its file is missing. It then applies an evaluation code file and afterwards a full
            // code file if present, and finally derives RegistrationState.
            Console.WriteLine("############# LICENSE INFO #############");

            // The escaped code base is parsed as a URI and unescaped, so a folder name with spaces
            // or escaped characters resolves to the real directory.
            Uri uri = new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase);
            string dirPath = Uri.UnescapeDataString(Path.GetDirectoryName(uri.AbsolutePath));

            // The module keeps its license file beside the assembly.
            _BACnetModule.GetRegistration().SetSecurityFileName(Path.Combine(dirPath, "VALTABEX.Project.Extensions.BACnetConnect.lic"));

            CRegistrationCodeGenerator generator = new CRegistrationCodeGenerator();

            // generate registration file for an evaluation version
            // found in the directory path
            string evalCodeFilePath = Path.Combine(dirPath, "bacnet-registration-eval-request.txt");

            // Request files are never overwritten; deleting one makes the next start write a new
            // code.
            if (!File.Exists(evalCodeFilePath))
            {
                string evalCode = generator.GetEvaluationSerialCode();

                File.WriteAllText(evalCodeFilePath, evalCode);
            }

            // generate registration file for a full version
            // found in the directory path
            string fullCodeFilePath = Path.Combine(dirPath, "bacnet-registration-full-request.txt");

            if (!File.Exists(fullCodeFilePath))
            {
                string fullCode = generator.GetSerialCode();

                File.WriteAllText(fullCodeFilePath, fullCode);
            }

            // check if eval or full registration file is available
            // found in the directory path
            string evalRegistrationcodeFilePath = Path.Combine(dirPath, "bacnet-registration-eval.txt");

            string code = string.Empty;

            if (File.Exists(evalRegistrationcodeFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(evalRegistrationcodeFilePath))
                    {
                        // Only the first line is used, trimmed; an empty file makes ReadLine
                        // return null, and the exception from Trim is logged by the catch below.
                        code = sr.ReadLine().Trim();
                    }
                    
                    if (_BACnetModule.GetRegistration().Register(code) == 0)
                    {
                        Console.WriteLine(string.Format("Applied new eval registration with code {0}", code));
                        // After a successful registration the "txt" in the path is replaced by the
                        // UTC timestamp with colons removed, as colons are not valid in Windows
                        // file names. The file is thereby renamed so the same code is not applied
                        // again on the next start.
                        File.Move(evalRegistrationcodeFilePath, evalRegistrationcodeFilePath.Replace("txt", DateTime.UtcNow.ToIso8601String().Replace(":", string.Empty)));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("Could not apply eval registration with code {0}", code));
                    }
                }
                catch (Exception ex)
                {
                    string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                    LastException = ex;
                }
            }

            string fullRegistrationcodeFilePath = Path.Combine(dirPath, "bacnet-registration-full.txt");

            // The full code is applied after the evaluation code, so when both files exist the
            // full registration is the last one attempted.
            if (File.Exists(fullRegistrationcodeFilePath))
            {
                try
                {
                    using (StreamReader sr = new StreamReader(fullRegistrationcodeFilePath))
                    {
                        code = sr.ReadLine().Trim();
                    }

                    if (_BACnetModule.GetRegistration().Register(code) == 0)
                    {
                        Console.WriteLine(string.Format("Applied new full registration with code {0}", code));
                        File.Move(fullRegistrationcodeFilePath, fullRegistrationcodeFilePath.Replace("txt", DateTime.UtcNow.ToIso8601String().Replace(":", string.Empty)));
                    }
                    else
                    {
                        Console.WriteLine(string.Format("Could not apply full registration with code {0}", code));
                    }
                }
                catch (Exception ex)
                {
                    string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                    LastException = ex;
                }
            }

            // Checked in this order: registered wins over evaluation, and the timeout state is the
            // fallback when neither is reported.
            if (_BACnetModule.GetRegistration().IsRegistered())
            {
                RegistrationState = DriverRegistrationState.FullyRegisteredVersion;
            }
            else if (_BACnetModule.GetRegistration().IsEvaluation())
            {
                RegistrationState = DriverRegistrationState.EvaluationForNumberOfDays;
            }
            else
            {
                RegistrationState = DriverRegistrationState.EvaluationWithTimeout;
            }

            Console.WriteLine(string.Format("Registration state: {0}", RegistrationState));
            Console.WriteLine(string.Format("Days left: {0}", _BACnetModule.GetRegistration().GetDaysLeft()));
            Console.WriteLine(string.Format("Full version serial: {0}", _BACnetModule.GetRegistration().GetSerialNumber()));
            Console.WriteLine("############# LICENSE INFO #############");
            Console.WriteLine();
        }

        /// <summary>
        /// rescan segments that weren't found during the first scan
        /// </summary>
        /// <param name="state"></param>
        /// <remarks>Fixes an endless scan circle: skips devices with invalid instance</remarks>
        private void fragmentedRescanWorker(object state)
        {
            // The queued state is the delay in milliseconds before each partial scan; any state
            // that is not a boxed int falls back to 500.
            int delay = state as int? ?? 500;

            int[] ids;
            // A sorted snapshot of online instances is taken under the lock, so the scans below
            // run without holding it.
            lock (_DiscoveredDevicesLock)
            {
                var devicesOrder = DiscoveredDevices.Where(device => device.Value.State == DeviceState.Online)
                                       .OrderBy(device => device.Key).Select(device => device.Key);
                ids = devicesOrder.ToArray();
            }

            // Covers ids.Length + 1 gaps: below the first online id, between neighbours and above
            // the last. Example: online ids 5 and 9, low limit 0 and high limit -1 give the ranges
            // 0-4, 6-8 and 10-MaxInstance.
            for (int i = 0; i < ids.Length + 1; i++)
            {
                int idStart = i == 0 ? 0 : ids[i - 1] + 1;

                idStart = Math.Max(idStart, Settings.BACnetAcceptLowLimit);

                int idEnd = i == ids.Length ? SimpleBACnetDevice.MaxInstance : ids[i] - 1;

                // A negative high limit means no upper limit, so MaxInstance is used instead.
                idEnd = Math.Min(idEnd, Settings.BACnetAcceptHighLimit < 0 ? SimpleBACnetDevice.MaxInstance : Settings.BACnetAcceptHighLimit);

                // Neighbouring ids such as 7 and 8 give start 8 and end 7, an empty gap that is
                // skipped without sleeping.
                if (idEnd < idStart)
                {
                    continue; // idStart = {0}, idEnd = {1} - invalid device instance range
                }

                Thread.Sleep(delay);
                scanNetwork(idStart, idEnd, false);
            }
        }

        /// <summary>
        /// fetch objects and properties from BACnet devices
        /// </summary>
        /// <param name="state"></param>
        private void fetchAndSubscribeWorker(object state)
        {
            // Expects a List<SimpleBACnetDevice>; any other or null state ends the worker before
            // notification subscriptions are restored.
            if ((state as List<SimpleBACnetDevice>) == null)
                return;

            List<SimpleBACnetDevice> devices = state as List<SimpleBACnetDevice>;
            
            // At most five devices are handled at the same time.
            Parallel.ForEach(devices, new ParallelOptions { MaxDegreeOfParallelism = 5 }, (SimpleBACnetDevice d) =>
            {
                // A device needs fetching when it is physical with no objects yet, or when it came
                // from the store or is marked for refresh.
                bool trigger =
                    d.Kind == CacheItemKind.Physical &&
                    d.Objects.Count == 0;

                trigger |= d.Kind.EqualsAny(CacheItemKind.FromStore, CacheItemKind.RefreshRequired);

                if (trigger)
                {
                    // the first condition is true when a second I-Am-System-Broadcast arrives, showed in SimpleBN
                    // in this case, the objects and properties should be only read once, to avoid BACnet communication overload
                    // 2nd condition prevents multi-calling from different services
                    d.Kind = CacheItemKind.InTransition;
                    // InTransition matches neither trigger condition, so another call that sees it
                    // does not start a second read. If populateObjects throws, Kind stays
                    // InTransition and the exception leaves Parallel.ForEach as an
                    // AggregateException.
                    d.populateObjects(true);
                    d.Kind = CacheItemKind.Physical;

                    if (Settings.PersistSubscriptions)
                    {
                        // Only persisted tags that start with this device's tag followed by "|"
                        // are restored.
                        loadSubscriptions(d.Tag);
                    }
                }
            });

            // Runs once after every device in the batch is handled, because restoration looks up
            // notification class objects in TagMappedObjects and skips any not present yet.
            loadNotificationSubscriptions();
        }

        private void fetchDirect(SimpleBACnetDevice device)
        {
            // Runs the same fetch synchronously on the caller's thread for a single device, with
            // the same trigger checks.
            fetchAndSubscribeWorker(new List<SimpleBACnetDevice> { device });
        }

        /// <summary>
        /// process devices found via "I-Am"-Broadcast
        /// </summary>
        /// <param name="devices"></param>
        /// <remarks>Fixes an endless scan circle: does not scan devices with out-of-limit instance</remarks>
        private void scanIAmQueueDevices(SimpleBACnetDevice[] devices)
        {
            if (Controller.Stopping) // might be true and throw exception because of other reasons
                return;

            List<SimpleBACnetDevice> precessedDevices = new List<SimpleBACnetDevice>();

            // suppress deadlocks by using a lock concept
            lock (_DiscoveredDevicesLock)
            {
                // A batch may repeat an instance; only its first entry that passes the range
                // checks is handled.
                List<int> seenIDs = new List<int>();

                foreach (SimpleBACnetDevice device in devices)
                {
                    if (seenIDs.Contains(device.Instance))
                    {
                        continue;
                    }

                    // Both checks must pass: the global low and high limits and the list of
                    // accepted ranges, which is parsed from settings again for every device.
                    if (!ExtensionMethods.WithinAcceptedRange(device.Instance, Settings.BACnetAcceptLowLimit, Settings.BACnetAcceptHighLimit))
                    {
                        continue; // {device.Instance} device instance is out of accepted range [{BACnetAcceptLowLimit} - {BACnetAcceptHighLimit}]
                    }

                    if (!ExtensionMethods.WithinAcceptedRanges(device.Instance, ExtensionMethods.ToAcceptRanges(Settings.BACnetAcceptRanges)))
                    {
                        continue; // {device.Instance} device instance is not specified in accepted ranges: [{BACnetAcceptRanges}]
                    }

                    // The device is handled for the first time or has been re-started
                    seenIDs.Add(device.Instance);

                    // A known instance keeps its existing object, with its cached objects and
                    // state; only the address from the new announcement is copied over.
                    if (!DiscoveredDevices.ContainsKey(device.Instance))
                    {
                        DiscoveredDevices[device.Instance] = device;
                        LatestDeviceDiscovery = DateTime.UtcNow;
                    }
                    else
                    {
                        // device might have changed ip address - update
                        DiscoveredDevices[device.Instance].BACnetAddressString = device.BACnetAddressString;
                    }

                    // store all devices that need refresh for async objects and properties fetch
                    if (DiscoveredDevices[device.Instance].Kind == CacheItemKind.Physical &&
                        DiscoveredDevices[device.Instance].Objects.Count == 0)
                    {
                        precessedDevices.Add(DiscoveredDevices[device.Instance]);
                    }

                    // check if we have device from cache and issue an update
                    if (DiscoveredDevices[device.Instance].Kind.EqualsAny(CacheItemKind.FromStore, CacheItemKind.RefreshRequired))
                    {
                        // These two conditions match the trigger in fetchAndSubscribeWorker, which
                        // checks them again before reading. They exclude each other, so a device
                        // is queued at most once per batch.
                        precessedDevices.Add(DiscoveredDevices[device.Instance]);
                    }
                }
            }

            // check if any device need object and property refresh
            if (precessedDevices.Count > 0)
            {
                // Fetching is queued after the lock is released, so slow device reads do not block
                // discovery. A stop releases the devices that a running fetch still reads, which
                // then fails on its pool thread and must not end the program.
                ThreadPool.QueueUserWorkItem(state => { try { fetchAndSubscribeWorker(state); } catch (Exception) when (Controller.Stopping) { } }, precessedDevices);
            }

            // check if some devices are missing
            if (_FragmentedRescan)
            {
                // The flag is cleared before queueing, so one rescan is started each time it is
                // set, with 500 as its delay.
                _FragmentedRescan = false;
                ThreadPool.QueueUserWorkItem(new WaitCallback(fragmentedRescanWorker), 500);
            }
        }

        #endregion BACnet communication

        #region service functionality

        /// <summary>
        /// Store the notification settings to the last exit configuration to be reused at next launch
        /// </summary>
        /// <param name="internalObjects">The internal objects</param>
        private void storeInternalObjects(InternalObjects internalObjects)
        {
            try
            {
                // Stored as compressed JSON in application settings; any failure is logged and
                // kept in LastException, not rethrown.
                string configurationString = JsonConvert.SerializeObject(internalObjects);

                PropertiesSettings.Default.InternalObjects = configurationString.Compress();
                PropertiesSettings.Default.Save();
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// Restore the notification settings from previous exit configuration
        /// </summary>
        private bool loadInternalObjects()
        {
            // Returns true when nothing is stored, the first boolean of the creation result
            // otherwise, and false on any exception.
            bool created = true;

            try
            {
                string internalObjectsString = PropertiesSettings.Default.InternalObjects.Decompress();

                if (!string.IsNullOrEmpty(internalObjectsString))
                {
                    InternalObjects io = JsonConvert.DeserializeObject<InternalObjects>(internalObjectsString);

                    string loggingSource = typeof(BACnetConnector).ToString() + "." + MethodBase.GetCurrentMethod().Name;

                    // The stored arrays are passed back in their saved order, so corresponding
                    // entries across the arrays stay together.
                    ValueWrapper result = createInternalObjects(string.Empty, loggingSource, io.SourceIDs,
                                               io.ObjectNames, io.ObjectTypes, io.Descriptions, io.Units, false);

                    created = result.GetBoolValue(0, 0);
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;

                created = false;
            }

            return created;
        }

        /// <summary>
        /// Stores the tag mapped subscriptions in settings after every Unsubscribe and also requested by SCADAengine service
        /// </summary>
        private void storeSubscriptions()
        {
            try
            {
                // Replacing the JSON and dropping the parsed copy under the lock makes the next
                // loadSubscriptions parse this state, not an older one.
                lock (_SubscriptionStringLock)
                {
                    _SubscriptionString = JsonConvert.SerializeObject(Subscriptions);
                    _StoredSubscriptions = null;
                }

                // Compression and saving run outside the lock, on the string just written.
                PropertiesSettings.Default.Subscriptions = _SubscriptionString.Compress();
                PropertiesSettings.Default.Save();
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// Restore the subscriptions from previous exit configuration
        /// </summary>
        private bool loadSubscriptions(string deviceTag)
        {
            // Returns false when any key subscribed fewer tags than it asked for, or when an
            // exception occurred.
            bool allSubscriptionsValid = true;

            try
            {
                lock (_SubscriptionStringLock)
                {
                    // Stored subscriptions are read only while the cached string is empty; a
                    // _subscriptions.dat file in the assembly folder takes precedence over the
                    // settings value.
                    if (string.IsNullOrEmpty(_SubscriptionString))
                    {
                        var subscriptionFilePath = Path.Combine(Extension.AssemblyFolder, "_subscriptions.dat");
                        _SubscriptionString = File.Exists(subscriptionFilePath)
                            ? File.ReadAllText(subscriptionFilePath).Decompress()
                            : PropertiesSettings.Default.Subscriptions.Decompress();

                        _StoredSubscriptions = null;
                    }
                }

                if (!string.IsNullOrEmpty(_SubscriptionString))
                {
                    if (_StoredSubscriptions == null)
                    {
                        // Parsed once and reused by later per-device calls until
                        // storeSubscriptions clears it.
                        _StoredSubscriptions = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(_SubscriptionString);
                    }

                    string loggingSource = typeof(BACnetConnector).ToString() + "." + MethodBase.GetCurrentMethod().Name;

                    // Keys whose tag arrays are empty are skipped.
                    foreach (var data in _StoredSubscriptions.Where(s => s.Value.Count() > 0))
                    {
                        // An empty deviceTag restores every tag. Otherwise the "|" after the
                        // device tag keeps "Dev1" from matching tags of "Dev10".
                        var tagsToSubscribe = (!string.IsNullOrEmpty(deviceTag)
                            ? data.Value.Where(s => s.StartsWith(deviceTag + "|")).ToArray()
                            : data.Value);

                        if (tagsToSubscribe.Length == 0)
                        {
                            continue;
                        }

                        // The last argument is true only when restoring everything, that is when
                        // deviceTag is empty.
                        var result =
                            updateSubscription(data.Key, loggingSource, tagsToSubscribe, string.IsNullOrEmpty(deviceTag));

                        // The number subscribed is the length of the first string array in the
                        // result; for example, 3 requested and 2 returned makes the method return
                        // false.
                        int subscribedCount = result.GetStringValues(0).Length;

                        allSubscriptionsValid &= tagsToSubscribe.Length == subscribedCount;
                    }
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;

                allSubscriptionsValid = false;
            }

            return allSubscriptionsValid;
        }

        /// <summary>
        /// Store the notification settings to the last exit configuration to be reused at next launch
        /// </summary>
        private void storeNotificationSubscriptions()
        {
            try
            {
                // Only notification classes with at least one subscriber location are stored, one
                // entry per class tag together with its locations.
                var notificationCenters = TagMappedObjects.Values.Where(sbo => sbo is BACnetNotificationClass).Select(sbo => sbo as BACnetNotificationClass);

                var notificationClassSubscriberStore = notificationCenters.Where(bnc => bnc.SubscriberLocations.Count() > 0).Select(bnc => new NotificationClassSubscriberStore(bnc.Tag, bnc.SubscriberLocations));

                var notificationSubscriptionString = JsonConvert.SerializeObject(notificationClassSubscriberStore);

                PropertiesSettings.Default.NotificationSubscriptions = notificationSubscriptionString.Compress();
                PropertiesSettings.Default.Save();
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// Restore the notification settings from previous exit configuration
        /// </summary>
        private bool loadNotificationSubscriptions()
        {
            bool allSubscriptionsValid = true;

            try
            {
                string notificationSubscriptionString = PropertiesSettings.Default.NotificationSubscriptions.Decompress();

                if (!string.IsNullOrEmpty(notificationSubscriptionString))
                {
                    IEnumerable<NotificationClassSubscriberStore> notificationSubscriptions = JsonConvert.DeserializeObject<IEnumerable<NotificationClassSubscriberStore>>(notificationSubscriptionString);

                    foreach (var store in notificationSubscriptions)
                    {
                        // A notification class not yet in TagMappedObjects is skipped without
                        // counting as a failure.
                        var notificationClassObject = TagMappedObjects.Values.AsEnumerable().Where(sbo => sbo.Tag == store.NotificationClassTag).FirstOrDefault();

                        if (notificationClassObject != null)
                        {
                            foreach (string subscriberLocation in store.SubscriberLocations)
                            {
                                // Each subscriber location is subscribed on its own, and every
                                // boolean in the first result row must be true for it to count as
                                // restored.
                                var result = subscribeNotifications(subscriberLocation, string.Empty, new string[] { store.NotificationClassTag });

                                allSubscriptionsValid &= result.BoolValues[0].All(value => value == true);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;

                allSubscriptionsValid = false;
            }

            return allSubscriptionsValid;
        }

        /// <summary>
        /// try to set a value to your startup file
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        internal void setStartupInstruction(string key, string value)
        {
            try
            {
                // Only an existing option element named by key is changed, and only its first
                // match; a missing file or option leaves the file untouched.
                if (File.Exists(_StartupFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver the loader does not fetch external resources referenced by
                    // the document.
                    doc.XmlResolver = null;
                    doc.Load(_StartupFilePath);

                    XmlNodeList nodes = doc.SelectNodes("/options/option[@name='" + key + "']");

                    if (nodes.Count > 0)
                    {
                        nodes[0].InnerText = value;
                        doc.Save(_StartupFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// Executes instructions from the startup file
        /// </summary>
        private void executeStartupInstructions()
        {
            try
            {
                if (File.Exists(_StartupFilePath))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(_StartupFilePath);

                    XmlNodeList nodesDeleteCache = doc.SelectNodes("/options/option[@name='DeleteCache']");

                    // DeleteCache acts once: the cache folder is removed, then the option is set
                    // back to false and saved, so later starts keep the cache. ToLower makes the
                    // "true" check case-insensitive.
                    if (nodesDeleteCache.Count > 0 && nodesDeleteCache[0].InnerText.ToLower() == "true")
                    {
                        string cacheDirectoryPath = Path.Combine(Extension.AssemblyFolder, "cache");

                        if (Directory.Exists(cacheDirectoryPath))
                        {
                            Directory.Delete(cacheDirectoryPath, true);

                            // to prevent BACnet module error (uTCPClient module errors)
                            Thread.Sleep(3000);
                        }

                        nodesDeleteCache[0].InnerText = "false";
                        doc.Save(_StartupFilePath);
                    }
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// worker to start scanning
        /// </summary>
        /// <param name="state"></param>
        private void startWorker(object state)
        {
            try
            {
                // The device response time in milliseconds, as passed to Start.
                int deviceResponseTime = Convert.ToInt32(state);

                // The reset takes the same lock as scanIAmQueueDevices, so an I-Am batch cannot
                // interleave with it.
                lock (_DiscoveredDevicesLock)
                {
                    DiscoveredDevices.Clear();
                    TagMappedObjects.Clear();
                    TagMappedProperties.Clear();
                    AddressKeyedProperties.Clear();
                    Subscriptions.Clear();
                }

                executeStartupInstructions();

                string loggingSource = typeof(BACnetConnector).ToString() + ".discoverDevicesWorker";
                // The cache is restored before the scan; devices restored into DiscoveredDevices
                // keep their entry when they answer, and scanIAmQueueDevices queues them for
                // refresh if they are FromStore or RefreshRequired.
                restoreCacheBinaryMulti(string.Empty, loggingSource, string.Empty);
                
                scanNetwork();

                // wait for processing the devices
                Thread.Sleep(1000);

                // Internal objects are recreated after a one second pause for I-Am processing; the
                // caller's response time is waited afterwards, before any value is read.
                loadInternalObjects();

                Thread.Sleep(deviceResponseTime);

                // A snapshot array is used because other threads can add properties to the
                // concurrent map during the reads.
                foreach (SimpleBACnetProperty sbp in TagMappedProperties.Values.ToArray())
                {
                    /*
                     * Properties are populated as follows:
                     * + do only populate online properties, 
                     * + only one property per time, 
                     * + wait 100ms per populate,
                     * + do overhang on nacking devices
                     */
                    if (sbp.Quality == ValueQuality.OnlineNoUpdate)
                    {
                        sbp.ReadValueFromDevice(true, true);
                        Thread.Sleep(100);
                    }
                }
            }
            catch (Exception ex)
            {
                string logPrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(logPrefix + ex.Message, EventLogEntryType.Error);
                LastException = ex;
            }
        }

        /// <summary>
        /// Returns false without queueing when Ready is false; otherwise it returns the result of
        /// queueing startWorker, so the scan runs on the thread pool and Start returns at once.
        /// </summary>
        public bool Start(int deviceResponseTime)
        {
            if (Ready)
            {
                return ThreadPool.QueueUserWorkItem(new WaitCallback(startWorker), deviceResponseTime);
            }

            return false;
        }

        #endregion service functionality
    }
}
