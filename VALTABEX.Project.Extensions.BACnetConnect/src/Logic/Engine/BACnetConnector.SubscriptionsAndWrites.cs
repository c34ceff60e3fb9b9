/*
 * Manages per-client BACnet subscriptions, writes to device properties and status queries,
 * returning each result in a ValueWrapper carrier. Subscriptions maps a client location to the
 * property tags it follows. Each property's SubscriberLocations records which clients follow it,
 * and a property is unsubscribed from _BACnetCache only when its last subscriber leaves. Every
 * subscription method runs under _UpdateSubscriptionLock, so they never interleave; the write and
 * info methods do not take that lock. A chunked update ends with a call whose callerId marks the
 * final chunk, and that call only persists the stored subscriptions.
 */
using com.scadaengine.bacnet;
using VALTABEX.Project.Extensions.Connectivity.B2Valtabex;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Design;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using VALTABEX.Project.Extensions.Connectivity;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector : Identity, IOnCOVHost, IOnEventHost
    {
        /// <summary>
        /// Returns a carrier whose string slot 0 holds the accepted tags, which are the requested
        /// tags that name known properties. For non-final chunks, string slot 1 also holds their
        /// current values. The call fetches any missing objects first, so tags for newly fetched
        /// objects can be accepted. When removeUnnamedItems is true, the client ends up following
        /// exactly the accepted tags. When it is false, they are only added to what the client
        /// already follows.
        /// </summary>
        internal ValueWrapper updateSubscription(string clientLocation, string callerId, string[] propertyTags, bool removeUnnamedItems)
        {
            ValueWrapper result;
            lock (_UpdateSubscriptionLock)
            {
                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	START	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };

                // Only this exact callerId string marks the final chunk; any other value is
                // treated as an ordinary chunk.
                var isFinalChunk = callerId == "VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.BACnetConnector.updateSubscriptionChunks::final";
                
                // Remove duplicates from incoming request and remove property if appended
                string[] cleanTags = propertyTags.Select(p => p.RemoveLastSegment('|')).Distinct().ToArray();

                // Fetch missing BACnet objects in tags collection on server side based on incoming request
                parallelPropertyFetcher(cleanTags);

                // Runs after the fetch so that newly fetched objects are included. Every property
                // of an object whose Kind is Physical is given the Physical kind too.
                foreach (string tag in cleanTags)
                {
                    if (TagMappedObjects.ContainsKey(tag))
                    {
                        var obj = TagMappedObjects[tag];
                        if (obj.Kind == CacheItemKind.Physical)
                        {
                            obj.Properties.ForEach(p => p.Kind = CacheItemKind.Physical);
                        }
                    }
                }

                // Creates the client's list up front, because the removal and subscription loops
                // below index Subscriptions[clientLocation] directly.
                if (!Subscriptions.ContainsKey(clientLocation))
                {
                    Subscriptions[clientLocation] = new List<string>();
                }

                // Snapshot of the known property tags, taken after the fetch above has had a
                // chance to add properties.
                string[] filteredPropertyTags = TagMappedProperties.Keys.ToArray();

                // The intersection uses the full tags, not the cleaned object tags, and it also
                // removes duplicates. Unknown tags are dropped silently. For example, input ["x",
                // "x", "y"] with only "x" known yields ["x"].
                string[] newPropertyTags = propertyTags.Intersect(filteredPropertyTags).ToArray();

                // Drops every tag the client had that is missing from this request. This happens
                // before subscribing, so a tag that stays requested is never briefly unsubscribed.
                if (removeUnnamedItems)
                {
                    try
                    {
                        var toUnsubscribe = new List<SubscriptionTarget>();
                        // ToArray takes a snapshot because the loop removes entries from the same
                        // list; enumerating the live list while removing would throw.
                        foreach (string unsubscribeTag in Subscriptions[clientLocation].Except(newPropertyTags).ToArray())
                        {
                            // If a stored tag is no longer in TagMappedProperties, the indexer
                            // throws. The catch below then skips the remaining removals and the
                            // UnsubscribeAsync call.
                            var property = TagMappedProperties[unsubscribeTag];
                            if (property.SubscriberLocations.Contains(clientLocation))
                            {
                                property.SubscriberLocations.Remove(clientLocation);
                            }
                            // Other clients may still follow this property. It is queued for
                            // unsubscription only when no subscriber location is left.
                            if (property.SubscriberLocations.Count == 0)
                            {
                                toUnsubscribe.Add(new SubscriptionTarget(property));
                            }

                            if (Subscriptions[clientLocation].Contains(unsubscribeTag))
                            {
                                Subscriptions[clientLocation].Remove(unsubscribeTag);
                            }
                        }
                        // All unsubscriptions are sent to the cache as a single batch.
                        _BACnetCache.UnsubscribeAsync(toUnsubscribe);
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                        DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                    }
                }

                try
                {
                    var toSubscribe = new List<SubscriptionTarget>();
                    // When isFinalChunk is set, the subscribe loop runs over an empty list, so the final
                    // chunk call adds nothing and only persists; earlier chunks do the
                    // subscribing.
                    foreach (string subscribeTag in isFinalChunk ? new string[0] : newPropertyTags)
                    {
                        var property = TagMappedProperties[subscribeTag];
                        if (!property.SubscriberLocations.Contains(clientLocation))
                        {
                            property.SubscriberLocations.Add(clientLocation);
                        }

                        // Attaches the default distributor once per property, under the "Default"
                        // key. Nothing is attached when DefaultValueDistributor is null.
                        if (DefaultValueDistributor != null && !property.ValueDistributors.ContainsKey("Default"))
                        {
                            // Setting up value distribution for properties only when asked for
                            property.ValueDistributors["Default"] = DefaultValueDistributor;
                            property.DistributeValueChanges = true;
                        }

                        // The property is queued even when another client already follows it, so
                        // the cache receives every requested property.
                        toSubscribe.Add(new SubscriptionTarget(property));
                        if (!Subscriptions[clientLocation].Contains(subscribeTag))
                        {
                            Subscriptions[clientLocation].Add(subscribeTag);
                        }

                        // Registers the property as its own key, without replacing an entry that
                        // is already there.
                        if (!AddressKeyedProperties.ContainsKey(property))
                        {
                            AddressKeyedProperties[property] = property;
                        }
                    }
                    // The cache subscription is requested for the whole batch. On the final chunk
                    // the batch is empty.
                    _BACnetCache.SubscribeAsync(toSubscribe);
                    
                    // The same list is handed to readAfterSubscription on a thread-pool thread.
                    // The method returns without waiting for those reads.
                    ThreadPool.QueueUserWorkItem(readAfterSubscription, toSubscribe);
                }
                catch (Exception ex)
                {
                    string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                    DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                }

                // Accepted tags are reported even if subscribing failed and the catch above logged
                // the error.
                carrier.SetStringValues(0, newPropertyTags.ToArray());

                if (isFinalChunk)
                {
                    // Persistence happens only on the final chunk, and only when
                    // PersistSubscriptions is set. Sorting first fixes the stored tag order, which
                    // is the order verifySubscription hashes.
                    if (Settings.PersistSubscriptions)
                    {
                        Subscriptions[clientLocation].Sort();
                        storeSubscriptions();
                        persistCacheBinaryMulti(clientLocation, callerId, string.Empty);
                    }
                }
                else
                {
                    B2ValtabexAdapter b2bCon = DefaultValueDistributor as B2ValtabexAdapter;
                    // Builds "tag<TAB>value<TAB>timestamp", with the timestamp to six
                    // fractional-second digits, from the property's current cached value.
                    Func<string, string> formatTagValue = (string tag) => string.Format("{0}\t{1}\t{2}", tag, TagMappedProperties[tag].Value, TagMappedProperties[tag].TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"));
                    // Tags whose value is still null are left out, so string slot 1 can be shorter
                    // than slot 0.
                    IEnumerable<string> updatedTags = newPropertyTags.Where(tag => TagMappedProperties[tag].Value != null).Select(formatTagValue);
                    carrier.SetStringValues(1, updatedTags.ToArray());
                }


                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	END	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                result = carrier;
            }
            return result;
        }

        /// <summary>
        /// Returns a copy of the client's tag list in string slot 0, with bool slot 0 set to true.
        /// An unknown client gets an empty array and is still reported as a success.
        /// </summary>
        internal ValueWrapper getSubscription(string clientLocation, string callerId)
        {
            lock (_UpdateSubscriptionLock)
            {
                var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
                carrier.SetBoolValue(0, false);
                try
                {
                    carrier.SetStringValues(0, Subscriptions.ContainsKey(clientLocation) ? Subscriptions[clientLocation].ToArray() : new string[0]);
                    carrier.SetBoolValue(0, true);
                }
                catch (Exception ex)
                {
                    string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                    DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                }
                
                return carrier;
            }
        }

        /// <summary>
        /// Removes the client from every property it follows and queues the properties left with no
        /// subscriber for one batch unsubscription. It then replaces the client's list with an
        /// empty one, so the client key remains. Bool slot 0 stays false for an unknown client or
        /// on an exception.
        /// </summary>
        internal ValueWrapper clearSubscription(string clientLocation, string callerId)
        {
            lock (_UpdateSubscriptionLock)
            {
                var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
                carrier.SetBoolValue(0, false);
                if (Subscriptions.ContainsKey(clientLocation))
                {
                    try
                    {
                        var toUnsubscribe = new List<SubscriptionTarget>();
                        // The live list can be enumerated directly here, because this loop does
                        // not modify it; the list is replaced only after the loop.
                        foreach (string unsubscribeTag in Subscriptions[clientLocation])
                        {
                            var property = TagMappedProperties[unsubscribeTag];
                            if (property.SubscriberLocations.Contains(clientLocation))
                            {
                                property.SubscriberLocations.Remove(clientLocation);
                            }
                            if (property.SubscriberLocations.Count == 0)
                            {
                                toUnsubscribe.Add(new SubscriptionTarget(property));
                            }
                        }
                        _BACnetCache.UnsubscribeAsync(toUnsubscribe);
                        Subscriptions[clientLocation] = new List<string>();
                        carrier.SetBoolValue(0, true);
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                        DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                    }
                }
                
                // Subscriptions are stored even when the client was unknown, unless the controller
                // is stopping.
                if (!Controller.Stopping)
                {
                    if (Settings.PersistSubscriptions)
                    {
                        storeSubscriptions();
                    }
                }
                return carrier;
            }
        }

        /// <summary>
        /// Lists the client's subscribed tags that currently have a non-null value. Bool slot 0 is
        /// true for a known client, and false for an unknown client or on an exception.
        /// </summary>
        internal ValueWrapper getSubscribedValues(string clientLocation, string callerId)
        {
            lock (_UpdateSubscriptionLock)
            {
                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	START	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
                carrier.SetBoolValue(0, false);
                try
                {
                    if (Subscriptions.ContainsKey(clientLocation))
                    {
                        Func<string, string> formatTagValue = null;
                        B2ValtabexAdapter b2bCon = DefaultValueDistributor as B2ValtabexAdapter;
                        if (b2bCon != null)
                        {
                            // Unlike updateSubscription, entries here carry only the tag and the
                            // creation time, not the value. Values are only produced when the
                            // distributor is a B2ValtabexAdapter; otherwise success is still
                            // reported with no strings.
                            formatTagValue = (string tag) => string.Format("{0}\t{1}", tag, TagMappedProperties[tag].TimeStamp.ToString("yyyy-MM-ddTHH:mm:ss.ffffff"));
                            // Unlike updateSubscription, this checks ContainsKey, so a stored tag
                            // whose property has gone away is skipped instead of throwing.
                            IEnumerable<string> updatedTags = Subscriptions[clientLocation].Where(tag => TagMappedProperties.ContainsKey(tag) && TagMappedProperties[tag].Value != null).Select(formatTagValue);
                            carrier.SetStringValues(0, updatedTags.ToArray());
                        }
                        carrier.SetBoolValue(0, true);
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                    DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                }

                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	END	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                return carrier;
            }
        }

        /// <summary>
        /// Compares hashToVerify with the MD5 of the client's tags, joined without a separator, and
        /// puts the result in bool slot 1. Bool slot 0 is true only for a known client whose hash
        /// was computed. The hash depends on tag order, so the same tags in a different order do
        /// not match.
        /// </summary>
        internal ValueWrapper verifySubscription(string clientLocation, string callerId, string hashToVerify)
        {
            lock (_UpdateSubscriptionLock)
            {
                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	START	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
                carrier.SetBoolValue(0, false);
                try
                {
                    if (Subscriptions.ContainsKey(clientLocation))
                    {
                        string concatTags = string.Join(string.Empty, Subscriptions[clientLocation]);
                        var md5 = new MD5CryptoServiceProvider();
                        // Encoding.Default is the system's ANSI code page, so non-ASCII tags can
                        // give different bytes on machines with different code pages.
                        byte[] bytes = Encoding.Default.GetBytes(concatTags);
                        byte[] hash = md5.ComputeHash(bytes);
                        // BitConverter.ToString gives uppercase hex byte pairs separated by
                        // hyphens, such as "0A-1B-…". The comparison below is an exact,
                        // case-sensitive string match, so hashToVerify must use this format.
                        string md5OfConcatTags = BitConverter.ToString(hash);
                        carrier.SetBoolValue(1, hashToVerify == md5OfConcatTags);
                        carrier.SetBoolValue(0, true);
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                    DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                }

                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name)) DebugEngine.CreateLogEntry($@"{MethodBase.GetCurrentMethod().Name}	END	{((clientLocation))}", EventLogEntryType.SuccessAudit);
                return carrier;
            }
        }

        /// <summary>
        /// Writes one value to the property named by the tag. Bool slot 0 carries
        /// WriteValueToDevice's result, and it stays false for an unknown tag or on an exception.
        /// The IgnoreWritePriority value is replaced by the configured default priority before the
        /// write.
        /// </summary>
        internal ValueWrapper writeValue(string clientLocation, string callerId, string propertyTag, string value, int writePriority)
        {
            var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
            carrier.SetBoolValue(0, false);
            writePriority = writePriority == IgnoreWritePriority ? Settings.BACnetWritePriority : writePriority;
            try
            {
                if (TagMappedProperties.ContainsKey(propertyTag))
                {
                    try
                    {
                        var property = TagMappedProperties[propertyTag];
                        carrier.SetBoolValue(0, property.WriteValueToDevice(value, writePriority, true));
                    }
                    catch (Exception ex)
                    {
                        string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                        DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                    }
                }
                // The log entry is written whenever the WriteProperty flag is set, including for
                // unknown tags. It embeds the carrier's string form.
                if (Settings.LogLevel.HasFlag(LogLevels.WriteProperty))
                {
                    string entry = $@"WriteProperty	{propertyTag}	{value}	{carrier}";
                    DebugEngine.AppendToProjectLogFileAsync(entry, EventLogEntryType.Information);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return carrier;
        }

        /// <summary>
        /// Writes tag/value pairs one by one through writeValue and returns one result per tag in
        /// bool slot 0. Pairs beyond the shorter array are not written. For example, 3 tags with 2
        /// values give [r0, r1, false].
        /// </summary>
        internal ValueWrapper writeValues(string clientLocation, string callerId, string[] propertyTags, string[] values, int writePriority)
        {
            var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
            writePriority = writePriority == IgnoreWritePriority ? Settings.BACnetWritePriority : writePriority;
            bool[] returnValues = new bool[propertyTags.Length];
            try
            {
                int count = Math.Min(propertyTags.Length, values.Length);
                for (int i = 0; i < count; i++)
                {
                    // The priority passed on is already resolved, so writeValue applies it as
                    // given.
                    returnValues[i] = writeValue(clientLocation, callerId, propertyTags[i], values[i], writePriority).GetBoolValue(0);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            carrier.SetBoolValues(0, returnValues);
            return carrier;
        }

        /// <summary>
        /// Writes present values of objects on the connector's own ServerDevice, looked up by name.
        /// Results come back per name in bool slot 0. If ServerDevice is null, the method returns
        /// early, before any bool values are set on the carrier.
        /// </summary>
        internal ValueWrapper writeInternalPresentValues(string clientLocation, string callerId, string[] objectNames, string[] values, int writePriority)
        {
            var carrier = new ValueWrapper() { ClientLocation = clientLocation, CallerId = callerId };
            writePriority = writePriority == IgnoreWritePriority ? Settings.BACnetWritePriority : writePriority;
            bool[] returnValues = new bool[objectNames.Length];
            try
            {
                if (ServerDevice == null)
                {
                    return carrier;
                }
                int count = Math.Min(objectNames.Length, values.Length);
                for (int i = 0; i < count; i++)
                {
                    // Replaces "|" with "_" before the lookup, so "a|b" is looked up as the object
                    // name "a_b".
                    string objectName = objectNames[i].Replace("|", "_");
                    // Only names that were found are cached in _InternalWriteLookup, so a missing
                    // name is searched again on every call.
                    if (!_InternalWriteLookup.ContainsKey(objectName))
                    {
                        SimpleBACnetProperty property = ServerDevice.Objects.Where(o => o.Name == objectName).Select(o => o.Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_PRESENT_VALUE)).FirstOrDefault();
                        if (property != null)
                        {
                            _InternalWriteLookup[objectName] = property;
                        }
                    }
                    if (_InternalWriteLookup.ContainsKey(objectName))
                    {
                        // The write goes through the property's Tag, so it fails unless that tag
                        // is also a key in TagMappedProperties.
                        returnValues[i] = writeValue(clientLocation, callerId, _InternalWriteLookup[objectName].Tag, values[i], writePriority).GetBoolValue(0);
                    }
                    else
                    {
                        returnValues[i] = false;
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            carrier.SetBoolValues(0, returnValues);
            return carrier;
        }

        /// <summary>
        /// Fills one string slot per requested tag, in input order, with the ISO 8601 last-alive
        /// state of the first discovered device that has that tag. Unknown tags get an empty
        /// string. An exception leaves the remaining slots unset.
        /// </summary>
        internal ValueWrapper getDeviceInfo(string[] deviceTags)
        {
            var carrier = new ValueWrapper(deviceTags.Length, 0, 0, 0);
            int idx = 0;
            try
            {
                foreach (string deviceTag in deviceTags)
                {
                    var deviceSelection = DiscoveredDevices.Values.Where(d => d.Tag == deviceTag);
                    carrier.SetStringValue(idx++, deviceSelection.Count() > 0 ? deviceSelection.First().LastAliveState.ToIso8601String() : string.Empty);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return carrier;
        }

        /// <summary>
        /// Reports Ethernet and Wi-Fi interfaces that are up. String slot i holds the id, name and
        /// first IPv4 address, which is null when the interface has none. AnyValue holds the same
        /// data as a list of objects.
        /// </summary>
        internal ValueWrapper getNicInfo(bool includeLoopback)
        {
            var carrier = new ValueWrapper();
            try
            {
                var values = new List<object>();
                var interfaces = NetworkInterface.GetAllNetworkInterfaces().Where(ifc => (ifc.NetworkInterfaceType == NetworkInterfaceType.Ethernet || ifc.NetworkInterfaceType == NetworkInterfaceType.Wireless80211) && ifc.OperationalStatus == OperationalStatus.Up && ifc.NetworkInterfaceType != (includeLoopback ? NetworkInterfaceType.Loopback : NetworkInterfaceType.Unknown));
                // The carrier is rebuilt once the interface count is known. If an exception
                // occurs, the empty carrier or a partly filled one is returned.
                carrier = new ValueWrapper(interfaces.Count(), 0, 0, 0);
                foreach (var ifc in interfaces)
                {
                    var ipAdresses = ifc.GetIPProperties().UnicastAddresses.Where(ipAddressInfo => ipAddressInfo.Address.AddressFamily == AddressFamily.InterNetwork).Select(ipAddressInfo => ipAddressInfo.Address.ToString());
                    // values.Count is used as the slot index, so each interface's slot matches its
                    // position in the AnyValue list.
                    carrier.SetStringValues(values.Count, ifc.Id, ifc.Name, ipAdresses.FirstOrDefault());
                    values.Add(new
                    {
                        Id = ifc.Id,
                        Name = ifc.Name,
                        IpAddress = ipAdresses.FirstOrDefault()
                    });
                }
                carrier.AnyValue = values;
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return carrier;
        }

        /// <summary>
        /// Collects a server status summary into AnyValue and also copies it into typed slots:
        /// eight string, three int and one double, matching the carrier's constructor arguments.
        /// </summary>
        internal ValueWrapper getServerInfo()
        {
            var carrier = new ValueWrapper(8,3,1,0);
            try
            {
                string[] connections = new string[0];
                B2ValtabexAdapter b2bCon = DefaultValueDistributor as B2ValtabexAdapter;
                if (b2bCon != null)
                {
                    // Connections stays an empty array unless the default distributor is a
                    // B2ValtabexAdapter.
                    connections = b2bCon.Connections;
                }
                var summary = new
                {
                    StartupTime = StartupTime.ToIso8601String(),
                    Uptime = DateTime.UtcNow - StartupTime,
                    DeviceCount = DiscoveredDevices.Count,
                    Subscribers = Subscriptions.Keys.ToArray(),
                    Connections = connections,
                    RegistrationState = (int)RegistrationState,
                    EvalDaysLeft = _BACnetModule.GetRegistration().GetDaysLeft(),
                    FullVersionSerial = _BACnetModule.GetRegistration().GetSerialNumber(),
                    EvalVersionSerial = _BACnetModule.GetRegistration().GetEvaluationSerialNumber(),
                    ServerVersion = _ProductVersion,
                    LatestDeviceDiscovery = LatestDeviceDiscovery.ToIso8601String(),
                    UsedBACnetLocalIp = UsedBACnetLocalIp
                };
                carrier.AnyValue = summary;
                
                carrier.SetStringValue(0, summary.StartupTime);
                carrier.SetStringValues(1, summary.Subscribers);
                carrier.SetStringValues(2, summary.Connections);
                carrier.SetStringValue(3, summary.FullVersionSerial);
                carrier.SetStringValue(4, summary.EvalVersionSerial);
                carrier.SetStringValue(5, summary.ServerVersion);
                carrier.SetStringValue(6, summary.LatestDeviceDiscovery);
                carrier.SetStringValue(7, summary.UsedBACnetLocalIp);

                carrier.SetIntValue(0, summary.DeviceCount);
                carrier.SetIntValue(1, summary.RegistrationState);
                carrier.SetIntValue(2, summary.EvalDaysLeft);

                // Uptime is sent as total seconds measured from StartupTime against UtcNow.
                carrier.SetDoubleValue(0, summary.Uptime.TotalSeconds);
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return carrier;
        }

        /// <summary>
        /// Bool slot 0 is true only when Register returns 0. Any other return value, or an
        /// exception, leaves it false.
        /// </summary>
        internal ValueWrapper registerDriver(string registrationCode)
        {
            var carrier = new ValueWrapper();
            carrier.SetBoolValues(0, false);
            try
            {
                var result = _BACnetModule.GetRegistration().Register(registrationCode);
                if (result == 0)
                {
                    carrier.SetBoolValues(0, true);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = $@"[{MethodBase.GetCurrentMethod().Name}] ";
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return carrier;
        }
    }
}
