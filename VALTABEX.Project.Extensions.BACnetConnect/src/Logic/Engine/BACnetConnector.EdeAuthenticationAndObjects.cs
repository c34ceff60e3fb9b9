/*
 * Handles the client requests for EDE import and export, test data, login, and device and object
 * queries, all against the connector's shared device and tag caches. Each request method builds a
 * ValueWrapper that carries the caller's location and id, fills its slots, logs any exception
 * instead of throwing it, and returns the wrapper. importEdeFiles fills EdeDevices,
 * TagMappedEdeObjects and TagMappedEdeProperties, and deleteEdeCache empties them again.
 * getAuthenticationToken stores a short-lived salt under the caller id, and authenticateUser
 * consumes it, so the two must be called in that order. readObjectTags registers a per-caller
 * cancel flag in _CancelFlags for the length of its run.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.BACnetConnect.Properties;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;
using static VALTABEX.Project.Extensions.Connectivity.DAE.DebugEngine;

#endregion

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// Stellt die Schnittstelle des BACnet-Konnektors zur Verfügung.
    /// </summary>
    public partial class BACnetConnector : Identity,
        IOnCOVHost,
        IOnEventHost
    {
        #region Überladungen - eDevOp

        /// <summary>
        /// Each path is read line by line, and every line before the data column header is skipped.
        /// Once InitializeDataColumnIndices accepts the header, each following line is parsed with
        /// CreateFromDataRow, and rows that yield null are dropped. The bool result for a path is
        /// true only when its header was accepted. An exception stops the whole import, so the
        /// paths after the failing one keep whatever default the wrapper holds.
        /// </summary>
        internal ValueWrapper importEdeFiles(string clientLocation, string callerId, string[] edeFilePaths)
        {
            ValueWrapper returnWrapper = new ValueWrapper(0, 0, 0, edeFilePaths.Length)
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                for (int i = 0; i < edeFilePaths.Length; i++)
                {
                    // This flag switches the loop from looking for the header to parsing rows, and
                    // it also becomes the file's result. A missing file leaves it false.
                    bool isdelimited = false;
                    if (File.Exists(edeFilePaths[i]))
                    {
                        List<EdeObjectContainer> objectContainers = new List<EdeObjectContainer>();
                        IEnumerable<string> readLines = File.ReadLines(edeFilePaths[i]);
                        foreach (string readLine in readLines)
                        {
                            if (isdelimited)
                            {
                                EdeObjectContainer objectContainer = EdeObjectContainer.CreateFromDataRow(readLine);
                                if (objectContainer != null)
                                {
                                    objectContainers.Add(objectContainer);
                                }
                            }
                            else if (EdeObjectContainer.IsDataColumnHeaderLine(readLine))
                            {
                                // Column indices are set on the EdeObjectContainer type itself, so
                                // the later CreateFromDataRow calls use them. If the header is
                                // rejected, reading stops and the file adds no objects.
                                if (EdeObjectContainer.InitializeDataColumnIndices(readLine)) { isdelimited = true; }
                                else { break; }
                            }
                        }
                        // Rows are grouped by their device instance column. For example, all rows
                        // naming device instance 100, including that device's own row, form one
                        // group.
                        IEnumerable<IGrouping<int, EdeObjectContainer>> groupedObjectContainers = from objectContainer in objectContainers
                                                                                                  group objectContainer by objectContainer.DeviceObjInstance;
                        foreach (IGrouping<int, EdeObjectContainer> objectContainerGroup in groupedObjectContainers)
                        {
                            IEnumerable<EdeObjectContainer> deviceObjectContainers = objectContainerGroup.Where(item => item.ObjectType == BACnetObjectType.OBJECT_DEVICE);
                            // A group without a device-type row is skipped, so none of its objects
                            // are imported.
                            if (deviceObjectContainers.Count() == 0) { continue; }
                            else
                            {
                                // If a group holds several device rows, only the first one defines
                                // the device. All of them still become objects in the loop below,
                                // because that loop walks the whole group.
                                EdeObjectContainer deviceObjectContainer = deviceObjectContainers.First();
                                SimpleBACnetDevice bacnetDevice = new SimpleBACnetDevice(deviceObjectContainer.ObjectInstance, 0, BACnetSegmentation.SEGMENTATION_NONE, null, null) { Kind = CacheItemKind.FromEde };
                                bacnetDevice.updateNameAndTag(deviceObjectContainer.ObjectName);
                                // An empty Description column falls back to the object name.
                                bacnetDevice.Description = (string.IsNullOrEmpty(deviceObjectContainer.Description)) ? deviceObjectContainer.ObjectName : deviceObjectContainer.Description;
                                bacnetDevice.updateState(DeviceState.EdeDefined);
                                foreach (EdeObjectContainer objectContainer in objectContainerGroup)
                                {
                                    // Wenn gefordert, Objektidentifikation an Namen anfügen
                                    if (SimpleBACnetBase.TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.AppendObjectIdentifier) && !string.IsNullOrEmpty(objectContainer.ObjectName))
                                    {
                                        // For example, an object named Temp whose type casts to 2
                                        // and whose instance is 7 becomes "Temp [2,7]". The
                                        // container itself is changed, so the descriptions and
                                        // tags built below use the extended name.
                                        objectContainer.ObjectName = $"{objectContainer.ObjectName} [{(int) objectContainer.ObjectType},{objectContainer.ObjectInstance}]";
                                    }
                                    SimpleBACnetObject bacnetObject = new SimpleBACnetObject(bacnetDevice, objectContainer.ObjectType, objectContainer.ObjectInstance, objectContainer.ObjectName) { Kind = CacheItemKind.FromEde };
                                    // The fallback description joins the device description and
                                    // the object name, for example "AHU1.Temp".
                                    bacnetObject.Description = (string.IsNullOrEmpty(objectContainer.Description)) ? $"{bacnetDevice.Description}.{objectContainer.ObjectName}" : objectContainer.Description;
                                    // One property is created for each identifier the object type
                                    // requires, and each is filled from the row.
                                    foreach (BACnetPropertyIdentifier propertyIdentifier in bacnetObject.RequiredBACnetPropertyIdentifiers)
                                    {
                                        SimpleBACnetProperty bacnetProperty = new SimpleBACnetProperty(bacnetObject, propertyIdentifier) { Kind = CacheItemKind.FromEde };
                                        // Present value gets the object description unchanged, so
                                        // it reads like the object. Every other property appends
                                        // its own name, for example "AHU1.Temp.Units".
                                        bacnetProperty.Description = (propertyIdentifier == BACnetPropertyIdentifier.PROP_PRESENT_VALUE) ? bacnetObject.Description : $"{bacnetObject.Description}.{bacnetProperty.Name}";
                                        switch (propertyIdentifier)
                                        {
                                            // Identifier and type come from the object itself
                                            // rather than from row columns. Every other required
                                            // property takes its value from the matching column.
                                            case BACnetPropertyIdentifier.PROP_OBJECT_IDENTIFIER:
                                                bacnetProperty.SetValueEde(bacnetObject.ObjectIdentifierLiteral);
                                                break;
                                            case BACnetPropertyIdentifier.PROP_OBJECT_TYPE:
                                                bacnetProperty.SetValueEde((int) objectContainer.ObjectType);
                                                break;
                                            default:
                                                bacnetProperty.SetValueEde(objectContainer.GetPropertyValue(propertyIdentifier));
                                                break;
                                        }
                                        bacnetObject.Properties.Add(bacnetProperty);
                                    }
                                    // A priority array is added only when the object has a present
                                    // value, its required list lacks a priority array (so no
                                    // duplicate arises), and the commandable column reads Y after
                                    // trimming, in any case. The new property gets an empty value.
                                    if (bacnetObject.IsPropertyRequired(BACnetPropertyIdentifier.PROP_PRESENT_VALUE) && !bacnetObject.IsPropertyRequired(BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY) && objectContainer.GetKeyedValue("commandable").Trim().ToUpper() == "Y")
                                    {
                                        SimpleBACnetProperty bacnetProperty = new SimpleBACnetProperty(bacnetObject, BACnetPropertyIdentifier.PROP_PRIORITY_ARRAY) { Kind = CacheItemKind.FromEde };
                                        bacnetProperty.Description = $"{bacnetObject.Description}.{bacnetProperty.Name}";
                                        bacnetProperty.SetValueEde(string.Empty);
                                        bacnetObject.Properties.Add(bacnetProperty);
                                    }
                                    // The identifiers already attached are handed over, and each
                                    // pair returned is added as a further property with its value
                                    // from the row.
                                    IEnumerable<BACnetPropertyIdentifier> setPropertyIdentifer = bacnetObject.Properties.Select(p => p.PropertyIdentifier);
                                    foreach (KeyValuePair<BACnetPropertyIdentifier, string> setProperty in objectContainer.GetPropertyIdentifiersWithNonEmptyValues(setPropertyIdentifer))
                                    {
                                        SimpleBACnetProperty bacnetProperty = new SimpleBACnetProperty(bacnetObject, setProperty.Key) { Kind = CacheItemKind.FromEde };
                                        bacnetProperty.Description = $"{bacnetObject.Description}.{bacnetProperty.Name}";
                                        bacnetProperty.SetValueEde(setProperty.Value);
                                        bacnetObject.Properties.Add(bacnetProperty);
                                    }
                                    bacnetDevice.Objects.Add(bacnetObject);
                                }
                                // The device is keyed by its instance, so importing the same
                                // instance again, even from a later file, replaces the earlier
                                // device.
                                EdeDevices[deviceObjectContainer.ObjectInstance] = bacnetDevice;

                                // The tag maps are filled only after the device is complete.
                                // Entries with the same tag as an earlier import are overwritten.
                                foreach (SimpleBACnetObject bacnetObject in bacnetDevice.Objects)
                                {
                                    TagMappedEdeObjects[bacnetObject.Tag] = bacnetObject;
                                    foreach (SimpleBACnetProperty bacnetProperty in bacnetObject.Properties)
                                    {
                                        TagMappedEdeProperties[bacnetProperty.Tag] = bacnetProperty;
                                    }
                                }
                            }
                        }
                    }
                    // Reached for every index, including missing files, which report false.
                    returnWrapper.SetBoolValue(i, isdelimited);
                }
            }
            catch (Exception exc)
            {
                // Log lines are prefixed with the method name in brackets, the same pattern every
                // method here uses.
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// Empties only the three EDE collections. Discovered devices and the live tag maps are
        /// left as they are. Bool slot 0 reports true once all three are cleared.
        /// </summary>
        internal ValueWrapper deleteEdeCache(string clientLocation, string callerId)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                EdeDevices.Clear();
                TagMappedEdeObjects.Clear();
                TagMappedEdeProperties.Clear();
                returnWrapper.SetBoolValue(0, true);
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// Writes the discovered devices, not the EDE cache, to the given path. The text starts
        /// with the EdeTemplate resource and continues with each device's lines, taken from
        /// ToEdeFileStrings and joined by newlines.
        /// </summary>
        internal ValueWrapper persistCacheEde(string clientLocation, string callerId, string edeFilePath)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            // Preset to false, so any exception leaves the result reporting failure.
            returnWrapper.SetBoolValue(0, false);
            try
            {
                StringBuilder fileContent = new StringBuilder(Resources.EdeTemplate);
                foreach (SimpleBACnetDevice bacnetDevice in DiscoveredDevices.Values)
                {
                    string deviceString = string.Join(Environment.NewLine, bacnetDevice.ToEdeFileStrings());
                    fileContent.AppendLine(deviceString);
                }
                // File.WriteAllText overwrites an existing file.
                File.WriteAllText(edeFilePath, fileContent.ToString());
                returnWrapper.SetBoolValue(0, true);
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }
        #endregion

        #region Überladungen - Tests

        /// <summary>
        /// Switches test data on or off for each tag found in TagMappedProperties. A tag that is
        /// not found, or whose call fails, reports false at its index. The whole batch runs under
        /// _UpdateSubscriptionLock.
        /// </summary>
        internal ValueWrapper enableTestData(string clientLocation, string callerId, bool active, int rate, string[] tags)
        {
            ValueWrapper returnWrapper = new ValueWrapper(0, 0, 0, tags.Length)
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };

            // ReSharper disable once JoinDeclarationAndInitializer
            bool success;
            try
            {
                lock (_UpdateSubscriptionLock)
                {
                    for (int i = 0; i < tags.Length; i++)
                    {
                        if (TagMappedProperties.ContainsKey(tags[i]))
                        {
                            success = TagMappedProperties[tags[i]].enableTestData(active, rate);
                            // Only successful activations are followed by a 2 ms pause. For
                            // example, enabling 100 tags holds the lock for at least about 200 ms.
                            if (active && success) { Thread.Sleep(2); }
                            returnWrapper.SetBoolValue(i, success);
                        }
                        else { returnWrapper.SetBoolValue(i, false); }
                    }
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }
        #endregion

        #region Überladungen - Authentication

        /// <summary>
        /// Creates a challenge that is valid for three minutes of local time and uses a new GUID
        /// string as its salt. It is stored under the caller id, which replaces any pending token
        /// for that caller, and it is returned as an anonymous object with a token property.
        /// </summary>
        internal ValueWrapper getAuthenticationToken(string clientLocation, string callerId)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                AuthenticationToken authToken = new AuthenticationToken()
                {
                    Salt = Guid.NewGuid().ToString(),
                    ValidUntil = DateTime.Now.AddMinutes(3.0)
                };
                // authenticateUser looks the token up under this same key.
                _AuthenticationTokens[callerId] = authToken;
                returnWrapper.AnyValue = new { token = authToken };
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// Rebuilds the expected hash as SHA-256 over the UTF-8 bytes of the salt, then the
        /// configured user, then the configured pass. The digest is written as lowercase hex with
        /// two characters per byte, which gives 64 characters.
        /// </summary>
        private bool verifyHash(string hash, string salt)
        {
            string input = $"{salt}{Settings.User}{Settings.Pass}";
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);
            var sha256 = new SHA256Managed();
            byte[] outputBytes = sha256.ComputeHash(inputBytes);
            StringBuilder sb = new StringBuilder(outputBytes.Length * 2);
            foreach (byte oByte in outputBytes) 
            { 
                sb.AppendFormat("{0:x2}", oByte);
            }
            // The string comparison is ordinal and case-sensitive, so the same digest written in
            // uppercase hex does not match.
            return (hash == sb.ToString());
        }

        /// <summary>
        /// Checks the client's hash against the salt issued by getAuthenticationToken for the same
        /// caller id. The result is an anonymous object with a verified flag. It is false when
        /// there is no token, the token has expired, the hash differs, or an exception occurs.
        /// </summary>
        internal ValueWrapper authenticateUser(string clientLocation, string callerId, string hash)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            bool isVerified = false;
            try
            {
                if (_AuthenticationTokens.ContainsKey(callerId))
                {
                    AuthenticationToken authToken = _AuthenticationTokens[callerId];
                    // The token is removed before the expiry and hash checks, so each token allows
                    // exactly one attempt, successful or not.
                    _AuthenticationTokens.Remove(callerId);
                    if (authToken.ValidUntil > DateTime.Now)
                    {
                        isVerified = verifyHash(hash, authToken.Salt);
                    }
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            finally
            {
                // Set in finally, so the verified flag is present even after an exception.
                returnWrapper.AnyValue = new { verified = isVerified };
            }
            return returnWrapper;
        }

        #endregion
        #region Überladungen - Abfragens
        /// <summary>
        /// Reports the Ready flag in bool slot 0. String slots 0 to 2 hold the product version, the
        /// startup time as ISO 8601, and the local IP used for BACnet.
        /// </summary>
        internal ValueWrapper serverIsReady(string clientLocation, string callerId)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                returnWrapper.SetBoolValue(0, Ready);
                returnWrapper.SetStringValue(0, _ProductVersion);
                returnWrapper.SetStringValue(1, StartupTime.ToIso8601String());
                returnWrapper.SetStringValue(2, UsedBACnetLocalIp);
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }
        /// <summary>
        /// String array 0 holds the tags of every discovered device that is not in the Uncertain
        /// state. If requested, string array 1 holds the matching device object tags and bool array
        /// 0 holds the online flags. All arrays follow the same device order, so one index
        /// addresses one device. The first constructor argument is 2 when array 1 is filled and 1
        /// otherwise.
        /// </summary>
        internal ValueWrapper getDeviceTags(string clientLocation, string callerId, bool addDeviceObjectTag, bool addValtabexDeviceOnlinePropertyValue)
        {
            ValueWrapper returnWrapper = new ValueWrapper(addDeviceObjectTag?2:1, 0, 0, 0)
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                lock (_DiscoveredDevicesLock)
                {
                    // Materialised under _DiscoveredDevicesLock so that all output arrays come
                    // from one snapshot.
                    SimpleBACnetDevice[] availableDiscoveredDevices = DiscoveredDevices.Values.Where(discoveredDevice => discoveredDevice.State != DeviceState.Uncertain).ToArray();

                    returnWrapper.SetStringValues(0, availableDiscoveredDevices.Select(d => d.Tag).ToArray());

                    // Yields the first device-type object of each device, or null if it has none.
                    // The sequence is lazy and is evaluated again by each use below.
                    IEnumerable<SimpleBACnetObject> deviceObjects = availableDiscoveredDevices.Select(device => new { device, deviceObject = device.Objects.GetByType(BACnetObjectType.OBJECT_DEVICE).FirstOrDefault() }).Select(d => d.deviceObject);
                    if (addDeviceObjectTag)
                    {
                        // An empty string stands in for a missing device object, so the positions
                        // stay aligned with array 0.
                        returnWrapper.SetStringValues(1, deviceObjects.Select(dobj => (dobj != null) ? dobj.Tag : string.Empty).ToArray());
                    }
                    if (addValtabexDeviceOnlinePropertyValue)
                    {
                        returnWrapper.SetBoolValues(0, deviceObjects.Select(dobj =>
                        {
                            bool val = false;
                            if (dobj != null)
                            {
                                // The flag is read from the device object's online property. A
                                // value that is not a string, or that bool.TryParse rejects,
                                // leaves it false, and so does a missing object or property.
                                SimpleBACnetProperty onlineStatusProp = dobj.Properties.GetByIdentifier(BACnetPropertyIdentifier.PROP_BCONDEVICE_ONLINE);
                                if (onlineStatusProp != null)
                                {
                                    string strVal = onlineStatusProp.Value as string;
                                    bool.TryParse(strVal, out val);
                                }
                            }
                            return val;
                        }
                                ).ToArray());
                    }
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// Returns the instance numbers of all discovered devices that are not in the Uncertain
        /// state, as int array 0, read under _DiscoveredDevicesLock.
        /// </summary>
        internal ValueWrapper getDeviceInstances(string clientLocation, string callerId)
        {
            ValueWrapper returnWrapper = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                lock (_DiscoveredDevicesLock)
                {
                    int[] devices = DiscoveredDevices.Values.Where(d => d.State != DeviceState.Uncertain).Select(d => d.Instance).ToArray();

                    returnWrapper.SetIntValues(0, devices);
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// For each requested device tag at index i, string array i holds that device's object tags
        /// and int array i holds their object types cast to int. Tags with no matching device give
        /// empty arrays. If several devices share a tag, only the first is used.
        /// </summary>
        internal ValueWrapper getObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            ValueWrapper returnWrapper = new ValueWrapper(deviceTags.Length, 0, 0, 0)
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            try
            {
                int i = 0;
                foreach (string deviceTag in deviceTags)
                {
                    IEnumerable<SimpleBACnetDevice> matchingDevices = DiscoveredDevices.Values.Where(discoveredDevice => discoveredDevice.Tag == deviceTag);
                    if (matchingDevices.Count() > 0)
                    {
                        // Sorting by tag first makes both arrays share one order, so the type at
                        // position k belongs to the tag at position k.
                        SimpleBACnetObject[] sortedObjects = matchingDevices.First().Objects.OrderBy(o => o.Tag).ToArray();
                        returnWrapper.SetStringValues(i, sortedObjects.Select(o => o.Tag).ToArray());
                        returnWrapper.SetIntValues(i, sortedObjects.Select(o => (int) o.ObjectType).ToArray());
                    }
                    else
                    {
                        returnWrapper.SetStringValues(i, new string[0]);
                        returnWrapper.SetIntValues(i, new int[0]);
                    }
                    i++;
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            return returnWrapper;
        }

        /// <summary>
        /// Fills the same per-index arrays as getObjectTags, but first calls populateObjects on
        /// each device and keeps the list's own order without sorting. When both caller fields are
        /// present, progress is dispatched before each device and the run can be cancelled through
        /// _CancelFlags. After a cancel, the remaining indices keep the wrapper's defaults.
        /// </summary>
        internal ValueWrapper readObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            // Audit entries for START, CONTINUE and END are written only when WantMethodAudit
            // allows them for this method.
            if (WantMethodAudit("readObjectTags")) CreateLogEntry("readObjectTags\tSTART\t"+clientLocation, EventLogEntryType.SuccessAudit);
            ValueWrapper returnWrapper = new ValueWrapper(deviceTags.Length, 0, 0, 0)
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            string cancelFlagsKey = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(clientLocation) && !string.IsNullOrEmpty(callerId))
                {
                    lock (_CancelFlagsLock)
                    {
                        // For example, location "ws1" and caller "42" give the key "ws1::42".
                        cancelFlagsKey = $"{clientLocation}::{callerId}";
                        // Resetting the flag to false keeps an earlier cancel for the same key
                        // from stopping this run.
                        _CancelFlags[cancelFlagsKey] = false;
                    }
                }
                // The progress strings hold a label, the method name and the current device tag.
                // The progress ints hold the total device count and the current index.
                ValueWrapper progressWrapper = new ValueWrapper(3, 2, 0, 0);
                progressWrapper.SetStringValue(0, "MethodExecutionInformation");
                progressWrapper.SetStringValue(1, "ReadObjectTags");
                progressWrapper.SetIntValue(0, deviceTags.Length);
                int i = 0;
                foreach (string deviceTag in deviceTags)
                {
                    IEnumerable<SimpleBACnetDevice> matchingDevices = DiscoveredDevices.Values.Where(discoveredDevice => discoveredDevice.Tag == deviceTag);
                    if (!string.IsNullOrEmpty(cancelFlagsKey))
                    {
                        progressWrapper.SetStringValue(2, deviceTag);
                        progressWrapper.SetIntValue(1, i);
                        if (WantMethodAudit("readObjectTags")) CreateLogEntry("readObjectTags\tCONTINUE\tMethodExecutionInformation: "+deviceTag, EventLogEntryType.SuccessAudit);
                        // Progress is sent before the cancel check, so the device just reported is
                        // the one skipped when a cancel is found.
                        DefaultInformationDistributor.DispatchInformationAsync(null, progressWrapper, DateTime.UtcNow);
                        lock (_CancelFlagsLock)
                        {
                            if (_CancelFlags.ContainsKey(cancelFlagsKey) && _CancelFlags[cancelFlagsKey])
                            {
                                break;
                            }
                        }
                    }
                    if (matchingDevices.Count() > 0)
                    {
                        // Falls Liste leer ist: Disovery der Objekten
                        SimpleBACnetDevice firstMatch = matchingDevices.First();
                        // The tags and types are read from Objects after this call, so objects it
                        // adds are included.
                        firstMatch.populateObjects(true);
                        var objectList = firstMatch.Objects;
                        returnWrapper.SetStringValues(i, objectList.Select(o => o.Tag).ToArray());
                        returnWrapper.SetIntValues(i, objectList.Select(o => (int) o.ObjectType).ToArray());
                    }
                    else
                    {
                        returnWrapper.SetStringValues(i, new string[0]);
                        returnWrapper.SetIntValues(i, new int[0]);
                    }
                    i++;
                }
            }
            catch (Exception exc)
            {
                string methodHeadLine = $"[{MethodInfo.GetCurrentMethod().Name}] ";
                CreateLogEntry(methodHeadLine + exc.Message, EventLogEntryType.Error);
            }
            finally
            {
                // Unregistrieren des Cancel-Events
                if (!string.IsNullOrEmpty(cancelFlagsKey))
                {
                    // The key is removed even after an exception or a break, so no flag is left
                    // behind for this caller.
                    lock (_CancelFlagsLock)
                    {
                        if (_CancelFlags.ContainsKey(cancelFlagsKey))
                        {
                            _CancelFlags.Remove(cancelFlagsKey);
                        }
                    }
                }
            }
            // Outside the try, so END is logged after failures too.
            if (WantMethodAudit("readObjectTags")) CreateLogEntry("readObjectTags\tEND\t" + clientLocation, EventLogEntryType.SuccessAudit);
            return returnWrapper;
        }
        #endregion
        #region Helfer

        /// <summary>
        /// Picks the objects in TagMappedObjects whose tag appears in objectTags and groups them by
        /// the tag of their hosting device. Up to five device groups run at the same time. Within a
        /// group, each object that still has no properties calls populateProperties one after
        /// another, so objects of the same device are never fetched in parallel.
        /// </summary>
        private void parallelPropertyFetcher(string[] objectTags)
        {
            // Fetch Properties, Fetching zu Server parallelisiert mit 5 verbindungen //
            var matchingObjects = TagMappedObjects.Values.Where(o => objectTags.Contains(o.Tag));
            var groupedEmptyPropertyObjects = matchingObjects.GroupBy(p => p.HostingDevice.Tag);

            Parallel.ForEach(groupedEmptyPropertyObjects, new ParallelOptions { MaxDegreeOfParallelism = 5 }, d =>
            {
                // Only objects with zero properties are fetched, so objects that already have
                // properties are left as they are.
                IEnumerable<SimpleBACnetObject> notPopulatedPropertyObjectsInGroup = d.Where(p => p.Properties.Count == 0);
                foreach (SimpleBACnetObject objInst in notPopulatedPropertyObjectsInGroup)
                {
                    objInst.populateProperties(false);
                }
            });
        }
    }
    #endregion
}
