/*
 * Serves client requests for BACnet event and alarm state, alarm acknowledgement, diagnostics and
 * the device cache. Each request returns a ValueWrapper whose boolean slot 0 starts false and is
 * set true only when its try block reaches the end. Devices are found either by tag in
 * DiscoveredDevices or through TagMappedObjects. readEventStates chains the event-information,
 * enrolment-summary and alarm-summary readers, so each later reader queries only the devices whose
 * earlier reply carried a BACnet error. persistCacheBinaryMulti writes one binary file per device,
 * and restoreCacheBinaryMulti clears the shared indexes under _DiscoveredDevicesLock, deserializes
 * the files, reindexes objects and properties by tag and rescans each restored device; exceptions
 * are logged through DebugEngine rather than thrown.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;
using Newtonsoft.Json;

#endregion

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector : Identity, IOnCOVHost, IOnEventHost
    {
        #region callers
        /// <summary>
        /// Returns one BACnetEventSummary per device tag that matches a discovered device. Unknown
        /// tags are skipped silently, so the count in int slot 0 can be smaller than
        /// deviceTags.Length; for example, three tags of which one is unknown yield two summaries
        /// and a count of 2.
        /// </summary>
        internal ValueWrapper readEventInformation(
            string           clientLocation,
            string           callerId,
            bool             filterBySubscription,
            string[]         deviceTags)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false);

            try
            {
                var eventInfoSumms = new List<BACnetEventSummary>();

                foreach (var deviceTag in deviceTags)
                {
                    // Each tag does a linear scan over all discovered devices; if two devices
                    // share a tag, FirstOrDefault takes whichever the dictionary enumerates first.
                    var device = DiscoveredDevices.Values.Where(d => d.Tag == deviceTag).FirstOrDefault();
                    if (device != null)
                    {
                        // A null value passes no filter to the device read. When filtering, it
                        // becomes the instance numbers of the notification classes this client
                        // monitors, which may be an empty sequence.
                        IEnumerable<int> subscribed = null;
                        if (filterBySubscription)
                        {
                            // These queries are lazy LINQ, so the notification classes are
                            // filtered only when the device read enumerates subscribed, and they
                            // reflect the object list at that moment.
                            var notifiables = device.Objects.GetByType(BACnetObjectType.NotificationClass).Select(sbo => sbo as BACnetNotificationClass);
                            subscribed = notifiables.Where(bnc => bnc.IsMonitored(clientLocation)).Select(bnc => bnc.Instance);
                        }
                        eventInfoSumms.Add(device.ReadEventInformation(subscribed));
                    }
                }

                // The array goes into AnyValue with its length in int slot 0; the success flag is
                // set last, so a throw anywhere above leaves it false.
                wrapper.AnyValue = eventInfoSumms.ToArray();
                wrapper.SetIntValue(0, eventInfoSumms.Count);
                wrapper.SetBoolValue(identifier: 0, value: true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>
        /// Uses the same tag lookup and subscription filter as readEventInformation but asks each
        /// device for its enrolment summary; readEventStates passes only the tags whose
        /// event-information reply had BACnetError set.
        /// </summary>
        internal ValueWrapper readEnrolmentSummaries(
            string   clientLocation,
            string   callerId,
            bool     filterBySubscription,
            string[] deviceTags)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                var enrolmentSummaries = new List<BACnetEnrolmentSummary>();
                foreach (var deviceTag in deviceTags)
                {
                    var device = DiscoveredDevices.Values.Where(d => d.Tag == deviceTag).FirstOrDefault();
                    if (device != null)
                    {
                        IEnumerable<int> subscribed = null;
                        if (filterBySubscription)
                        {
                            var notifiables = device.Objects.GetByType(BACnetObjectType.NotificationClass).Select(sbo => sbo as BACnetNotificationClass);
                            subscribed = notifiables.Where(bnc => bnc.IsMonitored(clientLocation)).Select(bnc => bnc.Instance);
                        }
                        enrolmentSummaries.Add(device.ReadEnrolmentSummary(subscribed));
                    }
                }

                wrapper.AnyValue = enrolmentSummaries.ToArray();
                wrapper.SetIntValue(0, enrolmentSummaries.Count);
                wrapper.SetBoolValue(identifier: 0, value: true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>
        /// Falls back through three reads per device: event information first, then enrolment
        /// summaries for devices whose event-information summary reported an error, then alarm
        /// summaries for devices that failed both. Example: for tags A, B and C, if B and C error
        /// on event information, both go to the enrolment read; if only C errors there, C alone
        /// goes to the alarm read, and the result holds A's event summary, B's enrolment summary
        /// and C's alarm summary, with a count of 3.
        /// </summary>
        internal ValueWrapper readEventStates(
            string           clientLocation,
            string           callerId,
            bool             filterBySubscription,
            string[]         deviceTags)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                var anyEvents = new List<BACnetEventContainer>();

                // event information
                var evInfoEnvelope = readEventInformation(clientLocation, callerId, filterBySubscription, deviceTags);
                // The inner wrappers get the same clientLocation and callerId; only their AnyValue
                // arrays are used here, not their success flags.
                var eventInfoSumms = evInfoEnvelope.AnyValue as BACnetEventSummary[];

                // Collects the tags to retry with the next service; the list is reused across
                // stages and cleared between them.
                var withErrors = new List<string>();
                foreach (var summary in eventInfoSumms)
                {
                    if (summary.BACnetError)
                        withErrors.Add(summary.DeviceTag);
                    else
                        anyEvents.Add(summary);
                }

                // enrolment summaries
                var enrolment_summaries_env = 
                    readEnrolmentSummaries(clientLocation, callerId, filterBySubscription, withErrors.ToArray());
                var enrolment_summaries = enrolment_summaries_env.AnyValue as BACnetEnrolmentSummary[];

                // Cleared so that only the devices that also failed the enrolment read go on to
                // the alarm read.
                withErrors.Clear();
                foreach (var summary in enrolment_summaries)
                {
                    if (summary.BACnetError)
                        withErrors.Add(summary.DeviceTag);
                    else
                        anyEvents.Add(summary);
                }

                // alarm summaries
                var alarm_summaries_env = readAlarmSummaries(
                    clientLocation,
                    callerId,
                    filterBySubscription, 
                    withErrors.ToArray()
                );
                var alarm_summaries = alarm_summaries_env.AnyValue as BACnetAlarmSummary[];

                foreach (var summary in alarm_summaries)
                {
                    // This is the last fallback: a device that errors here adds nothing to the
                    // result and is not reported.
                    if (!summary.BACnetError)
                        anyEvents.Add(summary);
                }

                // Elements come in stage order: event-information summaries first, then enrolment
                // summaries, then alarm summaries, all held as BACnetEventContainer.
                wrapper.AnyValue = anyEvents.ToArray();
                wrapper.SetIntValue(0, anyEvents.Count);
                wrapper.SetBoolValue(identifier: 0, value: true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>
        /// The arrays are parallel, so index i of eventStates, timeStampsSerialized and
        /// processIdentifiers belongs to objectTags[i]. Each must be at least as long as
        /// objectTags, or indexing throws and the whole call returns with the failure flag. Tags
        /// missing from TagMappedObjects are skipped and are not listed as failed.
        /// </summary>
        internal ValueWrapper acknowledgeEvents(
            string           clientLocation,
            string           callerId,
            string[]         objectTags,
            BACnetEventState[] eventStates,
            string[]         timeStampsSerialized,
            int[]            processIdentifiers)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                //
                // BACnet features two services to acknowledge alarms:
                // ANSI/ASHRAE 135-2012 [lines 11336 and 11398]
                //
                var service = new CBACnetServiceAcknowledgeAlarm();

                var failed = new List<string>();
                for (int i = 0; i < objectTags.Length; i++)
                {
                    if (!TagMappedObjects.ContainsKey(objectTags[i]))
                    {
                        // skip unknown objects
                        continue;
                    }

                    // One service instance is shared by all tags, so each acknowledgement
                    // overwrites the target device, object type, instance, state and process id
                    // set for the previous tag.
                    var sbo = TagMappedObjects[objectTags[i]];

                    // not necessary to do all this for every iteration
                    service.SetDeviceID(sbo.HostingDevice.Instance);                         
                    service.SetEventObjectIdentifierObjectType(sbo.ObjectType);
                    service.SetEventObjectIdentifierInstance(sbo.Instance);                  
                    service.SetEventStateAcknowledged(eventStates[i]);

                    var deserialized = new CBACnetAny();
                    // SetString returns 0 when the string parses as a timestamp. Otherwise the
                    // copy is skipped and the service keeps whatever timestamp it held from the
                    // previous tag or from construction.
                    if (deserialized.GetASN1Parser().SetString(
                            timeStampsSerialized[i],
                            BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_TIMESTAMP) == 0)
                    {
                        service.GetTimeStamp().Copy(deserialized.GetTimeStamp()); 
                    }

                    service.SetAcknowledgingProcessIdentifier(processIdentifiers[i]);

                    // A nonzero Execute result marks the tag as failed; the class and code come
                    // from the service's error object.
                    if (service.Execute() != 0)
                    {
                        failed.Add(objectTags[i]);
                        var error = service.GetError();
                        var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                        var reason = string.Format(
                            "Write service failed: error class = {0}, error code = {1}", 
                            error.GetErrorClass(), 
                            error.GetErrorCode()
                        );
                    }
                }

                // A true flag here means the loop finished. Per-tag failures sit in string slot 0,
                // so an empty list with a true flag means every known tag was acknowledged.
                wrapper.SetStringValues(0, failed.ToArray());
                wrapper.SetBoolValue(0, true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>
        /// Returns the debug log lines that DebugEngine gives for argument 0. Unlike the other
        /// callers, the wrapper carries no client location or caller id.
        /// </summary>
        internal ValueWrapper getLogBuffer()
        {
            var wrapper = new ValueWrapper();
            wrapper.SetBoolValue(identifier: 0, value: false);

            try
            {
                wrapper.StringValues = DebugEngine.GetLogBufferAsStrings(0);
                wrapper.SetBoolValue(identifier: 0, value: true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>
        /// The int array holds, in order, the counts of discovered devices, tag-mapped objects,
        /// tag-mapped properties and subscription keys. The string array has one "key-&gt;n" entry
        /// per subscription, where n is the Count of that entry's value; a key whose value holds
        /// three items gives "key-&gt;3".
        /// </summary>
        internal ValueWrapper getCacheInfo(
            string           clientLocation,
            string           callerId)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                wrapper.SetIntValues(0, new[] { 
                    DiscoveredDevices.Count(),
                    TagMappedObjects.Count(),
                    TagMappedProperties.Count(),
                    Subscriptions.Count }
                    );

                wrapper.SetStringValues(0, Subscriptions.Select(s => s.Key + "->" + s.Value.Count.ToString()).ToArray());
                wrapper.SetBoolValue(identifier: 0, value: true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>Dumps the scraped BACnet devices info to a diagnostic file.</summary>
        /// <param name="clientLocation">Client station ID</param>
        /// <param name="callerId">Can be left blank - allows callers to tag notifications</param>
        /// <param name="infoFilePath">Diagnostic file location, created if not supplied</param>
        /// <param name="devices">Device instance IDs, no filter if empty</param>
        /// <param name="objectTypes">BACnet object types to scrape</param>
        /// <param name="propertyIdentifiers">BACnet property identifiers</param>
        /// <returns>Common structure encapsulating input and output params</returns>
        internal ValueWrapper dumpCacheInfo(
            string                         clientLocation,
            string                         callerId, 
            string                         infoFilePath, 
            int[]                          devices, 
            IEnumerable<BACnetObjectType>  objectTypes, 
            IEnumerable<BACnetPropertyIdentifier> propertyIdentifiers)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper.StringValues field returned with fail indication
            wrapper.SetBoolValue(identifier: 1, value: false); // wrapper.AnyValue field returned with fail indication

            try
            {
                // Without a path, the file goes into a cache folder beside the assembly, created
                // on demand, with the current time to the second in its name. Two dumps in the
                // same second target the same file.
                if (string.IsNullOrEmpty(infoFilePath))
                {
                    var folder = Path.Combine(Extension.AssemblyFolder, "cache");
                    if (!Directory.Exists(folder))
                        Directory.CreateDirectory(folder);

                    infoFilePath = Path.Combine(folder, string.Format("BACnet2B-CON_cache-info_{0}.txt", DateTime.Now.ToString("yyyy-MM-dd_HHmmss")));
                }

                // The lock keeps the device dictionary stable while the filter defaults are taken,
                // during the parallel walk, and through the file write.
                lock (_DiscoveredDevicesLock)
                {
                    // When IsNullOrEmpty reports true, each filter widens to everything: every
                    // known device instance, every BACnetObjectType value, and _DefaultPropertySet
                    // for properties.
                    if (devices.IsNullOrEmpty())
                        devices = DiscoveredDevices.Keys.ToArray(); // no filter

                    if (objectTypes.IsNullOrEmpty())
                        objectTypes = Enum.GetValues(typeof(BACnetObjectType)).Cast<BACnetObjectType>(); // no filter

                    if (propertyIdentifiers.IsNullOrEmpty())
                        propertyIdentifiers = _DefaultPropertySet;

                    var allDevicesInfoText = new ConcurrentBag<string>();
                    var allDevicesInfoJson = new ConcurrentBag<string>();

                    // Each device reports through found whether it matched the filters. The bags
                    // are filled in parallel and their enumeration order is unspecified, so device
                    // order in the outputs can change between runs, and text rows need not line up
                    // with JSON entries by position.
                    Parallel.ForEach(
                        source: DiscoveredDevices.Values,
                        body: (device) =>
                        {
                            var found = false;
                            string infoText, infoJson;
                            device.GetPrintableState(devices, objectTypes, propertyIdentifiers, out found, out infoText, out infoJson);

                            if (found)
                            {
                                allDevicesInfoText.Add(infoText);
                                allDevicesInfoJson.Add(infoJson);
                            }
                        }
                    );

                    // Joins each device's JSON fragment into a result array and sets total to the
                    // number of fragments; when no device matched, AnyValue is left unset here.
                    if (allDevicesInfoJson.Count > 0)
                    {
                        var json = string.Join(",", allDevicesInfoJson);
                        wrapper.AnyValue = string.Format("{{'success':true,'total':{0},'result':[{1}]}}", allDevicesInfoJson.Count, json);
                    }
                    wrapper.SetBoolValue(identifier: 1, value: true); // AnyValue contains a valid string at this point

                    // The file is written only when at least one device matched; otherwise string
                    // slot 0 is left unset. The header has three fixed columns and then one per
                    // property identifier, each named by the enum member with its first nine
                    // characters removed, all tab-separated and ending in CRLF.
                    if (allDevicesInfoText.Count > 0) 
                    {
                        // header row
                        var propertyNames = "Device ID" + "\t" + "Object type" + "\t" + "Object instance" + "\t" + string.Join("\t", propertyIdentifiers.Select(prop => prop.ToString().Remove(0, 9))) + "\r\n";
                        var text =   propertyNames + string.Join(string.Empty, allDevicesInfoText);

                        // WriteAllText replaces any existing file at this path.
                        File.WriteAllText(infoFilePath, text);
                        wrapper.SetStringValue(0, infoFilePath);
                    }
                    wrapper.SetBoolValue(0, true);
                }
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);

                // The error envelope embeds the exception message and is used only if no result
                // string was produced before the throw.
                if (wrapper.AnyValue == null)
                    wrapper.AnyValue = string.Format("{{'success':false,'total':0,'result':[],'error':'{0}'}}", ex.Message);
            }

            return wrapper;
        }

        /// <summary>Persist the discovered devices to persistent storage.</summary>
        /// <param name="clientLocation">Used for client specific COV subscription</param>
        /// <param name="callerId">Can be left blank - allows callers to tag notifications</param>
        /// <param name="cacheFolder">Persistent cache location, created if not supplied</param>
        /// <returns>Common structure encapsulating input and output params</returns>
        internal ValueWrapper persistCacheBinaryMulti(
            string clientLocation,
            string callerId,
            string cacheFolder)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                // Unlike restore, a missing folder is created here, so the writes always have a
                // destination.
                if (string.IsNullOrEmpty(cacheFolder))
                {
                    cacheFolder = Path.Combine(Extension.AssemblyFolder, "cache");
                }
                if (!Directory.Exists(cacheFolder))
                    Directory.CreateDirectory(cacheFolder);

                var persistedDeviceInstances = new ConcurrentBag<int>(); // track successful persists
                // The lock keeps DiscoveredDevices from changing while the parallel loop
                // enumerates it. Each device writes its own file, so the parallel writers never
                // share a stream.
                lock (_DiscoveredDevicesLock)
                {
                    Parallel.ForEach(
                        source : DiscoveredDevices.Values,
                        body   : (device) =>
                        {
                            // Writing object file
                            string filePath = Path.Combine(cacheFolder, device.Instance + ".device");
                            // FileMode.Create truncates a file left by an earlier persist of the
                            // same instance. Files of devices no longer discovered stay in the
                            // folder, and restore later loads every .device file it finds.
                            using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                            {
                                var bnf = new BinaryFormatter();
                                // Serialization needs the device and everything it references to
                                // be serializable. A throw for any one device ends
                                // Parallel.ForEach with an AggregateException, caught below, so
                                // the success flag stays false even though other files may already
                                // be written.
                                bnf.Serialize(fs, device); // event logging shadows serialization error
                            }

                            // An instance is recorded only after its file was serialized without a
                            // throw.
                            persistedDeviceInstances.Add(device.Instance);
                        }
                    );
                }

                // Int slot 0 receives the persisted instances in no set order, since ConcurrentBag
                // enumeration order is unspecified.
                wrapper.SetBoolValue(0, true);
                wrapper.SetStringValue(0, cacheFolder);
                wrapper.SetIntValues(0, persistedDeviceInstances.ToArray());
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }

        /// <summary>Restores BACnet device objects from persistent storage.</summary>
        /// <param name="clientLocation">Used for client specific COV subscription</param>
        /// <param name="callerId">Can be left blank - allows callers to tag notifications</param>
        /// <param name="cacheFolder">Persistent cache location, try-restore from /cache if not supplied</param>
        /// <returns>Common structure encapsulating input and output params</returns>
        internal ValueWrapper restoreCacheBinaryMulti(
            string clientLocation,
            string callerId,
            string cacheFolder)
        {
            var wrapper = new ValueWrapper { ClientLocation = clientLocation, CallerId = callerId };
            wrapper.SetBoolValue(identifier: 0, value: false); // wrapper handle returned with fail indication

            try
            {
                if (string.IsNullOrEmpty(cacheFolder))
                {
                    cacheFolder = Path.Combine(Extension.AssemblyFolder, "cache");
                }
                // A missing folder returns early with the failure flag and leaves the current
                // cache as it is.
                if (!Directory.Exists(cacheFolder))
                    return wrapper;

                // Everything is released and cleared before any file is read, so the previous
                // cache is gone even if every file later fails to load.
                lock (_DiscoveredDevicesLock)
                {
                    // First free all existing resources
                    foreach (var device in DiscoveredDevices.Values)
                    {
                        // Each device is released before the dictionary is cleared, while the
                        // references are still reachable.
                        device.Release();
                    }

                    // Remove entries from monitoring lists (discarding uploaded cache scheme)
                    DiscoveredDevices.Clear();
                    TagMappedObjects.Clear();
                    TagMappedProperties.Clear();
                    AddressKeyedProperties.Clear();
                    Subscriptions.Clear();
                    // The server device reference is reset along with the indexes; restoring the
                    // files does not set it.
                    _ServerDevice = null;
                }

                // Now load persisted device files
                var filepaths = Directory.GetFiles(cacheFolder, "*.device");

                // Files are read in parallel, and each has its own try/catch, so an unreadable
                // file or one holding another type is logged and skipped without stopping the
                // rest.
                Parallel.ForEach(
                    source: filepaths, 
                    body: (devicePath) =>
                    {
                        try
                        {
                            using (FileStream fs = new FileStream(devicePath, FileMode.Open, FileAccess.Read, FileShare.None))
                            {
                                var bnf = new BinaryFormatter();
                                // The cast throws if the file holds some other type; the per-file
                                // catch below handles it.
                                var restored = (SimpleBACnetDevice)bnf.Deserialize(fs);

                                // The lock is taken again per file because several threads add to
                                // the shared indexes. When two files hold the same instance, the
                                // first one inserted wins and the later one is not indexed, though
                                // it is still scanned below. Tags are assigned through the
                                // indexer, so a repeated tag overwrites the earlier entry.
                                lock (_DiscoveredDevicesLock)
                                {
                                    if (!DiscoveredDevices.ContainsKey(restored.Instance))
                                    {
                                        DiscoveredDevices[restored.Instance] = restored;

                                        // mark the device tag state accordingly
                                        restored.Kind = CacheItemKind.FromStore;

                                        // mark apdu-state global identifiers into the uncertain state
                                        restored.updateState(DeviceState.Uncertain);

                                        // required for I/O and source address availability
                                        restored.HostingConnector = this;

                                        // now restore the objects list
                                        foreach (var bnObj in restored.Objects)
                                        {
                                            // mark the object tag state
                                            bnObj.Kind = CacheItemKind.FromStore;

                                            // required for quality notifications
                                            bnObj.HostingDevice = restored;

                                            // index by tag
                                            TagMappedObjects[bnObj.Tag] = bnObj;

                                            // index properties already tracked from the device level
                                            foreach (var prop in bnObj.Properties)
                                            {
                                                // Marks the property as coming from the store, in
                                                // the same way as its device and object above.
                                                prop.Kind = CacheItemKind.FromStore;

                                                // properties from cache start off as unhealthy
                                                prop.Quality = ValueQuality.BadNotConnected;

                                                // required for quality notifications
                                                prop.HostingObject = bnObj;

                                                // index by tag
                                                TagMappedProperties[prop.Tag] = prop;
                                            }
                                        }
                                    }
                                }

                                // probe the device for valid network details or mark for rejection
                                scanNetwork(restored.Instance, restored.Instance, false); // low=high=<device identifier>
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logs this file's failure and moves on; the overall success flag is
                            // still set after the loop.
                            var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                            DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
                        }
                    }
                );

                // This is set once the parallel loop finishes, even if some files failed; those
                // failures appear only in the log.
                wrapper.SetBoolValue(0, true);
            }
            catch (Exception ex)
            {
                var location = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(location + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return wrapper;
        }
        #endregion callers
    }
}
