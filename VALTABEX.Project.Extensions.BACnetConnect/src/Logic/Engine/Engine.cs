/*
 * Wraps BACnet library objects in serializable types and moves alarm and event notifications from
 * a device to the subscribed clients. BACnetDeviceObjectPropertyReference copies the six fields of
 * a library reference into plain properties, so the copies survive serialization while the backing
 * object does not. BACnetNotificationClass queues incoming events while DistributeEvents is on and
 * passes each batch to every registered distributor. When its first client subscribes or its last
 * client unsubscribes, it rewrites the RecipientList property on the hosting device.
 * BACnetNotificationEvent carries one event's data and builds the address strings that tie an
 * event to its notification class and to the object that raised it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using System.Diagnostics;
using com.scadaengine.bacnet;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Interfaces;
using VALTABEX.Project.Extensions.Connectivity.Webserver.Carrier;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
    /// <summary>
    /// The constructor reads each value from the backing reference once, and every public property
    /// afterwards is plain storage. Only the private Set helpers write to the backing object and
    /// the property together.
    /// </summary>
    [Serializable]
    public class BACnetDeviceObjectPropertyReference : Identity
    {
        /// <summary>
        /// Marked NonSerialized and JsonIgnore, so it is null after deserialization and after the
        /// parameterless constructor. Each Get and Set helper checks it for null and then returns
        /// its default or false.
        /// </summary>
        [NonSerialized]
        [JsonIgnore]
        private readonly CBACnetDeviceObjectPropertyReference _BackingDeviceObjectPropertyReference;

        #region Constructors


        /// <summary>
        /// Leaves every property at its type default and the backing reference null, so a
        /// serializer can create the instance and then assign the properties.
        /// </summary>
        public BACnetDeviceObjectPropertyReference()
        {

        }

        /// <summary>
        /// The backing field must be assigned before the Get calls, because each call reads it. If
        /// null is passed, the property identifier gets its enum default, both instances and the
        /// array index get 0, and both object types get AnalogInput.
        /// </summary>
        public BACnetDeviceObjectPropertyReference(CBACnetDeviceObjectPropertyReference deviceObjectPropertyReference)
        {
            _BackingDeviceObjectPropertyReference = deviceObjectPropertyReference;
            PropertyIdentifier = GetPropertyIdentifier();
            PropertyArrayIndex = GetPropertyArrayIndex();
            ObjectIdentifierObjectType = GetObjectIdentifierObjectType();
            ObjectIdentifierObjectInstance = GetObjectIdentifierObjectInstance();
            DeviceIdentifierObjectType = GetDeviceIdentifierObjectType();
            DeviceIdentifierObjectInstance = GetDeviceIdentifierObjectInstance();
        }
        #endregion

        #region Properties


        private BACnetPropertyIdentifier _PropertyIdentifier;
        /// <summary>
        /// Assigning here changes only the local copy, not the backing library reference.
        /// SetPropertyIdentifier updates both.
        /// </summary>
        public BACnetPropertyIdentifier PropertyIdentifier
        {
            get { return _PropertyIdentifier; }
            set { _PropertyIdentifier = value; }
        }

        /// <summary>
        /// Returns default(BACnetPropertyIdentifier) when there is no backing reference or the
        /// library call throws. The exception is logged and not rethrown.
        /// </summary>
        private BACnetPropertyIdentifier GetPropertyIdentifier()
        {
            BACnetPropertyIdentifier propertyIdentifier = default(BACnetPropertyIdentifier);

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    propertyIdentifier = this._BackingDeviceObjectPropertyReference.GetPropertyIdentifier();
            }
            catch (Exception ex)
            {
                // The log line is prefixed with the method name in brackets, for example
                // "[GetPropertyIdentifier] " followed by the exception message.
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return propertyIdentifier;
        }

        /// <summary>
        /// Writes the library object first and updates the local copy only after that call returns.
        /// If the call throws, the copy keeps its old value and the method returns false, and it
        /// also returns false when there is no backing reference.
        /// </summary>
        private bool SetPropertyIdentifier(BACnetPropertyIdentifier propertyIdentifier)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetPropertyIdentifier(propertyIdentifier);
                    this.PropertyIdentifier = propertyIdentifier;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return successfullySet;
        }

        private Int32 _PropertyArrayIndex;
        /// <summary>
        /// Starts at 0 when built without a backing reference or when reading the index fails.
        /// </summary>
        public Int32 PropertyArrayIndex
        {
            get { return _PropertyArrayIndex; }
            set { _PropertyArrayIndex = value; }
        }

        private Int32 GetPropertyArrayIndex()
        {
            Int32 propertyArrayIndex = 0;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    propertyArrayIndex = this._BackingDeviceObjectPropertyReference.GetPropertyArrayIndex();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return propertyArrayIndex;
        }

        /// <summary>
        /// Follows the same order as SetPropertyIdentifier: library first, then the local copy,
        /// with false on a null backing reference or an exception.
        /// </summary>
        private bool SetPropertyArrayIndex(Int32 propertyArrayIndex)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetPropertyArrayIndex(propertyArrayIndex);
                    this.PropertyArrayIndex = propertyArrayIndex;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return successfullySet;
        }

        private BACnetObjectType _ObjectIdentifierObjectType;
        public BACnetObjectType ObjectIdentifierObjectType
        {
            get { return _ObjectIdentifierObjectType; }
            set { _ObjectIdentifierObjectType = value; }
        }

        /// <summary>
        /// Falls back to AnalogInput rather than the enum default. A reference with no backing
        /// object therefore reports AnalogInput as its object type.
        /// </summary>
        private BACnetObjectType GetObjectIdentifierObjectType()
        {
            BACnetObjectType objectIdentifierObjectType = BACnetObjectType.AnalogInput;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    objectIdentifierObjectType = this._BackingDeviceObjectPropertyReference.GetObjectIdentifierObjectType();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return objectIdentifierObjectType;
        }

        /// <summary>
        /// The local ObjectIdentifierObjectType changes only if the library setter did not throw.
        /// </summary>
        private bool SetObjectIdentifierObjectType(BACnetObjectType objectIdentifierObjectType)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetObjectIdentifierObjectType(objectIdentifierObjectType);
                    this.ObjectIdentifierObjectType = objectIdentifierObjectType;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return successfullySet;
        }

        private Int32 _ObjectIdentifierObjectInstance;
        /// <summary>
        /// This value and ObjectIdentifierObjectType together select the object that
        /// ResolvePropertyDataType looks up inside a device.
        /// </summary>
        public Int32 ObjectIdentifierObjectInstance
        {
            get { return _ObjectIdentifierObjectInstance; }
            set { _ObjectIdentifierObjectInstance = value; }
        }

        private Int32 GetObjectIdentifierObjectInstance()
        {
            Int32 objectIdentifierObjectInstance = 0;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    objectIdentifierObjectInstance = this._BackingDeviceObjectPropertyReference.GetObjectIdentifierObjectInstance();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return objectIdentifierObjectInstance;
        }

        /// <summary>
        /// The library method called here is SetObjectIdentifierInstance, while the property it
        /// mirrors is ObjectIdentifierObjectInstance.
        /// </summary>
        private bool SetObjectIdentifierObjectInstance(Int32 objectIdentifierObjectInstance)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetObjectIdentifierInstance(objectIdentifierObjectInstance);
                    this.ObjectIdentifierObjectInstance = objectIdentifierObjectInstance;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }
            return successfullySet;
        }

        private BACnetObjectType _DeviceIdentifierObjectType;

        public BACnetObjectType DeviceIdentifierObjectType
        {
            get { return _DeviceIdentifierObjectType; }
            set { _DeviceIdentifierObjectType = value; }
        }

        /// <summary>
        /// Uses the same AnalogInput fallback as GetObjectIdentifierObjectType when there is no
        /// backing reference or the read throws.
        /// </summary>
        private BACnetObjectType GetDeviceIdentifierObjectType()
        {
            BACnetObjectType deviceIdentifierObjectType = BACnetObjectType.AnalogInput;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    deviceIdentifierObjectType = this._BackingDeviceObjectPropertyReference.GetDeviceIdentifierObjectType();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return deviceIdentifierObjectType;
        }

        private bool SetDeviceIdentifierObjectType(BACnetObjectType deviceIdentifierObjectType)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetDeviceIdentifierObjectType(deviceIdentifierObjectType);
                    this.DeviceIdentifierObjectType = deviceIdentifierObjectType;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return successfullySet;
        }

        private Int32 _DeviceIdentifierObjectInstance;
        /// <summary>
        /// ResolvePropertyDataType treats -1 here as "use HostingDeviceInstance instead".
        /// </summary>
        public Int32 DeviceIdentifierObjectInstance
        {
            get { return _DeviceIdentifierObjectInstance; }
            set { _DeviceIdentifierObjectInstance = value; }
        }

        /// <summary>
        /// Returns 0, not -1, when the backing reference is missing or throws. So the
        /// HostingDeviceInstance fallback in ResolvePropertyDataType is not triggered by a missing
        /// backing reference.
        /// </summary>
        private Int32 GetDeviceIdentifierObjectInstance()
        {
            Int32 deviceIdentifierObjectInstance = 0;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                    deviceIdentifierObjectInstance = this._BackingDeviceObjectPropertyReference.GetDeviceIdentifierObjectInstance();
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return deviceIdentifierObjectInstance;
        }

        /// <summary>
        /// The library setter called here is SetDeviceIdentifierInstance; the local copy is updated
        /// only after it returns.
        /// </summary>
        private bool SetDeviceIdentifierObjectInstance(Int32 deviceIdentifierObjectInstance)
        {
            bool successfullySet = false;

            try
            {
                if (this._BackingDeviceObjectPropertyReference != null)
                {
                    this._BackingDeviceObjectPropertyReference.SetDeviceIdentifierInstance(deviceIdentifierObjectInstance);
                    this.DeviceIdentifierObjectInstance = deviceIdentifierObjectInstance;
                    successfullySet = true;
                }
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, System.Diagnostics.EventLogEntryType.Error);
            }

            return successfullySet;
        }

        /// <summary>
        /// Not set by either constructor; callers must assign it before ResolvePropertyDataType for
        /// the -1 fallback to find a device.
        /// </summary>
        public Int32 HostingDeviceInstance { get; set; }

        /// <summary>
        /// Written only by ResolvePropertyDataType when a matching property is found; otherwise it
        /// keeps whatever value it had.
        /// </summary>
        public BACnetApplicationTagNumber PropertyDataType { get; set; }

        /// <summary>
        /// Looks up a device in the discovered-devices map, then an object in it by type and
        /// instance, then a property by identifier, and copies that property's DataType. Example:
        /// with DeviceIdentifierObjectInstance -1 and HostingDeviceInstance 1200, it searches
        /// device 1200. If that key is absent or no property matches, PropertyDataType is left
        /// unchanged, and any exception along the way is logged.
        /// </summary>
        public void ResolvePropertyDataType(ConcurrentDictionary<int, SimpleBACnetDevice> discoveredDevices)
        {
            try
            {
                // Retrieving the simple device based on DeviceIdentifierObjectInstance; if value is -1, use
                // HostingDeviceInstance instead.
                int bacNetInstanceId = DeviceIdentifierObjectInstance == -1 ? HostingDeviceInstance : DeviceIdentifierObjectInstance;
                if (discoveredDevices.ContainsKey(bacNetInstanceId))
                {
                    List<SimpleBACnetObject> boditems = discoveredDevices[bacNetInstanceId].Objects;
                    // Both the object type and the instance must match, and the first matching
                    // object in the device's list is used.
                    SimpleBACnetObject bo = boditems.Where(o => o.ObjectType == ObjectIdentifierObjectType && o.Instance == ObjectIdentifierObjectInstance).FirstOrDefault();
                    List<SimpleBACnetProperty> bpitems = bo.Properties;
                    // A property with the same identifier is taken from the matched object, again
                    // the first one if there are several.
                    SimpleBACnetProperty bp = bpitems.Where(p => p.PropertyIdentifier == PropertyIdentifier).FirstOrDefault();
                    if (bp != null)
                    {
                        PropertyDataType = bp.DataType;
                    }
                }

            }
            catch (Exception ex)
            {
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }
        }

        public string GetString()
        {
            // The enums are written as their integer values in the order object type, object
            // instance, property, array index, device type, device instance. For object instance
            // 5, array index 0 and device instance 1200, the result reads (T,5,P,0,D,1200), where
            // T, P and D are the integer values of the three enums.
            string referenceString = string.Format("({0},{1},{2},{3},{4},{5})", (Int32)ObjectIdentifierObjectType, ObjectIdentifierObjectInstance, (Int32)PropertyIdentifier, PropertyArrayIndex, (Int32)DeviceIdentifierObjectType, DeviceIdentifierObjectInstance);
            return referenceString;
        }

        #endregion
    }

    /// <summary>
    /// Events enter through distributeEventAsync and wait in _EventDataQueue. The queue later hands
    /// an array of them to sendQueuedEventData, which passes it to every distributor. Subscribe and
    /// Unsubscribe keep SubscriberLocations under the inherited LockHandle, and a change from zero
    /// to one subscriber, or from one to zero, triggers a rewrite of the device's recipient list.
    /// </summary>
    [Serializable]
    public class BACnetNotificationClass : SimpleBACnetObject
    {
        #region Fields
        /// <summary>
        /// Readonly and not part of GetObjectData, so both constructors must create it with
        /// sendQueuedEventData as the callback.
        /// </summary>
        private readonly TimedQueue<BACnetNotificationEvent> _EventDataQueue;
        /// <summary>
        /// Created on first access through EventDistributors and not written by GetObjectData, so
        /// it is empty after deserialization until distributors are added again.
        /// </summary>
        private Dictionary<string, IEventDistributor> _EventDistributors;
        /// <summary>
        /// Created lazily like the distributor map and also not persisted, so a deserialized
        /// instance starts with no subscribers.
        /// </summary>
        private List<string> _SubscriberLocations;
        #endregion

        #region Constructors
        /// <summary>
        /// Fixes the base object type to NotificationClass. DistributeEvents starts false, so no
        /// event is queued until a caller turns it on.
        /// </summary>
        public BACnetNotificationClass(SimpleBACnetDevice hostingDevice, Int32 instance, string name) : base(hostingDevice, BACnetObjectType.NotificationClass, instance, name)
        {
            _EventDataQueue = new TimedQueue<BACnetNotificationEvent>(sendQueuedEventData,500);
        }

        #region Serialization

        /// <summary>
        /// If reading DistributeEvents throws, the queue is not created and only a warning is
        /// logged. DistributeEvents then stays false, so distributeEventAsync never touches the
        /// missing queue.
        /// </summary>
        internal BACnetNotificationClass(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            try
            {
                DistributeEvents = (Boolean)info.GetValue("DistributeEvents", typeof(bool));
                _EventDataQueue = new TimedQueue<BACnetNotificationEvent>(sendQueuedEventData, 500);
            }
            catch (Exception ex)
            {
                DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + ex.Message, EventLogEntryType.Warning);
            }
        }

        /// <summary>
        /// Besides the base data, only DistributeEvents is stored; the subscribers, distributors
        /// and queued events are not.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("DistributeEvents", DistributeEvents);
        }
        #endregion
        #endregion

        #region Properties
        public Boolean DistributeEvents { get; set; }

        /// <summary>
        /// Returns the live dictionary, so callers register or remove distributors by changing it
        /// directly.
        /// </summary>
        public Dictionary<string, IEventDistributor> EventDistributors
        {
            get
            {
                if (_EventDistributors == null)
                {
                    _EventDistributors = new Dictionary<string, IEventDistributor>();
                }

                return _EventDistributors;
            }
        }

        /// <summary>
        /// Returns the live list; Subscribe, Unsubscribe and IsMonitored change or read it only
        /// while holding LockHandle.
        /// </summary>
        public List<string> SubscriberLocations
        {
            get
            {
                if (_SubscriberLocations == null)
                {
                    _SubscriberLocations = new List<string>();
                }

                return _SubscriberLocations;
            }
        }
        #endregion

        #region Methods



        /// <summary>
        /// Wraps the whole batch array in one ValueWrapper and gives that same wrapper to every
        /// distributor. The subscriber list and a fresh UTC timestamp are passed on each call, so
        /// with no distributors registered the batch is simply discarded.
        /// </summary>
        private void sendQueuedEventData(BACnetNotificationEvent[] queueItems)
        {
            ValueWrapper valueWrapper =
                    new ValueWrapper
                    {
                        AnyValue = queueItems
                    };
            foreach (IEventDistributor eventDistributor in EventDistributors.Values)
            {
                eventDistributor.DispatchEventAsync(SubscriberLocations, valueWrapper, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// Drops the event when DistributeEvents is false. Otherwise it only enqueues the event,
        /// and dispatch happens later when the queue invokes sendQueuedEventData.
        /// </summary>
        internal void distributeEventAsync(BACnetNotificationEvent eventData)
        {
            if (DistributeEvents)
            {
                _EventDataQueue.EnqueueWithLock(eventData);
            }
        }

        /// <summary>
        /// Reads the RecipientList of this notification class on the hosting device and builds a
        /// new list. The new list starts with bacNetDeviceId if there are subscribers, then holds
        /// every old entry except a Device recipient with that same instance, and it is written
        /// back. Example: old list [device 10, device 77], id 77. With one subscriber the new list
        /// is [77 all day, 10]; with none it is [10].
        /// </summary>
        private Boolean updateNotificationClassRecipients(Int32 bacNetDeviceId)
        {
            Boolean successfullyUpdated = false;
            CBACnetServiceReadProperty readProperty;
            CBACnetServiceWriteProperty writeProperty;
            CSequenceOfBACnetDestination originalDests, newDests;

            try
            {
                readProperty = new CBACnetServiceReadProperty();
                writeProperty = new CBACnetServiceWriteProperty();
                originalDests = new CSequenceOfBACnetDestination();
                newDests = new CSequenceOfBACnetDestination();

                // A non-zero result means the read failed. The error class and code are logged,
                // and nothing is written, so the method returns false.
                if (readProperty.Execute(HostingDevice.Instance, BACnetObjectType.NotificationClass, this.Instance, BACnetPropertyIdentifier.RecipientList) != 0)
                {
                    CBACnetError error = readProperty.GetError();
                    string eMsg1 = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                    string eMsg2 = string.Format("Read service failed: error class = {0}, error code = {1}", error.GetErrorClass(), error.GetErrorCode());
                    DebugEngine.CreateLogEntry(eMsg1 + eMsg2, EventLogEntryType.Warning);
                }
                else
                {
                    // Points the write at the same device, object and RecipientList property that
                    // were just read.
                    writeProperty.SetDeviceID(HostingDevice.Instance);
                    writeProperty.SetObjectIdentifierObjectType(BACnetObjectType.NotificationClass);
                    writeProperty.SetObjectIdentifierInstance(this.Instance);
                    writeProperty.SetPropertyIdentifier(BACnetPropertyIdentifier.RecipientList);

                    // The sequence taken from the write service's property value is the one filled
                    // below and then sent by Execute.
                    newDests = writeProperty.GetPropertyValue().GetSequenceOfDestination();

                    // Add this device to the recipient list while there are subscribers
                    lock (LockHandle)
                    {
                        // Subscribe calls this after adding its location and Unsubscribe after
                        // removing it, so the count decides whether this device is listed or left
                        // out.
                        if (SubscriberLocations.Count > 0)
                        {
                            CBACnetDestination newDest = newDests.Add();
                            newDest.Set(bacNetDeviceId);
                            // The window runs from 00:00:00.000 to 23:59:59.999, covering the
                            // whole day, so the device is a recipient at any time of day.
                            newDest.GetFromTime().SetTime(0, 0, 0, 0);
                            newDest.GetToTime().SetTime(23, 59, 59, 999);
                        }
                    }

                    // Append current recipients to the recipient list
                    CBACnetDestination originalDest = new CBACnetDestination();
                    // Old entries are copied only when the read value is a sequence. Otherwise the
                    // new list holds just this device, or nothing when there are no subscribers.
                    if (readProperty.GetPropertyValue().GetChoice() == BACnetApplicationTagNumber.SequenceValue)
                    {
                        originalDests = readProperty.GetPropertyValue().GetSequenceOfDestination();

                        // Skipping any old Device entry with bacNetDeviceId keeps the device from
                        // being listed twice and is what removes it on the last unsubscribe.
                        for (int index = 0; index < originalDests.GetSize(); index++)
                        {
                            originalDest = originalDests.GetItem(index);

                            // Skip over the device being (un)subscribed
                            if (originalDest.GetRecipient().GetRecipientType() == BACnetRecipientType.Device && originalDest.GetRecipient().GetObjectIdentifierInstance() == bacNetDeviceId)
                                continue; // go to next item in for loop

                            CBACnetDestination newDest = newDests.Add();
                            // Every other recipient is carried over unchanged, so other recipients
                            // set on the device are kept.
                            newDest.Copy(originalDest);
                        }
                    }


                    
                    // WriteProperty recipents
                    if (writeProperty.Execute() == 0)
                        successfullyUpdated = true;
                    else
                    {
                        // A failed write is logged with its error class and code, and the method
                        // returns false.
                        CBACnetError error = writeProperty.GetError();
                        string eMsg1 = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                        string eMsg2 = string.Format("Write service failed: error class = {0}, error code = {1}", error.GetErrorClass(), error.GetErrorCode());
                        DebugEngine.CreateLogEntry(eMsg1 + eMsg2, EventLogEntryType.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the library calls is logged, and the method returns false.
                string errMsg = string.Format("[{0}] ", MethodInfo.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(errMsg + ex.Message, EventLogEntryType.Error);
            }

            return successfullyUpdated;
        }

        /// <summary>
        /// Returns true when the location is already present or is not the first subscriber,
        /// because then the device is not contacted. If the update for the first subscriber fails,
        /// false is returned but the location stays in the list.
        /// </summary>
        public Boolean Subscribe(string clientLocation, Int32 bacNetDeviceId)
        {
            Boolean successfull = true;

            // The lock is held across the read and write to the device, so IsMonitored and other
            // Subscribe or Unsubscribe calls wait until the recipient list is rewritten.
            lock (this.LockHandle)
            {
                if (!this.SubscriberLocations.Contains(clientLocation))
                {
                    this.SubscriberLocations.Add(clientLocation);
                    if (this.SubscriberLocations.Count == 1)
                    {
                        //on first subscriber added, call update
                        successfull = updateNotificationClassRecipients(bacNetDeviceId);
                    }
                }
            }
            return successfull;
        }

        /// <summary>
        /// An unknown location returns true without contacting the device. Removing the last
        /// location rewrites the recipient list without bacNetDeviceId, and a failed rewrite
        /// returns false although the location is already gone.
        /// </summary>
        public Boolean Unsubscribe(string clientLocation, Int32 bacNetDeviceId)
        {
            Boolean successfull = true;

            lock (this.LockHandle)
            {
                if (this.SubscriberLocations.Contains(clientLocation))
                {
                    this.SubscriberLocations.Remove(clientLocation);
                    if (this.SubscriberLocations.Count == 0)
                    {
                        //on last subscriber removed, call update
                        successfull = updateNotificationClassRecipients(bacNetDeviceId);
                    }
                }
            }
            return successfull;
        }

        /// <summary>
        /// Whether the client location subscribed to the notifications of this class.
        /// </summary>
        public Boolean IsMonitored(string clientLocation)
        {
            // Taking LockHandle keeps this check from running in the middle of an Add or Remove on
            // the list.
            lock (this.LockHandle)
            {
                return this.SubscriberLocations.Contains(clientLocation);
            }
        }
        #endregion

        #region Static Methods
        
        /// <summary>
        /// For device 1200 and notification class instance 3, the string ends in
        /// |BACnet|1200|NotificationClass3. The format matches
        /// BACnetNotificationEvent.GetNotificationClassAddress, so both give the same string for
        /// the same two numbers.
        /// </summary>
        public static string FormatNotificationClassAddress(Int32 DeviceInstance, Int32 NotificationClassObjectInstance)
        {
            return string.Format("B-CON|BACnet|{0}|NotificationClass{1}", DeviceInstance, NotificationClassObjectInstance);
        }

        #endregion
    }

    /// <summary>
    /// Pairs a notification class tag with its subscriber locations as a plain settable holder.
    /// </summary>
    public class NotificationClassSubscriberStore
    {
        public NotificationClassSubscriberStore()
        {
        }

        /// <summary>
        /// Keeps the given list object itself, so later changes to that list are seen through
        /// SubscriberLocations.
        /// </summary>
        public NotificationClassSubscriberStore(string NotificationClassTag, List<string> SubscriberLocations)
        {
            this.NotificationClassTag = NotificationClassTag;
            this.SubscriberLocations = SubscriberLocations;
        }

        public string NotificationClassTag { get; set; }
        public List<string> SubscriberLocations { get; set; }
    }

    /// <summary>
    /// The constructor sets every string to empty and the event type to EventTypeUnknown. Numbers,
    /// enums and flags keep their defaults, and EventObjectValue stays null until a caller fills
    /// it.
    /// </summary>
    [Serializable]
    public class BACnetNotificationEvent : Identity
    {
        public BACnetNotificationEvent()
        {
            MessageText = string.Empty;
            // TimeStamp starts in local time, while sendQueuedEventData stamps each dispatch with
            // DateTime.UtcNow.
            TimeStamp = DateTime.Now;
            BACnetEventType = BACnetEventType.EventTypeUnknown;
            NotificationClassObjectTag = string.Empty;
            EventObjectIdentifierTag = string.Empty;
            EventObjectIdentifierDescription = string.Empty;
            EventObjectIdentifierObjectName = string.Empty;
            TimeStampSerialized = string.Empty;
        }

        public Int32 InitiatingDeviceIdentifierObjectInstance { get; set; }
        public Int32 NotificationClassObjectInstance { get; set; }
        public BACnetNotifyType NotifyType { get; set; }
        public BACnetEventState FromState { get; set; }
        public BACnetEventState ToState { get; set; }
        public string MessageText { get; set; }
        public Int32 Priority { get; set; }
        public BACnetObjectType EventObjectIdentifierObjectType { get; set; }
        public Int32 EventObjectIdentifierObjectInstance { get; set; }
        public DateTime TimeStamp { get; set; }
        public BACnetEventType BACnetEventType { get; set; }
        public Object EventObjectValue { get; set; }
        public String TimeStampSerialized { get; set; }
        public Int32 ProcessIdentifier { get; set; }
        public Boolean AckRequired { get; set; }
        public string NotificationClassObjectTag { get; set; }
        public string EventObjectIdentifierTag { get; set; }
        public string EventObjectIdentifierDescription { get; set; }
        public string EventObjectIdentifierObjectName { get; set; }

        /// <summary>
        /// Produces the same string as FormatNotificationClassAddress, using the initiating device
        /// instance and the notification class instance.
        /// </summary>
        public string GetNotificationClassAddress()
        {
            return string.Format("B-CON|BACnet|{0}|NotificationClass{1}", InitiatingDeviceIdentifierObjectInstance, NotificationClassObjectInstance);
        }

        public string GetObjectIdentifierAddress()
        {
            // Uses the enum member name with any "BACnetObjectType" text removed; Replace changes
            // nothing when the name lacks it. Example: AnalogInput, instance 4, device 1200 gives
            // a string ending in |BACnet|1200|AnalogInput4.
            return string.Format("B-CON|BACnet|{0}|{1}{2}", InitiatingDeviceIdentifierObjectInstance, EventObjectIdentifierObjectType.ToString().Replace("BACnetObjectType",string.Empty), EventObjectIdentifierObjectInstance);
        }
    }
}
