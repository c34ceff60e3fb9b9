/*
 * Answers client queries against the EDE collections: devices, objects mapped by tag and
 * properties mapped by tag. Each query builds a ValueWrapper stamped with the caller's location
 * and id. It fills one string array per requested item, plus a parallel int array where
 * identifiers are returned. Device tags lead to object tags, and object tags lead to property
 * tags. getEdePropertyValues reuses getEdePropertyTags, then swaps each tag for its tag, timestamp
 * and value text. The three tag getters catch and log any exception inside their try block, so a
 * failure returns the wrapper with whatever was filled before it.
 */
#region


using VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine.Services;
using VALTABEX.Project.Extensions.BACnetConnect.Properties;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Webserver;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;

using com.scadaengine.bacnet;

using Newtonsoft.Json;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;

using Timer = System.Timers.Timer;

#endregion

// ReSharper disable CommentTypo
// ReSharper disable CompareOfFloatsByEqualityOperator
// ReSharper disable FunctionComplexityOverflow
// ReSharper disable HeapView.ObjectAllocation
// ReSharper disable ImplicitlyCapturedClosure
// ReSharper disable InvertIf
// ReSharper disable MergeConditionalExpression
// ReSharper disable SuggestBaseTypeForParameter

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    public partial class BACnetConnector : Identity,
        IOnCOVHost,
        IOnEventHost
    {
        private static object extJsHelper = null;
        private static CBACnetLocalDevice _LocalDevice = null;
        private readonly TimedQueue<SimpleBACnetDevice> _IamQueue;
        private static CBACnetServiceIamOverride _IamOveride = null;
        private static CBACnetServiceEventNotificationRequestOverride _EventNotificationRequestOveride = null;
        private static CBACnetServiceCovNotificationRequestOverride _CovNotificationRequestOverride = null;
        private static BACnetCache _BACnetCache = null;
        private bool _FragmentedRescan = false;
        private Timer _NetworkAutoScanTimer = null;
        private Timer _TimeSyncTimer = null;
        private SimpleBACnetDevice _ServerDevice = null;
        private string _SubscriptionString = string.Empty;
        private Dictionary<string, string[]> _StoredSubscriptions = new Dictionary<string, string[]>();
        /// <summary>
        /// EDE devices by int key; getEdeDeviceTags reports them in the dictionary's enumeration
        /// order, and getEdeObjectTags finds them by their Tag rather than by key.
        /// </summary>
        private Dictionary<int, SimpleBACnetDevice> _EdeDevices = new Dictionary<int, SimpleBACnetDevice>();
        /// <summary>
        /// Lookups in getEdePropertyTags match the object's Tag property across all values instead
        /// of using the dictionary key.
        /// </summary>
        private Dictionary<string, SimpleBACnetObject> _TagMappedEdeObjects = new Dictionary<string, SimpleBACnetObject>();
        /// <summary>
        /// getEdePropertyValues looks properties up by key, using the property tags that
        /// getEdePropertyTags returns, so a property whose key differs from its Tag is left out of
        /// that result.
        /// </summary>
        private Dictionary<string, SimpleBACnetProperty> _TagMappedEdeProperties = new Dictionary<string, SimpleBACnetProperty>();
        private bool _IsStarted;
        private DateTime _StartTimeStamp;
        private ExtensionSettings _Settings;
        private string _AdapterName;
        private IValueDistributor _ValueDistributor;
        private IEventDistributor _EventDistributor;
        private IInformationDistributor _InformationDistributor;
        private ConcurrentDictionary<int, SimpleBACnetDevice> _BacNetDevices = new ConcurrentDictionary<int, SimpleBACnetDevice>();
        private DateTime _LastReadingTimeStamp;
        private ConcurrentDictionary<string, SimpleBACnetObject> _TagMappedObjects = new ConcurrentDictionary<string, SimpleBACnetObject>();
        private ConcurrentDictionary<string, SimpleBACnetProperty> _TagMappedProperties = new ConcurrentDictionary<string, SimpleBACnetProperty>();
        private Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty> _CurrentPropertyCollection = new Dictionary<IBACnetPropertyAddress, SimpleBACnetProperty>();
        private ConcurrentDictionary<string, List<string>> _DriverMessages = new ConcurrentDictionary<string, List<string>>();
        private DriverRegistrationState _DriverState = DriverRegistrationState.Initialize;
        private Exception _LastDriverException = null;
        private string _LastDriverMessage = string.Empty;

        /// <summary>
        /// Returns the dictionary itself, so callers can change its contents; only replacing the
        /// reference is private.
        /// </summary>
        public Dictionary<int, SimpleBACnetDevice> EdeDevices
        {
            get { return _EdeDevices; }
            private set { _EdeDevices = value; }
        }

        public Dictionary<string, SimpleBACnetObject> TagMappedEdeObjects
        {
            get { return _TagMappedEdeObjects; }
            private set { _TagMappedEdeObjects = value; }
        }

        public Dictionary<string, SimpleBACnetProperty> TagMappedEdeProperties
        {
            get { return _TagMappedEdeProperties; }
            private set { _TagMappedEdeProperties = value; }
        }
        internal ValueWrapper getEdeDeviceTags(string clientLocation, string callerId, bool addDeviceObjectTag)
        {
            // Slot 0 holds device tags; a second slot, requested through addDeviceObjectTag, holds
            // each device's device-object tag.
            ValueWrapper result = new ValueWrapper(addDeviceObjectTag ? 2 : 1, 0, 0, 0)
            { ClientLocation = clientLocation, CallerId = callerId };

            try
            {
                // Taking one array keeps both slots in the same device order, so index i in slot 1
                // belongs to the device at index i in slot 0.
                SimpleBACnetDevice[] query = EdeDevices.Values.ToArray();

                result.SetStringValues(0, query.Select(d => d.Tag).ToArray());

                if (addDeviceObjectTag)
                {
                    // Picks each device's first object of type Device, or null when the device has
                    // none.
                    IEnumerable<SimpleBACnetObject> deviceObjects = query.Select(device => new { device, deviceObject = device.Objects.GetByType(BACnetObjectType.Device).FirstOrDefault() }).Select(d => d.deviceObject);

                    // A device without a Device object gets an empty string, so both arrays keep
                    // equal length; for three devices where the second lacks one, slot 1 is [tagA,
                    // "", tagC].
                    result.SetStringValues(1, deviceObjects.Select(dobj => dobj != null ? dobj.Tag : string.Empty).ToArray());
                }
            }
            catch (Exception ex)
            {
                string traceMessage = string.Format("[{0}] ", (MethodBase.GetCurrentMethod()).Name);

                DebugEngine.CreateLogEntry(traceMessage + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        /// <summary>
        /// Fills one slot per requested device tag, in request order, with that device's object
        /// tags sorted by tag and their object types.
        /// </summary>
        internal ValueWrapper getEdeObjectTags(string clientLocation, string callerId, string[] deviceTags)
        {
            // deviceTags.Length is read before the try, so a null array throws to the caller
            // instead of being logged.
            ValueWrapper result = new ValueWrapper(deviceTags.Length, 0, 0, 0) { ClientLocation = clientLocation, CallerId = callerId };

            try
            {
                int localIDX = 0;
                foreach (string deviceTag in deviceTags)
                {
                    // Matches on Tag; if several EDE devices share a tag, only the first one found
                    // is used.
                    IEnumerable<SimpleBACnetDevice> qDEV =
                        _EdeDevices.Values.Where(d => d.Tag.Equals(deviceTag));

                    if (qDEV.Count() > 0)
                    {
                        // Both arrays below enumerate this same ordered query, so the type at
                        // index i belongs to the object tag at index i.
                        IOrderedEnumerable<SimpleBACnetObject> qOBJ = qDEV.First().Objects.OrderBy(o => o.Tag);

                        result.SetStringValues(localIDX, qOBJ.Select(o => o.Tag).ToArray());
                        result.SetIntValues(localIDX, qOBJ.Select(o => (int)o.ObjectType).ToArray());
                    }
                    else
                    {
                        // An unknown tag still takes a slot, with empty arrays, so result indexes
                        // stay aligned with deviceTags; requesting [A, X, B] with X absent leaves
                        // slot 1 empty.
                        result.SetStringValues(localIDX, new string[] {});
                        result.SetIntValues(localIDX, new int[] {});
                    }

                    localIDX++;
                }
            }
            catch (Exception ex)
            {
                string traceMessage = string.Format("[{0}] ", (MethodBase.GetCurrentMethod()).Name);

                DebugEngine.CreateLogEntry(traceMessage + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        /// <summary>
        /// Fills one string and one int slot per object tag with that object's properties sorted by
        /// property tag. The strings are the tags, or timestamp and value text with addDescription,
        /// and the ints are the property identifiers.
        /// </summary>
        internal ValueWrapper getEdePropertyTags(string clientLocation, string callerId, string[] objectTags, bool addDescription)
        {
            ValueWrapper result = new ValueWrapper(objectTags.Length, objectTags.Length, 0, 0) { ClientLocation = clientLocation, CallerId = callerId };

            try
            {
                int localIDX = 0;
                foreach (string objectTag in objectTags)
                {
                    SimpleBACnetObject[] qOBJ = _TagMappedEdeObjects.Values.Where(o => o.Tag.Equals(objectTag)).ToArray();

                    if (qOBJ.Count() > 0)
                    {
                        // Runs the same search again and takes the first match, so duplicate
                        // object tags resolve to the first object found.
                        IOrderedEnumerable<SimpleBACnetProperty> qpTags =_TagMappedEdeObjects.Values.Where(o => o.Tag.Equals(objectTag)).First().Properties.OrderBy(p => p.Tag);

                        // With addDescription each string is "[timestamp]<br />value", with an
                        // empty value when Value is null; the text carries no tag, so it pairs
                        // with its property only by index.
                        result.SetStringValues(localIDX, qpTags.Select(p =>
                            addDescription
                                ? string.Format("[{0}]<br />{1}", p.TimeStamp.ToIso8601String(), p.Value != null ? p.Value.ToString() : string.Empty)
                                : p.Tag).ToArray());
                        // Uses the same ordering as the strings, so identifier i describes string
                        // i.
                        result.SetIntValues(localIDX, qpTags.Select(p => (int)p.PropertyIdentifier).ToArray());
                    }
                    else
                    {
                        result.SetStringValues(localIDX, new string[] { });
                        result.SetIntValues(localIDX, new int[] { });
                    }

                    localIDX++;
                }
            }
            catch (Exception ex)
            {
                string traceMessage = string.Format("[{0}] ", (MethodBase.GetCurrentMethod()).Name);

                DebugEngine.CreateLogEntry(traceMessage + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        /// <summary>
        /// Calls getEdePropertyTags without descriptions, so each string slot first holds the
        /// sorted property tags, which this loop then replaces.
        /// </summary>
        internal ValueWrapper getEdePropertyValues(string clientLocation, string callerId, string[] objectTags)
        {
            ValueWrapper result = getEdePropertyTags(clientLocation, callerId, objectTags, false);

            // No try block here: an exception thrown while formatting reaches the caller.
            for (int localIDX = 0; localIDX < result.StringValues.GetLength(0);localIDX++)
            {
                // Only tags present as keys in TagMappedEdeProperties are kept. Each becomes three
                // CRLF-separated lines: tag, ISO 8601 timestamp and value text; a property holding
                // 21.5 yields its tag, its timestamp and "21.5". A dropped tag leaves the string
                // slot shorter than its int slot of identifiers.
                IEnumerable<string> qTagValues = result.StringValues[localIDX].
                    Where(tag => TagMappedEdeProperties.ContainsKey(tag)).
                        Select(tag => string.Format("{0}\r\n{1}\r\n{2}", 
                            tag, 
                            TagMappedEdeProperties[tag].TimeStamp.ToIso8601String(), 
                                TagMappedEdeProperties[tag].Value != null ? 
                                    TagMappedEdeProperties[tag].Value.ToString() : 
                                        string.Empty));

                // Replaces the whole slot, so the plain tags from the first pass are gone from the
                // result.
                result.SetStringValues(localIDX, qTagValues.ToArray());
            }

            return result;
        }
    }
}
