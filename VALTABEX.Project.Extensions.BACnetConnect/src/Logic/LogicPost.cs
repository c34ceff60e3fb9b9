/*
 * Lets requests drive a BACnet connector, mostly by passing each call straight to the
 * BACnetConnector given at construction and wrapping its answer in an anonymous object whose Value
 * property holds the result, so every caller gets the same response shape. Most forwarding methods
 * pass clientLocation and callerId through untouched and leave all checking to the connector.
 * Integer code arrays from the request are cast to BACnet enum types before forwarding. Only the
 * debug, audit, memory, settings and restart methods do their own work, against static
 * debug-engine state, machine environment variables, the garbage collector or ExtensionSettings.
 */
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;
using System;
using System.Linq;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic
{
    public class LogicPost
    {
        Extension _Unused = new Extension();
        /// <summary>
        /// Connector every forwarding method calls; SetSettings also passes it to ApplyAll, so
        /// applied settings reach the same running instance.
        /// </summary>
        BACnetConnector _DataConnector;
        /// <summary>
        /// Settings instance that SetSettings changes in place and saves; GetSettings does not read
        /// from it.
        /// </summary>
        ExtensionSettings _Settings;

        /// <summary>
        /// Only stores the references without checking them, so a null connector shows up as a
        /// NullReferenceException on the first forwarding call rather than here.
        /// </summary>
        public LogicPost(BACnetConnector dataConnector, ExtensionSettings settings)
        {
            _DataConnector = dataConnector;
            _Settings = settings;
        }

        /// <summary>
        /// Writes a debug setting to a machine-level environment variable, then has the debug
        /// engine reload, and returns the engine's state as it is afterwards. Because errors are
        /// swallowed, the returned DebugState is the only sign of whether the change took effect.
        /// </summary>
        public object SetDebugValue(string identifier, string value)
        {
            try
            {
                // The identifier is put into the variable name, so identifier "Level" writes
                // "BACnet.DebugEngine.Level"; a null identifier gives "BACnet.DebugEngine.".
                // Machine scope needs rights to change system-wide variables, and an empty or null
                // value removes the variable instead of setting it.
                System.Environment.SetEnvironmentVariable(string.Format("BACnet.DebugEngine.{0}", identifier), value, EnvironmentVariableTarget.Machine);
                // Any setting other than State also forces State to "on", so changing a detail of
                // the debug engine switches it on as a side effect; only an explicit State call
                // can turn it off.
                if (identifier != "State")
                {
                    System.Environment.SetEnvironmentVariable("BACnet.DebugEngine.State", "on", EnvironmentVariableTarget.Machine);
                }
                // Runs only when both writes succeeded, because an exception from either jumps
                // straight to the empty catch and the engine keeps its old settings.
                Connectivity.DAE.DebugEngine.UpdateFromEnvironment();
            }
            catch { }
            // Read after the catch, so a caller still gets the current state when the write
            // failed.
            return new
            {
                DebugState = Connectivity.DAE.DebugEngine.State
            };
        }

        /// <summary>
        /// Turns auditing on or off for the given method names and tags in the debug engine's
        /// static audit collections, then works out the global audit flag again from everything
        /// stored so far. The result reports the collections and the flag as they stand after the
        /// call.
        /// </summary>
        public object EnableAudit(bool active, string[] methodNames, string[] tags)
        {
            try
            {
                // A null array is skipped, so a caller can change only tags by passing null for
                // methods, and the reverse.
                if (methodNames != null)
                {
                    foreach (string methodName in methodNames)
                    {
                        // Blank or whitespace names are ignored; a name given twice is simply set
                        // twice to the same value.
                        if (!string.IsNullOrWhiteSpace(methodName))
                        {
                            // Assigning through the indexer adds a new name or overwrites an old
                            // one, so disabling keeps the name listed with false instead of
                            // removing it.
                            Connectivity.DAE.DebugEngine.AuditMethods[methodName] = active;
                        }
                    }
                }
                if (tags != null)
                {
                    foreach (string tag in tags)
                    {
                        if (!string.IsNullOrWhiteSpace(tag))
                        {
                            Connectivity.DAE.DebugEngine.AuditTags[tag] = active;
                        }
                    }
                }
                // The flag is computed again from every stored entry, not just this call's names:
                // with method A stored as true, a call with active false for tag "x" still leaves
                // AuditEnabled true because A is still on.
                Connectivity.DAE.DebugEngine.AuditEnabled = Connectivity.DAE.DebugEngine.AuditMethods.Where(m => m.Value).Select(m => m.Value).Count() > 0;
                // OR-ing in the tag check means one true entry in either collection is enough to
                // keep auditing enabled.
                Connectivity.DAE.DebugEngine.AuditEnabled |= Connectivity.DAE.DebugEngine.AuditTags.Where(t => t.Value).Select(t => t.Value).Count() > 0;
                // Auditing depends on the debug engine, so enabling it switches the engine's State
                // on through SetDebugValue; when auditing ends up disabled, State is left as it
                // was.
                if (Connectivity.DAE.DebugEngine.AuditEnabled)
                {
                    SetDebugValue("State", "on");
                }
            }
            catch { }
            return new
            {
                AuditMethods = Connectivity.DAE.DebugEngine.AuditMethods,
                AuditTags = Connectivity.DAE.DebugEngine.AuditTags,
                AuditEnabled = Connectivity.DAE.DebugEngine.AuditEnabled
            };
        }

        /// <summary>
        /// Reports managed heap size before and after a forced full collection, so callers can see
        /// how much memory was reclaimable.
        /// </summary>
        public object GarbageCollect()
        {
            // Passing false reads the current estimate without collecting.
            long memoryBeforeGC = GC.GetTotalMemory(false);
            // Passing true makes the runtime collect and wait before measuring; the order matters,
            // since reading "before" second would show the already collected heap.
            long memoryAfterGC = GC.GetTotalMemory(true);
            return new
            {
                MemoryBeforeGC = memoryBeforeGC,
                MemoryAfterGC = memoryAfterGC
            };
        }

        public object EnableTestData(string clientLocation, string callerId, bool active, int rate, string[] tags)
        {
            return new { Value = _DataConnector.enableTestData(clientLocation, callerId, active, rate, tags) };
        }

        public object GetAuthenticationToken(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.getAuthenticationToken(clientLocation, callerId) };
        }

        public object AuthenticateUser(string clientLocation, string callerId, string hash)
        {
            return new { Value = _DataConnector.authenticateUser(clientLocation, callerId, hash) };
        }

        public object ServerIsReady(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.serverIsReady(clientLocation, callerId) };
        }

        public object GetDeviceTags(string clientLocation, string callerId, bool addDeviceObjectTag)
        {
            // The fourth argument is always true here; callers of this method cannot choose it.
            return new { Value = _DataConnector.getDeviceTags(clientLocation, callerId, addDeviceObjectTag, true) };
        }

        public object GetDeviceInstances(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.getDeviceInstances(clientLocation, callerId) };
        }

        public object GetEdeDeviceTags(string clientLocation, string callerId, bool addDeviceObjectTag)
        {
            return new { Value = _DataConnector.getEdeDeviceTags(clientLocation, callerId, addDeviceObjectTag) };
        }

        public object GetObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            return new { Value = _DataConnector.getObjectTags(clientLocation, callerId, deviceTags) };
        }

        public object GetEdeObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            return new { Value = _DataConnector.getEdeObjectTags(clientLocation, callerId, deviceTags) };
        }

        public object ReadObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            return new { Value = _DataConnector.readObjectTags(clientLocation, callerId, deviceTags) };
        }

        public object GetPropertyTags(string clientLocation, string callerId, string[] objectTags, bool addDescription)
        {
            // Passes null where the filtered variants pass a property list; GetPropertyValues and
            // ReadPropertyValues do the same.
            return new { Value = _DataConnector.getPropertyTags(clientLocation, callerId, objectTags, null, addDescription) };
        }

        public object GetEdePropertyTags(string clientLocation, string callerId, string[] objectTags, bool addDescription)
        {
            return new { Value = _DataConnector.getEdePropertyTags(clientLocation, callerId, objectTags, addDescription) };
        }

        public object ReadPropertyTags(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readPropertyTags(clientLocation, callerId, objectTags) };
        }

        public object GetPropertyValues(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.getPropertyValues(clientLocation, callerId, objectTags, null) };
        }

        public object GetPropertyValuesFiltered(string clientLocation, string callerId, string[] objectTags, int[] requiredProperties)
        {
            // Each int is cast to BACnetPropertyIdentifier without checking that it names a
            // defined member, so 85 is forwarded as the enum value 85. A null requiredProperties
            // throws ArgumentNullException inside Select before the connector is called.
            return new { Value = _DataConnector.getPropertyValues(clientLocation, callerId, objectTags, requiredProperties.Select(p => (BACnetPropertyIdentifier)p).ToArray()) };
        }

        public object GetAllPropertyValuesFiltered(string clientLocation, string callerId, int deviceInstance, int[] requiredProperties)
        {
            // Chooses objects by device instance number instead of object tags; the property codes
            // are cast and null-checked the same way as in GetPropertyValuesFiltered.
            return new { Value = _DataConnector.getAllPropertyValues(clientLocation, callerId, deviceInstance, requiredProperties.Select(p => (BACnetPropertyIdentifier)p).ToArray()) };
        }

        public object GetEdePropertyValues(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.getEdePropertyValues(clientLocation, callerId, objectTags) };
        }

        public object ReadPropertyValues(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readPropertyValues(clientLocation, callerId, objectTags, null) };
        }

        public object ReadPropertyValuesFiltered(string clientLocation, string callerId, string[] objectTags, int[] requiredProperties)
        {
            return new { Value = _DataConnector.readPropertyValues(clientLocation, callerId, objectTags, requiredProperties.Select(p => (BACnetPropertyIdentifier)p).ToArray()) };
        }

        public object ReadAllPropertyValuesFiltered(string clientLocation, string callerId, int deviceInstance, int[] requiredProperties)
        {
            // Same cast and null behaviour as GetAllPropertyValuesFiltered, but calls
            // readAllPropertyValues instead of getAllPropertyValues.
            return new { Value = _DataConnector.readAllPropertyValues(clientLocation, callerId, deviceInstance, requiredProperties.Select(p => (BACnetPropertyIdentifier)p).ToArray()) };
        }

        public object GetNetworkTree(string parentNode)
        {
            return new { Value = _DataConnector.getNetworkTree(parentNode) };
        }

        public object GetNetworkTreeFiltered(string filter)
        {
            // Unlike the other forwarders, returns the connector's result directly without the
            // Value wrapper, so clients see a different response shape here.
            return _DataConnector.getNetworkTreeFiltered(filter);
        }

        public object UpdateSubscriptionChunk(string clientLocation, string callerId, string[] propertyTags, int chunkNumber, int chunkCount)
        {
            // Forwards a subscription list in parts, with chunkNumber and chunkCount telling the
            // connector which part this is; the whole-list variant below passes a fixed true flag
            // instead.
            return new { Value = _DataConnector.updateSubscriptionChunk(clientLocation, callerId, propertyTags, chunkNumber, chunkCount) };
        }

        public object UpdateSubscription(string clientLocation, string callerId, string[] propertyTags)
        {
            return new { Value = _DataConnector.updateSubscription(clientLocation, callerId, propertyTags, true) };
        }

        public object GetSubscription(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.getSubscription(clientLocation, callerId) };
        }

        public object ClearSubscription(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.clearSubscription(clientLocation, callerId) };
        }

        public object GetSubscribedValues(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.getSubscribedValues(clientLocation, callerId) };
        }

        public object VerifySubscription(string clientLocation, string callerId, string hashToVerify)
        {
            return new { Value = _DataConnector.verifySubscription(clientLocation, callerId, hashToVerify) };
        }

        public object WriteValue(string clientLocation, string callerId, string propertyTag, string value)
        {
            // The connector's IgnoreWritePriority constant is passed in place of a caller-chosen
            // priority; the WithPriority variants below forward the caller's value instead.
            return new { Value = _DataConnector.writeValue(clientLocation, callerId, propertyTag, value, BACnetConnector.IgnoreWritePriority) };
        }

        public object WriteValues(string clientLocation, string callerId, string[] propertyTags, string[] values)
        {
            return new { Value = _DataConnector.writeValues(clientLocation, callerId, propertyTags, values, BACnetConnector.IgnoreWritePriority) };
        }

        public object WriteValueWithPriority(string clientLocation, string callerId, string propertyTag, string value, int writePriority)
        {
            // writePriority is forwarded without any range check here; checking it is left to the
            // connector.
            return new { Value = _DataConnector.writeValue(clientLocation, callerId, propertyTag, value, writePriority) };
        }

        public object WriteValuesWithPriority(string clientLocation, string callerId, string[] propertyTags, string[] values, int writePriority)
        {
            return new { Value = _DataConnector.writeValues(clientLocation, callerId, propertyTags, values, writePriority) };
        }

        public object WriteInternalPresentValues(string clientLocation, string callerId, string[] objectNames, string[] values, int writePriority)
        {
            // Targets internal objects by name instead of by property tag.
            return new { Value = _DataConnector.writeInternalPresentValues(clientLocation, callerId, objectNames, values, writePriority) };
        }

        public object GetDeviceInfo(string[] deviceTags)
        {
            return new { Value = _DataConnector.getDeviceInfo(deviceTags) };
        }

        public object GetNicInfo(bool includeLoopback)
        {
            return new { Value = _DataConnector.getNicInfo(includeLoopback) };
        }

        public object GetServerInfo()
        {
            return new { Value = _DataConnector.getServerInfo() };
        }

        public object RegisterDriver(string registrationCode)
        {
            return new { Value = _DataConnector.registerDriver(registrationCode) };
        }

        public object ScanNetwork()
        {
            return new { Value = _DataConnector.scanNetwork() };
        }

        public object GetSettings()
        {
            // Built anew from configuration instead of taken from _Settings, so the blanking below
            // does not touch the settings this instance holds.
            ExtensionSettings settings = ExtensionSettings.BuildFromConfig();
            // The password is not returned in the settings.
            settings.User = string.Empty;
            // The user name is cleared as well as the password, so neither credential leaves the
            // server and clients get back empty strings.
            settings.Pass = string.Empty;
            return new { Value = settings };
        }

        public object SetSettings(ExtensionSettings settings)
        {
            // Applies the new values to the held settings and the running connector first, then
            // saves; a failed save leaves the change applied in memory but not on file.
            _Settings.ApplyAll(settings, _DataConnector);
            // The save result is wrapped in a one-element bool array to match the array-valued
            // responses of the other methods.
            return new { Value = new bool[] { _Settings.SaveToFile() } };
        }

        public object GetConfiguration()
        {
            return new { Value = _DataConnector.getConfiguration() };
        }

        public object SetConfiguration(ValueWrapper value)
        {
            return new { Value = _DataConnector.setConfiguration(value) };
        }

        public object ReadTrendLogBuffers(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readTrendLogBuffers(clientLocation, callerId, objectTags) };
        }

        public object ReadWeeklySchedules(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readWeeklySchedules(clientLocation, callerId, objectTags) };
        }

        public object WriteWeeklySchedules(ValueWrapper value)
        {
            return new { Value = _DataConnector.writeWeeklySchedules(value) };
        }

        public object ReadExceptionSchedules(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readExceptionSchedules(clientLocation, callerId, objectTags) };
        }

        public object WriteExceptionSchedules(ValueWrapper value)
        {
            return new { Value = _DataConnector.writeExceptionSchedules(value) };
        }

        public object ReadDateLists(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readDateLists(clientLocation, callerId, objectTags) };
        }

        public object WriteDateLists(ValueWrapper value)
        {
            return new { Value = _DataConnector.writeDateLists(value) };
        }

        public object ReadListOfObjectPropertyReferences(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.readListOfObjectPropertyReferences(clientLocation, callerId, objectTags) };
        }

        public object SubscribeNotifications(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.subscribeNotifications(clientLocation, callerId, objectTags) };
        }

        public object UnsubscribeNotifications(string clientLocation, string callerId, string[] objectTags)
        {
            return new { Value = _DataConnector.unsubscribeNotifications(clientLocation, callerId, objectTags) };
        }

        public object GetAlarmSummaries(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            return new { Value = _DataConnector.readEventStates(clientLocation, callerId, filterBySubscription, deviceTags) };
        }

        public object ReadAlarmSummaries(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            return new { Value = _DataConnector.readAlarmSummaries(clientLocation, callerId, filterBySubscription, deviceTags) };
        }

        public object ReadEventInformation(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            return new { Value = _DataConnector.readEventInformation(clientLocation, callerId, filterBySubscription, deviceTags) };
        }

        public object ReadEnrolmentSummaries(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            return new { Value = _DataConnector.readEnrolmentSummaries(clientLocation, callerId, filterBySubscription, deviceTags) };
        }

        public object AcknowledgeEvents(string clientLocation, string callerId, string[] objectTags, int[] eventStates, string[] timeStampsSerialized, int[] processIdentifiers)
        {
            // Event states arrive as ints and are cast to BACnetEventState one by one, unchecked;
            // a null eventStates throws before the connector is called.
            return new { Value = _DataConnector.acknowledgeEvents(clientLocation, callerId, objectTags,
                eventStates.Select(e => (BACnetEventState)e).ToArray(), timeStampsSerialized, processIdentifiers) };
        }

        public object ReadEventStates(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            return new { Value = _DataConnector.readEventStates(clientLocation, callerId, filterBySubscription, deviceTags) };
        }

        public object ImportEdeFiles(string clientLocation, string callerId, string[] edeFilePaths)
        {
            return new { Value = _DataConnector.importEdeFiles(clientLocation, callerId, edeFilePaths) };
        }

        public object DeleteEdeCache(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.deleteEdeCache(clientLocation, callerId) };
        }

        public object PersistCacheEde(string clientLocation, string callerId, string edeFilePath)
        {
            return new { Value = _DataConnector.persistCacheEde(clientLocation, callerId, edeFilePath) };
        }

        public object PersistCacheBinaryMulti(string clientLocation, string callerId, string cacheFolder)
        {
            return new { Value = _DataConnector.persistCacheBinaryMulti(clientLocation, callerId, cacheFolder) };
        }

        public object RestoreCacheBinaryMulti(string clientLocation, string callerId, string cacheFolder)
        {
            return new { Value = _DataConnector.restoreCacheBinaryMulti(clientLocation, callerId, cacheFolder) };
        }

        public object GetLogBuffer()
        {
            return new { Value = _DataConnector.getLogBuffer() };
        }

        public object GetCacheInfo(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.getCacheInfo(clientLocation, callerId) };
        }

        public object DumpCacheInfo(string clientLocation, string callerId, string infoFilePath, int[] devices, int[] objectTypes, int[] propertyIdentifiers)
        {
            // Cast turns the code arrays into BACnetObjectType and BACnetPropertyIdentifier
            // sequences without copying them into new arrays as the other methods do; the
            // connector receives them as sequences it enumerates later.
            return new { Value = _DataConnector.dumpCacheInfo(clientLocation, callerId, infoFilePath, devices, 
                objectTypes.Cast<BACnetObjectType>(), propertyIdentifiers.Cast<BACnetPropertyIdentifier>()) };
        }

        public object CreateInternalObjects(string clientLocation, string callerId, string[] sourceIDs, string[] objectNames, int[] objectTypes, string[] descriptions, int[] units, bool adjustCollection)
        {
            // Object type codes are cast to BACnetObjectType the same way as elsewhere, unchecked,
            // and a null objectTypes throws before the connector is called.
            return new { Value = _DataConnector.createInternalObjects(clientLocation, callerId, sourceIDs, objectNames, objectTypes.Select(o => (BACnetObjectType)o).ToArray(), descriptions, units, adjustCollection) };
        }

        public object ClearInternalObjects(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.clearInternalObjects(clientLocation, callerId) };
        }

        public object AddAddressBindings(string clientLocation, string callerId, string[] ipAddresses, int[] udpPorts, int[] deviceIDs, int[] networkNumbers)
        {
            return new { Value = _DataConnector.addAddressBindings(clientLocation, callerId, ipAddresses, udpPorts, deviceIDs, networkNumbers) };
        }

        public object CancelOperation(string clientLocation, string callerId)
        {
            return new { Value = _DataConnector.cancelOperation(clientLocation, callerId) };
        }

        public object RestartServer(string clientLocation)
        {
            // Restart is a static delegate on Extension; when nothing is assigned to it the call
            // reports false instead of throwing.
            bool rebooted = Extension.Restart != null ? Extension.Restart() : false;
            // Wrapped in a one-element bool array like the other boolean results.
            return new { Value = new bool[] { rebooted } };
        }

        public object StopNetworks()
        {
            // Forwarded to the connector; StartNetworks below is the counterpart for bringing the
            // networks back up.
            return new { Value = _DataConnector.stopNetworks() };
        }

        public object StartNetworks()
        {
            return new { Value = _DataConnector.startNetworks() };
        }
    }
}
