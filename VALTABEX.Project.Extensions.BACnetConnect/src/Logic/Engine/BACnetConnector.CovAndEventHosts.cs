/*
 * Receives change-of-value and event notifications from the BACnet stack and routes them to the
 * connector's mapped properties and objects, and tears connector state down. OnCOV looks up the
 * property under a four-part address key. It tracks timed-out addresses in _TimeoutProperties so
 * that the quality switches to NotConnected and later back to Good; any other notification writes
 * its value. OnEvent fills event data from the mapped objects before a notification class object
 * passes it on. CleanUp stops the scan timer, clears every lookup under the discovered-devices
 * lock and drops the shared driver. The nested EdeObjectContainer parses semicolon-separated rows,
 * and it needs its header detected and indexed first.
 */
using com.scadaengine.bacnet;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using BACnetPropertyIdentifier = com.scadaengine.bacnet.BACnetPropertyIdentifier;
using BACnetObjectType = com.scadaengine.bacnet.BACnetObjectType;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector : VALTABEX.Project.Extensions.Connectivity.Identity, Services.IOnCOVHost, Services.IOnEventHost
    {
        #region public fields
        public static readonly int IgnoreWritePriority = -1;
        #endregion

        #region private fields
        /// <summary>
        /// Static, so one driver instance is shared by every connector instance; CleanUp on any
        /// instance sets this field to null.
        /// </summary>
        private static CBACnetDriver _BACnetModule = new CBACnetDriver();
        #endregion

        #region implement Services.IOnCOVHost interface

        /// <summary>
        /// Handles one change-of-value notification and updates the matching property's value or
        /// quality; exceptions are logged and stored, never rethrown.
        /// </summary>
        public void OnCOV(CBACnetObjectPropertyValue cov)
        {
            if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name))
                DebugEngine.CreateLogEntry(MethodBase.GetCurrentMethod().Name + "\t" + "START");

            try
            {
                // The key combines device instance, object type, object instance and property
                // identifier, and must match how AddressKeyedProperties was filled for the lookup
                // to hit.
                var propertyAddress = new BACnetPropertyAddress(cov.GetObjectPropertyReference().GetDeviceIdentifierObjectInstance(),
                                                                cov.GetObjectPropertyReference().GetObjectIdentifierObjectType(),
                                                                cov.GetObjectPropertyReference().GetObjectIdentifierObjectInstance(),
                                                                cov.GetObjectPropertyReference().GetPropertyIdentifier());

                // Notifications for addresses with no mapped property are ignored without logging.
                SimpleBACnetProperty property = AddressKeyedProperties.ContainsKey(propertyAddress) ? AddressKeyedProperties[propertyAddress] : null;
                if (property != null)
                {
                    // A timeout is recognised only by the error code string being exactly
                    // "Timeout".
                    if (cov.GetBACnetError().GetErrorCode() == "Timeout")
                    {
                        // Only the first timeout for an address changes quality; repeated timeouts
                        // leave the set and the quality as they are.
                        if (!this._TimeoutProperties.ContainsKey(propertyAddress))
                        {
                            this._TimeoutProperties[propertyAddress] = property;
                            property.Quality = Connectivity.Enums.ValueQuality.NotConnected;
                        }

                        // Returning here also skips the END audit entry at the bottom of the
                        // method.
                        return;
                    }
                    else
                    {
                        // Any non-timeout notification for an address in the timeout set counts as
                        // recovery, so the quality is set back to Good before the new value is
                        // applied.
                        if (this._TimeoutProperties.ContainsKey(propertyAddress))
                        {
                            this._TimeoutProperties.Remove(propertyAddress);
                            property.Quality = Connectivity.Enums.ValueQuality.Good;
                        }

                        if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name))
                            DebugEngine.CreateLogEntry(MethodBase.GetCurrentMethod().Name + "\t" + "CONTINUE" + "\t" + property.Tag);

                        if (DebugEngine.WantTagAudit(property.Tag))
                            DebugEngine.CreateLogEntry("[Tag] " + MethodBase.GetCurrentMethod().Name + "\t" + property.Tag);

                        // The raw BACnet value is handed to the property, which does its own
                        // conversion.
                        property.SetValueBACnet(cov.GetValue());
                    }
                }
            }
            catch (Exception ex)
            {
                string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name))
                    DebugEngine.CreateLogEntry(MethodBase.GetCurrentMethod().Name + "\t" + "EXCEPTION" + "\t" + ex.Message, EventLogEntryType.FailureAudit);

                // Kept in LastException so callers can inspect the last failure after the fact.
                LastException = ex;
            }

            if (DebugEngine.WantMethodAudit(MethodBase.GetCurrentMethod().Name))
                DebugEngine.CreateLogEntry(MethodBase.GetCurrentMethod().Name + "\t" + "END");
        }

        #endregion

        #region implement Services.IOnEventHost interface

        /// <summary>
        /// Fills an event notification with tag, description and name from the mapped objects, then
        /// hands it to its notification class for distribution.
        /// </summary>
        public void OnEvent(BACnetNotificationEvent eventData)
        {
            try
            {
                string objIdAddress = eventData.GetObjectIdentifierAddress();
                // If no mapped object has this address, the event's object fields stay as they
                // arrived and processing continues.
                SimpleBACnetObject referenceObject = TagMappedObjects.GetByAddress(objIdAddress);
                if (referenceObject != null)
                {
                    eventData.EventObjectIdentifierTag = referenceObject.Tag;
                    eventData.EventObjectIdentifierDescription = referenceObject.Description;
                    eventData.EventObjectIdentifierObjectName = referenceObject.Name;
                }

                string notificationClassAddress = eventData.GetNotificationClassAddress();
                SimpleBACnetObject notificationClass = TagMappedObjects.GetByAddress(notificationClassAddress);
                // Distribution happens only when the notification class address maps to a
                // BACnetNotificationClass; otherwise the event goes no further than this method.
                if (notificationClass != null && notificationClass is BACnetNotificationClass)
                {
                    eventData.NotificationClassObjectTag = notificationClass.Tag;
                    (notificationClass as BACnetNotificationClass).distributeEventAsync(eventData);
                }
            }
            catch (Exception ex)
            {
                string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                LastException = ex;
            }
        }

        #endregion

        #region public properties
        public string _objectsString { get; set; }
        #endregion

        #region CleanUp
        /// <summary>
        /// Releases connector state in a fixed order: lookup tables, scan timer, optional
        /// unsubscription, then devices and maps under the lock; the finally block drops the driver
        /// and cache even if an earlier step throws.
        /// </summary>
        public void CleanUp()
        {
            try
            {
                this._InternalInstancesPerType.Clear();
                this._InternalWriteLookup.Clear();

                // Disabling the timer and detaching the handler keep a scan from starting on state
                // that is about to be cleared.
                if (this._NetworkAutoScanTimer != null)
                {
                    this._NetworkAutoScanTimer.Enabled = false;
                    this._NetworkAutoScanTimer.Elapsed -= networkAutoScanTimer_Elapsed;
                }
                // Subscriptions are cancelled one by one here, before the Subscriptions dictionary
                // itself is cleared further down.
                if (this.Settings.UnsubscribeOnShutdown)
                {
                    foreach (string subscriberAddress in this.Subscriptions.Keys)
                    {
                        this.clearSubscription(subscriberAddress, string.Empty);
                    }
                }

                // The lock keeps other code that takes _DiscoveredDevicesLock from seeing devices
                // and maps half cleared.
                lock (this._DiscoveredDevicesLock)
                {
                    // Devices are released in parallel, and all of them are released before the
                    // dictionary that holds them is cleared.
                    Parallel.ForEach(DiscoveredDevices.Values, d => d.Release());

                    this.DiscoveredDevices.Clear();
                    this.TagMappedObjects.Clear();
                    this.TagMappedProperties.Clear();
                    this.AddressKeyedProperties.Clear();

                    this.Subscriptions.Clear();

                    this.EdeDevices.Clear();
                    this.TagMappedEdeObjects.Clear();
                    this.TagMappedEdeProperties.Clear();
                }
            }
            catch (Exception ex)
            {
                string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                LastException = ex;
            }
            finally
            {
                if (_LocalDevice != null)
                {
                    _LocalDevice = null;
                }
                if (_BACnetModule != null)
                {
                    // The driver is stopped only when UnsubscribeOnShutdown is set, but the
                    // reference below is dropped in either case.
                    if (this.Settings.UnsubscribeOnShutdown)
                    {
                        _BACnetModule.Stop();
                    }

                    _BACnetModule = null;
                }

                _BACnetCache = null;
            }
        }
        #endregion

        #region private helper class EdeObjectContainer
        /// <summary>
        /// Parses rows of a semicolon-separated object list; column indices and the header state
        /// are static, so all containers share the most recently read header.
        /// </summary>
        private class EdeObjectContainer
        {
            #region Custom Implementations
            static EdeObjectContainer()
            {
                // The first entry is a placeholder that IsDataColumnHeaderLine replaces with the
                // spelling found in the header; if no header was detected, Initialized stays false
                // unless a column carries that exact text.
                _RequiredColumns = new string[] { "[DEVICE_OBJECT_INSTANCE_COLUMN_NAME]", "object-instance", "object-name", "object-type", "description" };

                // Maps property identifiers to the column names that GetPropertyValue reads;
                // identifiers not listed here always give an empty value.
                _PropertyIdentifierMap = new Dictionary<BACnetPropertyIdentifier, string>();
                _PropertyIdentifierMap[BACnetPropertyIdentifier.OBJECT_NAME] = "object-name";
                _PropertyIdentifierMap[BACnetPropertyIdentifier.OBJECT_DESCRIPTION] = "description";
                _PropertyIdentifierMap[BACnetPropertyIdentifier.UNITS] = "unit-code";
                _PropertyIdentifierMap[BACnetPropertyIdentifier.HIGH_LIMIT] = "hi-limit";
                _PropertyIdentifierMap[BACnetPropertyIdentifier.LOW_LIMIT] = "low-limit";
                _PropertyIdentifierMap[BACnetPropertyIdentifier.STATE_TEXT] = "state-text-reference";
            }
            #endregion

            #region static Methods
            /// <summary>
            /// Marks a line as the header when it contains either device-instance spelling, and
            /// records which one so rows are read by that column; a null line throws inside the try
            /// and yields false.
            /// </summary>
            public static bool IsDataColumnHeaderLine(string line)
            {
                bool isHeaderLine = false;
                try
                {
                    if (line.Contains("device obj.-instance"))
                    {
                        _RequiredColumns[0] = "device obj.-instance";
                        isHeaderLine = true;
                    }
                    else if (line.Contains("device-object-instance"))
                    {
                        _RequiredColumns[0] = "device-object-instance";
                        isHeaderLine = true;
                    }
                }
                catch (Exception ex)
                {
                    string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                }

                return isHeaderLine;
            }

            public static bool InitializeDataColumnIndices(string dataColumnHeaderLine)
            {
                // Reset first so a header that throws or lacks columns leaves the class
                // uninitialized and CreateFromDataRow returns null.
                Initialized = false;
                try
                {
                    _DataColumnIndices.Clear();
                    var values = dataColumnHeaderLine.Split(new char[] { ';' });
                    // Comment markers and padding are removed, so " # object-name " becomes
                    // "object-name".
                    var cleanedHeaderValues = values.Select(item => item.Replace("#", string.Empty).Trim()).ToArray();
                    for (int i = 0; i < cleanedHeaderValues.Length; i++)
                    {
                        // If two header cells clean to the same name, the later index wins.
                        _DataColumnIndices[cleanedHeaderValues[i]] = i;
                    }

                    // True only when every required column appears; for example, a header lacking
                    // "description" leaves Initialized false.
                    Initialized = !_RequiredColumns.Except(_DataColumnIndices.Keys).Any();
                }
                catch (Exception ex)
                {
                    string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                }

                return Initialized;
            }
            #endregion

            #region Factory Methods
            /// <summary>
            /// Builds one container from a data row, or returns null when no valid header is
            /// indexed or the row cannot be parsed.
            /// </summary>
            public static EdeObjectContainer CreateFromDataRow(string dataRow)
            {
                EdeObjectContainer container = null;
                try
                {
                    if (EdeObjectContainer.Initialized)
                    {
                        var values = dataRow.Split(new char[] { ';' });
                        var cleanedDataValues = values.Select(item => item.Trim()).ToArray();

                        // A row with too few cells or a non-numeric instance or type throws here;
                        // the exception is logged and null is returned instead of a partly filled
                        // container.
                        container = new EdeObjectContainer()
                        {
                            DeviceObjInstance = Convert.ToInt32(cleanedDataValues[_DataColumnIndices[_RequiredColumns[0]]]),
                            ObjectInstance = Convert.ToInt32(cleanedDataValues[_DataColumnIndices["object-instance"]]),
                            ObjectName = cleanedDataValues[_DataColumnIndices["object-name"]],
                            ObjectType = (BACnetObjectType)Convert.ToInt32(cleanedDataValues[_DataColumnIndices["object-type"]]),
                            Description = cleanedDataValues[_DataColumnIndices["description"]]
                        };

                        // The whole cleaned row is kept so optional columns such as "unit-code"
                        // can be read later by name.
                        container.DataRowValues = cleanedDataValues;
                    }
                }
                catch (Exception ex)
                {
                    string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                }

                return container;
            }
            #endregion

            /// <summary>
            /// Column name to position in the row, rebuilt by each InitializeDataColumnIndices
            /// call; the index is not copied into containers, so existing ones read by the latest
            /// header.
            /// </summary>
            private static Dictionary<string, int> _DataColumnIndices = new Dictionary<string, int>();
            private static string[] _RequiredColumns;
            private static Dictionary<BACnetPropertyIdentifier, string> _PropertyIdentifierMap;

            #region Public Properties
            public static bool Initialized { get; private set; }
            public string[] DataRowValues { get; private set; }
            public int DeviceObjInstance { get; set; }
            public int ObjectInstance { get; set; }
            public string ObjectName { get; set; }
            public BACnetObjectType ObjectType { get; set; }
            public string Description { get; set; }
            #endregion Properties

            #region Public Methods
            /// <summary>
            /// Returns an empty string when uninitialized, when the column is unknown or when the
            /// row is shorter than the column index, e.g. a five-cell row asked for a column at
            /// index 7.
            /// </summary>
            public string GetKeyedValue(string key)
            {
                string value = string.Empty;
                try
                {
                    if (Initialized && _DataColumnIndices.ContainsKey(key) && _DataColumnIndices[key] < DataRowValues.Length)
                    {
                        value = DataRowValues[_DataColumnIndices[key]];
                    }
                }
                catch (Exception ex)
                {
                    string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                }

                return value;
            }

            /// <summary>
            /// Turns a property identifier into its column name and reads that cell; unmapped
            /// identifiers give an empty string.
            /// </summary>
            public string GetPropertyValue(BACnetPropertyIdentifier propertyIdentifier)
            {
                string value = string.Empty;
                try
                {
                    if (Initialized && _PropertyIdentifierMap.ContainsKey(propertyIdentifier))
                    {
                        value = GetKeyedValue(_PropertyIdentifierMap[propertyIdentifier]);
                    }
                }
                catch (Exception ex)
                {
                    string errMethod = String.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    DebugEngine.CreateLogEntry((errMethod + ex.Message), EventLogEntryType.Error);
                }

                return value;
            }

            /// <summary>
            /// The query is lazy, so values are read when the caller enumerates it; excluded
            /// identifiers are skipped and values that are empty after trimming are dropped.
            /// </summary>
            public IEnumerable<KeyValuePair<BACnetPropertyIdentifier, string>> GetPropertyIdentifiersWithNonEmptyValues(IEnumerable<BACnetPropertyIdentifier> exclusions)
            {
                var result = from property in _PropertyIdentifierMap.Keys.Except(exclusions)
                             select new { property, value = GetPropertyValue(property).Trim() }
                             into d where
                                 !string.IsNullOrEmpty(d.value) select new KeyValuePair<BACnetPropertyIdentifier, string>(d.property, d.value);

                return result;
            }
            #endregion
        }
        #endregion

        #region HelperStructs
        private struct AuthenticationToken
        {
            public string Salt;
            public DateTime ValidUntil;
        }

        struct ExtJSFilter
        {
            public string property;
            public string value;
        }
        #endregion
    }
}
