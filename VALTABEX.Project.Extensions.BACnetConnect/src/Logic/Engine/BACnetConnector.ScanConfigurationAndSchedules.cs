/*
 * Exposes the connector's client-facing operations for network scanning, reading and writing the
 * extension configuration, and reading or writing BACnet trend logs, schedules, calendars,
 * notification subscriptions and alarm summaries. Every method builds a ValueWrapper reply, copies
 * the caller's ClientLocation and CallerId into it where given, resolves each requested tag
 * through TagMappedObjects (or DiscoveredDevices for alarm summaries), and checks the mapped
 * object's type before acting. Read methods call populateProperties(false) on the object before
 * reading it. Exceptions are caught and logged with the method name, and whatever the reply holds
 * at that point is returned.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.BACnetConnect.Webserver.Carrier;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using com.scadaengine.bacnet;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector
    {
        #region ScanNetwork overloads

        /// <summary>
        /// Sends a Who-Is limited to the given device-instance range. The reply's bool slot 0
        /// reports success: it starts false and becomes true only when the Who-Is service's Execute
        /// returns 0. A thrown exception leaves it false. The START, EXCEPTION and END audit
        /// entries are written only when method auditing is enabled for "scanNetwork".
        /// </summary>
        internal ValueWrapper scanNetwork(int lowLimit, int highLimit, bool fragmentedRescan)
        {
            if (DebugEngine.WantMethodAudit("scanNetwork"))
                DebugEngine.CreateLogEntry(string.Format("scanNetwork\tSTART\t{0}, {1}", lowLimit, highLimit), EventLogEntryType.SuccessAudit);

            ValueWrapper rp = new ValueWrapper();
            rp.SetBoolValues(0, false);

            try
            {
                // The rescan mode is stored in a connector field before the request is sent, so
                // the field already holds the new mode when the Who-Is goes out.
                _FragmentedRescan = fragmentedRescan;

                var whoIsService = new CBACnetServiceWhoIs();
                if (whoIsService.Execute(lowLimit, highLimit) == 0)
                {
                    rp.SetBoolValues(0, true);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
                if (DebugEngine.WantMethodAudit("scanNetwork"))
                    DebugEngine.CreateLogEntry(string.Format("scanNetwork\tEXCEPTION\t{0}", ex.Message), EventLogEntryType.SuccessAudit);
            }

            if (DebugEngine.WantMethodAudit("scanNetwork"))
                DebugEngine.CreateLogEntry("scanNetwork\tEND", EventLogEntryType.SuccessAudit);

            return rp;
        }

        /// <summary>
        /// Scans the whole configured accept range, Settings.BACnetAcceptLowLimit to
        /// Settings.BACnetAcceptHighLimit, with fragmented rescan switched on.
        /// </summary>
        internal ValueWrapper scanNetwork()
        {
            return scanNetwork(Settings.BACnetAcceptLowLimit, Settings.BACnetAcceptHighLimit, true);
        }
        #endregion

        /// <summary>
        /// Returns the current settings in two forms. AnyValue holds an anonymous object with every
        /// setting by name. The typed slots hold the same values by index, and setConfiguration
        /// reads them back at matching indices. If any step throws, the error is logged and the
        /// wrapper is returned filled only up to that step.
        /// </summary>
        internal ValueWrapper getConfiguration()
        {
            ValueWrapper rw = new ValueWrapper(14, 17, 0, 2);

            try
            {
                // Settings are read once into this snapshot, and every slot below is filled from
                // it, so AnyValue and the indexed slots come from the same reading.
                var e = new
                {
                    HttpPort = Settings.HttpPort,
                    VirtualPath = Settings.VirtualPath,
                    LocalResourcePath = Settings.LocalResourcePath,
                    DefaultFile = Settings.DefaultFile,
                    DefaultLanguage = Settings.DefaultLanguage,
                    BACnetDeviceId = Settings.BACnetDeviceId,
                    BACnetDeviceName = Settings.BACnetDeviceName,
                    BACnetLocalIp = Settings.BACnetLocalIp,
                    BACnetSubnetMask = Settings.BACnetSubnetMask,
                    BACnetPort = Settings.BACnetPort,
                    BACnetNetworkNumber = Settings.BACnetNetworkNumber,
                    BACnetTagAddressingScheme = Settings.BACnetTagAddressingScheme,
                    BACnetWritePriority = Settings.BACnetWritePriority,
                    BACnetAcceptLowLimit = Settings.BACnetAcceptLowLimit,
                    BACnetAcceptHighLimit = Settings.BACnetAcceptHighLimit,
                    BACnetAcceptRanges = Settings.BACnetAcceptRanges,
                    BBMDLocations = Settings.BBMDLocations,
                    BBMDMaxForeignDevices = Settings.BBMDMaxForeignDevices,
                    PersistSubscriptions = Settings.PersistSubscriptions,
                    B2ValtabexLocalIp = Settings.B2ValtabexLocalIp,
                    B2ValtabexLocalPort = Settings.B2ValtabexLocalPort,
                    NetworkAutoScanPeriod = Settings.NetworkAutoScanPeriod,
                    TimeSyncPeriod = Settings.TimeSyncPeriod,
                    UnsubscribeOnShutdown = Settings.UnsubscribeOnShutdown,
                    NumberDecimalSeparator = Settings.NumberDecimalSeparator,
                    BadValueReplacementString = Settings.BadValueReplacementString,
                    ValueDistribution = Settings.ValueDistribution,
                    LogLevel = Settings.LogLevel,
                    LogFolder = Settings.LogFolder,
                    SlowPollingProperties = Settings.SlowPollingProperties,
                    SlowPollingTime = Settings.SlowPollingTime,
                    FastPollingProperties = Settings.FastPollingProperties,
                    FastPollingTime = Settings.FastPollingTime,
                    ResubscriptionInterval = Settings.ResubscriptionInterval,
                    UseJsonCompression = Settings.UseJsonCompression,
                    BACnetReadDurability = Settings.BACnetReadDurability,
                    AdvancedMenu = Settings.AdvancedMenu,
                };

                rw.AnyValue = e;
                // Gives the effective decimal separator. When the configured one is null or empty,
                // the current culture's separator is used instead. For example, an empty setting
                // under the en-US culture gives ".".
                string numberDecimalSeparator = String.IsNullOrEmpty(Settings.NumberDecimalSeparator) ? CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator : Settings.NumberDecimalSeparator;

                rw.SetStringValue(0, e.VirtualPath);
                rw.SetStringValue(1, e.LocalResourcePath);
                rw.SetStringValue(2, e.DefaultFile);
                rw.SetStringValue(3, e.DefaultLanguage);
                rw.SetStringValue(4, e.BACnetDeviceName);
                rw.SetStringValue(5, e.BACnetLocalIp);
                // BBMD locations go into slot 6 as a whole string array rather than a single
                // value. Slots 12 and 13 below hold the polling property lists the same way.
                rw.SetStringValues(6, e.BBMDLocations);
                rw.SetStringValue(7, e.B2ValtabexLocalIp);
                // String slot 8 carries the separator exactly as configured, even when it is
                // empty. Slot 14 carries the effective one computed above, so a client can tell
                // "not set" apart from the value actually in use.
                rw.SetStringValue(8, e.NumberDecimalSeparator);
                rw.SetStringValue(9, e.BACnetAcceptRanges);
                rw.SetStringValue(10, e.BadValueReplacementString);
                rw.SetStringValue(11, e.LogFolder);
                rw.SetStringValues(12, e.SlowPollingProperties);
                rw.SetStringValues(13, e.FastPollingProperties);
                rw.SetStringValue(14, numberDecimalSeparator);
                rw.SetStringValue(15, e.BACnetSubnetMask);

                rw.SetIntValue(0, e.HttpPort);
                rw.SetIntValue(1, e.BACnetDeviceId);
                rw.SetIntValue(2, e.BACnetPort);
                // Enum settings are sent as their integer values. setConfiguration casts them back
                // to BACnetTagAddressingSchemes, LogLevels and ValueDistributionKind.
                rw.SetIntValue(3, (int)e.BACnetTagAddressingScheme);
                rw.SetIntValue(4, e.BACnetWritePriority);
                rw.SetIntValue(5, e.BACnetAcceptLowLimit);
                rw.SetIntValue(6, e.BACnetAcceptHighLimit);
                rw.SetIntValue(7, e.BBMDMaxForeignDevices);
                rw.SetIntValue(8, e.B2ValtabexLocalPort);
                rw.SetIntValue(9, e.NetworkAutoScanPeriod);
                rw.SetIntValue(10, e.TimeSyncPeriod);
                rw.SetIntValue(11, e.BACnetNetworkNumber);
                rw.SetIntValue(12, (int)e.LogLevel);
                rw.SetIntValue(13, e.SlowPollingTime);
                rw.SetIntValue(14, e.FastPollingTime);
                rw.SetIntValue(15, e.ResubscriptionInterval);
                rw.SetIntValue(16, (int)e.ValueDistribution);
                rw.SetIntValue(17, e.BACnetReadDurability);

                rw.SetBoolValue(0, e.PersistSubscriptions);
                rw.SetBoolValue(1, e.UnsubscribeOnShutdown);
                rw.SetBoolValue(2, e.UseJsonCompression);
                rw.SetBoolValue(3, e.AdvancedMenu);
            }

            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return rw;
        }

        /// <summary>
        /// Builds a complete ExtensionSettings from the client's wrapper, applies it to the running
        /// connector, then saves it to file. Bool slot 0 of the reply is true only when the save
        /// reports success. It stays false if reading the input, applying or saving throws.
        /// </summary>
        internal ValueWrapper setConfiguration(ValueWrapper value)
        {
            ValueWrapper rp = new ValueWrapper();
            rp.SetBoolValue(0, false);

            try
            {
                // Slots read by direct indexing must be present: a missing row or element throws,
                // and the catch then returns false without applying anything. Slots read through
                // GetIntValue, GetStringValue, GetStringValues or GetBoolValue are passed the
                // current setting as their third argument. The slot indices match those written by
                // getConfiguration.
                var newSettings = new ExtensionSettings(
                    value.IntValues[0][0],
                    value.StringValues[0][0],
                    value.StringValues[1][0],
                    value.StringValues[2][0],
                    value.StringValues[3][0],
                    value.IntValues[1][0],
                    value.StringValues[4][0],
                    value.StringValues[5][0],
                    value.GetStringValue(15, 0, Settings.BACnetSubnetMask),
                    value.IntValues[2][0],
                    value.GetIntValue(11, 0, Settings.BACnetNetworkNumber),
                    (BACnetTagAddressingSchemes)value.IntValues[3][0],
                    value.IntValues[4][0],
                    value.IntValues[5][0],
                    value.IntValues[6][0],
                    value.GetStringValue(9, 0, Settings.BACnetAcceptRanges),
                    value.StringValues[6],
                    value.IntValues[7][0],
                    value.BoolValues[0][0],
                    value.StringValues[7][0],
                    value.IntValues[8][0],
                    value.IntValues[9][0],
                    value.IntValues[10][0],
                    value.BoolValues[1][0],
                    value.StringValues[8][0],
                    value.GetStringValue(10, 0, Settings.BadValueReplacementString),
                    (ValueDistributionKind)value.GetIntValue(16, 0, (int)Settings.ValueDistribution),
                    (LogLevels)value.GetIntValue(12, 0, (int)Settings.LogLevel),
                    value.GetStringValue(11, 0, Settings.LogFolder),
                    value.GetStringValues(12, Settings.SlowPollingProperties),
                    value.GetIntValue(13, 0, Settings.SlowPollingTime),
                    value.GetStringValues(13, Settings.FastPollingProperties),
                    value.GetIntValue(14, 0, Settings.FastPollingTime),
                    value.GetIntValue(15, 0, Settings.ResubscriptionInterval),
                    value.GetBoolValue(2, 0, Settings.UseJsonCompression),
                    value.GetIntValue(17, 0, Settings.BACnetReadDurability),
                    value.GetBoolValue(3, 0, Settings.AdvancedMenu),
                    Settings.User,
                    Settings.Pass
                    );
                
                // The new settings are applied before they are saved. If SaveToFile then returns
                // false or throws, the running connector already uses the new values even though
                // the reply reports failure.
                Settings.ApplyAll(newSettings, this);

                var saved = newSettings.SaveToFile();
                rp.SetBoolValue(0, saved);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rp;
        }

        /// <summary>
        /// Reads the log buffer of each requested trend log. Results are index-aligned with
        /// objectTags: entry i of the string, int and double data belongs to objectTags[i]. If the
        /// loop throws part-way, the entries from the failing tag onward are left as constructed.
        /// </summary>
        internal ValueWrapper readTrendLogBuffers(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rp = new ValueWrapper(objectTags.Length, objectTags.Length, objectTags.Length, 0)
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                int loopCounter = 0;
                foreach (string objectTag in objectTags)
                {
                    // A tag that is unknown, or mapped to something other than a BACnetTrendLog,
                    // gets empty arrays at its index. This keeps later entries at the same
                    // positions as their tags, so for tags [A, X, B] with X unmapped, B's data is
                    // still at index 2.
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetTrendLog)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetTrendLog trendLog = sbo as BACnetTrendLog;

                        ValueWrapper trendBuffer = trendLog.ReadLogBuffer();
                        // Only the first row of each of the buffer's string, int and double arrays
                        // is copied into the reply.
                        rp.SetStringValues(loopCounter, trendBuffer.StringValues[0]);
                        rp.SetIntValues(loopCounter, trendBuffer.IntValues[0]);
                        rp.SetDoubleValues(loopCounter, trendBuffer.DoubleValues[0]);
                    }
                    else
                    {
                        rp.SetStringValues(loopCounter, new string[0]);
                        rp.SetIntValues(loopCounter, new int[0]);
                        rp.SetDoubleValues(loopCounter, new double[0]);
                    }

                    loopCounter++;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rp;
        }

        /// <summary>
        /// Returns in AnyValue a list of weekly schedules, one for each tag that maps to a
        /// BACnetSchedule. Unmatched tags are skipped rather than padded, so the list can be
        /// shorter than objectTags and its positions need not match theirs. The list is assigned
        /// only after the loop finishes, so an exception leaves AnyValue unset.
        /// </summary>
        internal ValueWrapper readWeeklySchedules(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                List<BACnetWeeklySchedule> results = new List<BACnetWeeklySchedule>();
                foreach (string objectTag in objectTags)
                {
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetSchedule)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetSchedule schedule = sbo as BACnetSchedule;
                        results.Add(schedule.ReadWeeklySchedule());
                    }
                }

                rw.AnyValue = results;
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Writes each weekly schedule carried in the request to its BACnetSchedule at the
        /// configured write priority. Bool slot i of the reply reports the outcome for the i-th
        /// schedule in the converted array. It is false when that schedule's object tag is not
        /// mapped to a BACnetSchedule.
        /// </summary>
        internal ValueWrapper writeWeeklySchedules(ValueWrapper value)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = value.ClientLocation,
                CallerId = value.CallerId,
            };

            try
            {
                // The request's AnyValue is converted through BACnetValueWrapper, with an empty
                // array passed as the argument. When the converted array is empty, the loop does
                // nothing and the reply carries no results.
                BACnetWeeklySchedule[] schedules = BACnetValueWrapper.FromValueWrapper(value).AnyValueAsWeeklySchedules(new BACnetWeeklySchedule[0]);

                int loopCounter = 0;
                foreach (BACnetWeeklySchedule s in schedules)
                {
                    // The object tag is derived from the schedule's own Tag with
                    // RemoveLastSegment('|') before the lookup. Unlike the read methods, the
                    // target object is not populated before the write.
                    string objectTag = s.Tag.RemoveLastSegment('|');
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetSchedule)
                    {
                        BACnetSchedule schedule = TagMappedObjects[objectTag] as BACnetSchedule;
                        rw.SetBoolValue(loopCounter, schedule.WriteWeeklySchedule(s, Settings.BACnetWritePriority));
                    }
                    else
                    {
                        rw.SetBoolValue(loopCounter, false);
                    }

                    loopCounter++;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Works like readWeeklySchedules, but returns each mapped schedule's exception schedule.
        /// Results are in AnyValue, only for tags that map to a BACnetSchedule, so positions need
        /// not match the requested tags.
        /// </summary>
        internal ValueWrapper readExceptionSchedules(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                List<BACnetExceptionSchedule> results = new List<BACnetExceptionSchedule>();

                foreach (string objectTag in objectTags)
                {
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetSchedule)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetSchedule schedule = sbo as BACnetSchedule;
                        results.Add(schedule.ReadExceptionSchedule());
                    }
                }

                rw.AnyValue = results;
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Works like writeWeeklySchedules for exception schedules. Each entry's object tag is
        /// derived from its Tag with RemoveLastSegment('|'), and bool slot i reports the outcome
        /// for the i-th converted entry, false when its tag does not map to a BACnetSchedule.
        /// </summary>
        internal ValueWrapper writeExceptionSchedules(ValueWrapper value)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = value.ClientLocation,
                CallerId = value.CallerId,
            };

            try
            {
                BACnetExceptionSchedule[] schedules = BACnetValueWrapper.FromValueWrapper(value).AnyValueAsExceptionSchedules(new BACnetExceptionSchedule[0]);

                int loopCounter = 0;
                foreach (BACnetExceptionSchedule s in schedules)
                {
                    string objectTag = s.Tag.RemoveLastSegment('|');
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetSchedule)
                    {
                        BACnetSchedule schedule = TagMappedObjects[objectTag] as BACnetSchedule;
                        rw.SetBoolValue(loopCounter, schedule.WriteExceptionSchedule(s, Settings.BACnetWritePriority));
                    }
                    else
                    {
                        rw.SetBoolValue(loopCounter, false);
                    }

                    loopCounter++;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Returns in AnyValue the date list of each requested tag that maps to a BACnetCalendar.
        /// Other tags are skipped, so the result can be shorter than objectTags and not
        /// index-aligned with it.
        /// </summary>
        internal ValueWrapper readDateLists(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                List<BACnetDateList> results = new List<BACnetDateList>();

                foreach (string objectTag in objectTags)
                {
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetCalendar)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetCalendar calendar = sbo as BACnetCalendar;
                        results.Add(calendar.ReadDateList());
                    }
                }

                rw.AnyValue = results;
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Writes each converted date list to the BACnetCalendar named by its Tag with the last '|'
        /// segment removed, at the configured write priority. Bool slot i is the outcome for the
        /// i-th list, false when no calendar is mapped to that tag.
        /// </summary>
        internal ValueWrapper writeDateLists(ValueWrapper value)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = value.ClientLocation,
                CallerId = value.CallerId,
            };

            try
            {
                BACnetDateList[] lists = BACnetValueWrapper.FromValueWrapper(value).AnyValueAsDateLists(new BACnetDateList[0]);

                int loopCounter = 0;
                foreach (BACnetDateList l in lists)
                {
                    string objectTag = l.Tag.RemoveLastSegment('|');
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetCalendar)
                    {
                        BACnetCalendar calendar = TagMappedObjects[objectTag] as BACnetCalendar;
                        rw.SetBoolValue(loopCounter, calendar.WriteDateList(l, Settings.BACnetWritePriority));
                    }
                    else
                    {
                        rw.SetBoolValue(loopCounter, false);
                    }

                    loopCounter++;
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Reads the list of object-property references of each requested BACnetSchedule into
        /// AnyValue. The discovered-device collection is passed into each read. Tags not mapped to
        /// a schedule are skipped without a placeholder.
        /// </summary>
        internal ValueWrapper readListOfObjectPropertyReferences(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rw = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                List<BACnetListOfObjectPropertyReferences> results = new List<BACnetListOfObjectPropertyReferences>();
                foreach (string objectTag in objectTags)
                {
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetSchedule)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetSchedule schedule = sbo as BACnetSchedule;
                        results.Add(schedule.ReadListOfObjectPropertyReferences(DiscoveredDevices));
                    }
                }

                rw.AnyValue = results;
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rw;
        }

        /// <summary>
        /// Subscribes the caller's client location to event notifications of each requested
        /// BACnetNotificationClass, using this connector's own device id. Bool slot i is the result
        /// for objectTags[i], and is false for tags not mapped to a notification class.
        /// Subscriptions are stored only when at least one succeeded, the controller is not
        /// stopping, and PersistSubscriptions is on.
        /// </summary>
        internal ValueWrapper subscribeNotifications(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rp = new ValueWrapper(0, 0, 0, objectTags.Length)
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                int loopCounter = 0;
                bool anySubscription = false;
                foreach (string objectTag in objectTags)
                {
                    #region objectTag is BACnetNotificationClass
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetNotificationClass)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetNotificationClass nc = sbo as BACnetNotificationClass;

                        // A notification class gets the connector's default event distributor
                        // under the key "Default" only when such a distributor exists and none is
                        // registered under that key yet. Repeated subscriptions therefore leave an
                        // existing entry in place, and event distribution is switched on only when
                        // this entry is added.
                        if (DefaultEventDistributor != null && !nc.EventDistributors.ContainsKey("Default"))
                        {
                            nc.EventDistributors["Default"] = DefaultEventDistributor;
                            nc.DistributeEvents = true;
                        }

                        bool subscribed = nc.Subscribe(clientLocation, Settings.BACnetDeviceId);
                        rp.SetBoolValue(loopCounter, subscribed);
                        // This is an OR across all tags, so a single successful subscription is
                        // enough to trigger storing. For example, tags [NC1, unmapped] with NC1
                        // subscribing gives slots [true, false] and stores the subscriptions.
                        anySubscription |= subscribed;
                    }
                    #endregion objectTag is BACnetNotificationClass
                    else
                    {
                        rp.SetBoolValue(loopCounter, false);
                    }

                    loopCounter++;
                }

                // Nothing is stored while the controller is stopping, even after a successful
                // subscription.
                if (anySubscription && !Controller.Stopping)
                {
                    if (Settings.PersistSubscriptions)
                    {
                        storeNotificationSubscriptions();
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }
            return rp;
        }

        /// <summary>
        /// Mirrors subscribeNotifications: it removes the client location's subscription from each
        /// mapped notification class and reports a bool per tag. It does not touch the event
        /// distributors. Stored subscriptions are rewritten only when at least one unsubscribe
        /// succeeded, the controller is not stopping, and persistence is on.
        /// </summary>
        internal ValueWrapper unsubscribeNotifications(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper rp = new ValueWrapper(0, 0, 0, objectTags.Length)
            {
                ClientLocation = clientLocation,
                CallerId = callerId,
            };

            try
            {
                int loopCounter = 0;
                bool anyUnsubscription = false;
                foreach (string objectTag in objectTags)
                {
                    if (TagMappedObjects.ContainsKey(objectTag) && TagMappedObjects[objectTag] is BACnetNotificationClass)
                    {
                        SimpleBACnetObject sbo = TagMappedObjects[objectTag];
                        sbo.populateProperties(false);
                        BACnetNotificationClass nc = sbo as BACnetNotificationClass;
                        bool unsubscribed = nc.Unsubscribe(clientLocation, Settings.BACnetDeviceId);
                        rp.SetBoolValue(loopCounter, unsubscribed);
                        anyUnsubscription |= unsubscribed;
                    }
                    else
                    {
                        rp.SetBoolValue(loopCounter, false);
                    }

                    loopCounter++;
                }

                if (anyUnsubscription && !Controller.Stopping)
                {
                    if (Settings.PersistSubscriptions)
                    {
                        storeNotificationSubscriptions();
                    }
                }
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rp;
        }

        /// <summary>
        /// Collects an alarm summary from each requested device and returns them as an array in
        /// AnyValue, with the array's length in int slot 0. Bool slot 0 becomes true only after
        /// every device has been processed. An exception leaves it false and AnyValue unset.
        /// </summary>
        internal ValueWrapper readAlarmSummaries(string clientLocation, string callerId, bool filterBySubscription, string[] deviceTags)
        {
            ValueWrapper rp = new ValueWrapper()
            {
                ClientLocation = clientLocation,
                CallerId = callerId
            };
            rp.SetBoolValue(0, false);

            try
            {
                List<BACnetAlarmSummary> alarmSummaries = new List<BACnetAlarmSummary>();

                foreach (string deviceTag in deviceTags)
                {
                    // Devices are found by a linear search of DiscoveredDevices.Values for an
                    // equal Tag, and the first match wins. Unknown tags are skipped, so for three
                    // tags with one unknown, the returned count is 2.
                    SimpleBACnetDevice sbd = DiscoveredDevices.Values
                        .Where(s => s.Tag == deviceTag)
                        .FirstOrDefault();
                    if (sbd != null)
                    {
                        // When filterBySubscription is false, this stays null and is passed
                        // unchanged to ReadAlarmSummary. Otherwise it holds the instance numbers
                        // of the device's notification classes that are monitored for this client.
                        IEnumerable<int> monitoringNotificationClasses = null;

                        if (filterBySubscription)
                        {
                            // Each notification-class object is cast with as, so an entry that is
                            // not a BACnetNotificationClass becomes null before IsMonitored is
                            // called on it.
                            var monitoringObjects = sbd.Objects.GetByType(BACnetObjectType.OBJECT_NOTIFICATION_CLASS).Select(sbo => sbo as BACnetNotificationClass);
                            // A class counts as monitored when the client location subscribed to
                            // its notifications. The query is lazy and is evaluated inside
                            // ReadAlarmSummary.
                            monitoringNotificationClasses = monitoringObjects.Where(bnc => bnc.IsMonitored(clientLocation))
                                .Select(bnc => bnc.Instance);
                        }

                        alarmSummaries.Add(sbd.ReadAlarmSummary(monitoringNotificationClasses));
                    }
                }

                // The count is taken from the list that was just copied to the array, so it always
                // equals the array's length.
                rp.AnyValue = alarmSummaries.ToArray();
                rp.SetIntValue(0, alarmSummaries.Count);
                rp.SetBoolValue(0, true);
            }
            catch (Exception ex)
            {
                string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errorMessage + ex.Message, EventLogEntryType.Error);
            }

            return rp;
        }
    }
}
