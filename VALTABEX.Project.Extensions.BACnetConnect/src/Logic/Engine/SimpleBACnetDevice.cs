using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using VALTABEX.Project.Extensions.Connectivity;
using VALTABEX.Project.Extensions.Connectivity.DAE;
using VALTABEX.Project.Extensions.Connectivity.Enums;
using com.scadaengine.bacnet;
using Newtonsoft.Json;
using Timer = System.Timers.Timer;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine
{
	/// <summary>
	/// One field device: its discovered objects, its online state and the quality it pushes to its
	/// properties, and its alarm, event, enrolment and EDE exports.
	/// </summary>
	[Serializable]
	public class SimpleBACnetDevice : SimpleBACnetBase
	{
		#region Private Fields
		/// <summary>
		/// Not serialized; the field initializer recreates it in both constructors.
		/// </summary>
		[NonSerialized]
		private readonly CBACnetAny _ParseHelper = new CBACnetAny();
		private Timer _SystemStatusTimer = null;
		private int _FetchObjectsIsRunning = 0;
		/// <summary>
		/// 4194302 is 2^22 - 2, one below the all-ones value of the 22-bit instance field.
		/// </summary>
		public static readonly int MaxInstance = 4194302;
		/// <summary>
		/// Shared placeholder with instance 0, an empty address string and no hosting connector.
		/// </summary>
		public static readonly SimpleBACnetDevice DummyDevice = new SimpleBACnetDevice(0, 0, BACnetSegmentation.NoSegmenation, null, null);
		private DeviceState _State = DeviceState.Uncertain;
		private SimpleBACnetProperty _ValtabexSpecificDeviceOnlineProperty = null;
		private static int _DeviceCount = 0;
		private List<SimpleBACnetObject> _Objects = null;
		#endregion

		#region Ctor
		/// <summary>
		/// The BACnet address is only converted to a display string; a null address gives an empty
		/// string.
		/// </summary>
		public SimpleBACnetDevice(int instance, int vendorId, BACnetSegmentation segmentation, CBACnetAddress bacNetAddress,
			BACnetConnector hostingConnector)
		{
			this.Instance = instance;
			this.VendorId = vendorId;
			this.Segmentation = segmentation;
			// A failed address conversion does not stop construction; the exception message is
			// stored as the address string instead.
			try { this.BACnetAddressString = bacNetAddress == null ? string.Empty : bacNetAddress.GetMACAddressData().ToLocationString(); }
			catch (Exception e) { this.BACnetAddressString = e.Message; }
			this.HostingConnector = hostingConnector;
			// Address stays fixed on the instance, for example B-CON|BACnet|1234. Tag starts equal
			// to it and may later take the device name.
			this.Address = string.Format("B-CON|BACnet|{0}", this.Instance);
			this.Name = this.Instance.ToString();
			this.Tag = this.Address;
		}
		#endregion

		#region Serialization

		/// <summary>
		/// Boot ctor, used only in serialization mode to reload a serialized device
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		internal SimpleBACnetDevice(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// A failure while reading a field leaves that field and all fields after it at their
			// defaults; the device is still built from what was read.
			try
			{
				#region Deserialize the data paket
				this.Instance = (int)info.GetValue("Instance", typeof(int));
				this.VendorId = (int)info.GetValue("VendorId", typeof(int));
				this.Segmentation = (BACnetSegmentation)info.GetValue("Segmentation", typeof(BACnetSegmentation));
				this.LastAliveState = (DateTime)info.GetValue("LastAliveState", typeof(DateTime));
				// State is restored before Objects, so the setter's quality update runs over a
				// still empty list and changes no property quality during the restore.
				this.State = (DeviceState)info.GetValue("State", typeof(DeviceState));
				this.Objects = (List<SimpleBACnetObject>)info.GetValue("Objects", typeof(List<SimpleBACnetObject>));
				#endregion
			}
			catch(Exception ex)
			{
				DebugEngine.CreateLogEntry(string.Format("Error while deserializing object of type {0}, .NET exception raised: {1}",
					this.GetType().FullName, ex.Message), EventLogEntryType.Warning);
			}
			finally
			{
				// Not awaited, so the constructor returns at once. Three hundred seconds after the
				// restore, a device still of kind FromStore is marked Offline. This step is
				// scheduled even when reading the stored fields failed.
				ExecuteOnce(checkRestoredDevice, 300);
			}
		}
		
		/// <summary>
		/// The keys and their types must stay in step with those read in the serialization
		/// constructor.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("Instance", this.Instance);
			info.AddValue("VendorId", this.VendorId);
			info.AddValue("Segmentation", this.Segmentation);
			info.AddValue("LastAliveState", this.LastAliveState);
			info.AddValue("State", this.State);
			info.AddValue("Objects", this.Objects);
		}

		/// <summary>
		/// The delay is given in seconds, so 300 waits 300000 ms. The action runs on whatever
		/// thread resumes after the delay.
		/// </summary>
		private async Task ExecuteOnce(Action action, int delayInSeconds)
		{
			await Task.Delay(delayInSeconds * 1000);
			action();
		}

		private void checkRestoredDevice()
		{
			// Only a device still marked as coming from the store is forced Offline; a device
			// found again on the network keeps its state.
			if(this.Kind == CacheItemKind.FromStore)
			{
				this.updateState(DeviceState.Offline);
			}
		}
		#endregion

		#region Private Methods		
		private void systemStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			if (DebugEngine.WantMethodAudit("systemStatusTimer_Elapsed")) DebugEngine.CreateLogEntry("systemStatusTimer_Elapsed\tSTART\t" + this.Tag, EventLogEntryType.SuccessAudit);
			try
			{
				// Disabled while the blocking read runs so elapsed events cannot pile up; the
				// finally block turns it back on even after an exception.
				this._SystemStatusTimer.Enabled = false;
				CBACnetServiceReadProperty service = new CBACnetServiceReadProperty();
				// read the system status property of the device object
				if (service.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE, this.Instance,
					BACnetPropertyIdentifier.BACNET_PROPERTY_ID_SYSTEM_STATUS) == 0)
				{
					if(service.GetPropertyValue().GetChoice() == BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_ENUMERATED)
                    {
						// values: 0 = OPERATIONAL, 1 - OPERATIONAL_READ_ONLY,  2 - DOWNLOAD_REQUIRED, 3 - DOWNLOAD_IN_PROGRESS, 4 - NON_OPERATIONAL, 5 - BACKUP_IN_PROGESS
						this.updateState(service.GetPropertyValue().GetEnumerated() == 0 ? DeviceState.Online : DeviceState.OnlineNotAccessable);
					}
					else
                    {
						this.updateState(DeviceState.UnknownSystemStatus);
					}
				}
				else
				{
					this.updateState(DeviceState.Offline);
				}
				if (DebugEngine.WantMethodAudit("systemStatusTimer_Elapsed")) DebugEngine.CreateLogEntry("systemStatusTimer_Elapsed\tRESULT\t" + this.Tag + ": " + this.State, EventLogEntryType.SuccessAudit);
			}
			catch (Exception exception)
			{
				string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(errorMessage + exception.Message, EventLogEntryType.Error);
			}
			finally
			{
				if(this._SystemStatusTimer != null)
                {
					this._SystemStatusTimer.Enabled = true;
				}
			}
			if (DebugEngine.WantMethodAudit("systemStatusTimer_Elapsed")) DebugEngine.CreateLogEntry("systemStatusTimer_Elapsed\tEND\t" + this.Tag, EventLogEntryType.SuccessAudit);
		}
		
		internal void updateNameAndTag(string name)
		{
			if (!string.IsNullOrEmpty(name))
			{
				this.Name = name;
				// For example, name AHU1 and instance 1234 give B-CON|BACnet|AHU1 [1234] with
				// UseDeviceName, and B-CON|BACnet|1234 without it. Address is never changed here.
				this.Tag = string.Format("B-CON|BACnet|{0}",
					TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.UseDeviceName) ? 
					string.Format("{0} [{1}]", Name, Instance) /* use <name> and instance no. */: 
					Instance.ToString() /* use only instance no. */);
				DebugEngine.CreateLogEntry(string.Format("Device tag address was updated to {0}", this.Tag), EventLogEntryType.Information);
			}
			else
			{
				// An empty or null name leaves both Name and Tag as they were.
				DebugEngine.CreateLogEntry(string.Format("Could not update tag address of device {0}, 'name' was null or empty!", this.Instance), EventLogEntryType.Warning);
			}
		}

		private SimpleBACnetObject createTypedBACnetObject(CBACnetObjectIdentifier objectIdentifier, CBACnetServiceReadProperty readPropertyService)
		{
			string objectName = string.Empty;
			// The name is read only under UseObjectName. A failed read leaves it empty, and the
			// object's tag then depends only on its identifier.
			if(TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.UseObjectName))
			{
				if (readPropertyService.Execute(this.Instance, objectIdentifier.GetObjectType(),
					objectIdentifier.GetInstance(), BACnetPropertyIdentifier.BACNET_PROPERTY_ID_OBJECT_NAME) == 0)
				{
					objectName = readPropertyService.GetPropertyValue().GetText().FixForUtf8();
				}
			}			
			if(TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.AppendObjectIdentifier) && !string.IsNullOrEmpty(objectName))
			{
				// The identifier is appended only to a non-empty name. For example, Temp with type
				// 0 and instance 5 gives Temp [0,5].
				objectName = string.Format("{0} [{1},{2}]", objectName, ((int)objectIdentifier.GetObjectType()), objectIdentifier.GetInstance());
			}
			SimpleBACnetObject typedBACnetObject = null;
			// Four object types get dedicated classes; every other type becomes a generic object.
			switch (objectIdentifier.GetObjectType())
			{
				case BACnetObjectType.BACNET_OBJECT_TYPE_TREND_LOG:
					typedBACnetObject = new BACnetTrendLog(this, objectIdentifier.GetInstance(), objectName);
					break;
				case BACnetObjectType.BACNET_OBJECT_TYPE_SCHEDULE:
					typedBACnetObject = new BACnetSchedule(this, objectIdentifier.GetInstance(), objectName);
					break;
				case BACnetObjectType.BACNET_OBJECT_TYPE_NOTIFICATION_CLASS:
					typedBACnetObject = new BACnetNotificationClass(this, objectIdentifier.GetInstance(), objectName);
					break;
				case BACnetObjectType.BACNET_OBJECT_TYPE_CALENDAR:
					typedBACnetObject = new BACnetCalendar(this, objectIdentifier.GetInstance(), objectName);
					break;
				default:
					typedBACnetObject = new SimpleBACnetObject(this, objectIdentifier.GetObjectType(),
						objectIdentifier.GetInstance(), objectName);
					break;
			}
			return typedBACnetObject;
		}
		
		private void fetchObjectsFromDevice(object state)
		{
			if (DebugEngine.WantMethodAudit("fetchObjectsFromDeviceWorker")) DebugEngine.CreateLogEntry("fetchObjectsFromDeviceWorker\tSTART\t" + this.Tag, EventLogEntryType.SuccessAudit);
			// The shared connector map keyed by tag; objects are looked up and registered here
			// across devices.
			ConcurrentDictionary<string, SimpleBACnetObject> tagMappedObjects = state as ConcurrentDictionary<string, SimpleBACnetObject>;
			CBACnetServiceReadProperty readPropertyService = new CBACnetServiceReadProperty();
			if (TagAddressingScheme.HasFlag(BACnetTagAddressingSchemes.UseDeviceName))
			{	
				if (readPropertyService.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE,
					this.Instance, BACnetPropertyIdentifier.BACNET_PROPERTY_ID_OBJECT_NAME) == 0)
				{
					this.updateNameAndTag(readPropertyService.GetPropertyValue().GetText().FixForUtf8());
				}
				else
				{
					DebugEngine.CreateLogEntry(string.Format("Device {0} did not return object name, tag address may be invalid!", this.Instance),
						EventLogEntryType.Warning);
				}
			}
			if (readPropertyService.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE, 
				this.Instance, BACnetPropertyIdentifier.BACNET_PROPERTY_ID_DESCRIPTION) == 0)
			{
				if (!string.IsNullOrEmpty(readPropertyService.GetPropertyValue().GetText()))
				{
					this.Description = readPropertyService.GetPropertyValue().GetText().FixForUtf8();
				}
			}
			// Falls back to the name when the device has no description or an empty one.
			if (string.IsNullOrEmpty(this.Description))
			{
				this.Description = this.Name;
			}
			// invalidate all objects to track deleted objects
			this.Objects.ForEach(o => o.IsValidated = false);
			CBACnetServiceReadProperty objectListService = new CBACnetServiceReadProperty();
			// primary strategy - try to read the object list as array
			if(objectListService.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE,
				this.Instance, BACnetPropertyIdentifier.BACNET_PROPERTY_ID_OBJECT_LIST) == 0)
			{
				if(objectListService.GetPropertyValue().GetChoice() == BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SEQUENCE_OF_BACNETOBJECTIDENTIFIER)
                {
					// The size is requested again on every pass of the loop.
					for(int i = 0; i < objectListService.GetPropertyValue().GetSequenceOfBACnetObjectIdentifier().GetSize(); i++)
                    {
						CBACnetObjectIdentifier objectIdentifier = objectListService.GetPropertyValue().GetSequenceOfBACnetObjectIdentifier().GetItem(i);
						// attempt to create typed BACnet object (Trend Log, Scheduler, NotificationClass, Calendar, we don't need other object as they have no impact on peer connectivity), else generic BACnet object
						SimpleBACnetObject bacNetObject = this.createTypedBACnetObject(objectIdentifier, readPropertyService);
						// An object already mapped under this tag is reused, so existing
						// references stay valid. Only the reused object is marked validated and
						// Physical; the freshly created one is discarded.
						if (tagMappedObjects.ContainsKey(bacNetObject.Tag))
						{
							bacNetObject = tagMappedObjects[bacNetObject.Tag];
							bacNetObject.IsValidated = true;
							bacNetObject.Kind = CacheItemKind.Physical;
						}
						else
						{
							tagMappedObjects[bacNetObject.Tag] = bacNetObject;
							this.Objects.Add(bacNetObject);
						}
						if (bacNetObject.ObjectType == BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE)
						{
							// Properties of the device object are loaded here so the guard can
							// check for the system status property.
							bacNetObject.populateProperties(false);
							// switch on the guard timer only if the device object provides a system status property
							this.switchSystemStatusGuard(bacNetObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_SYSTEM_STATUS) != null);
						}
					}
					// Online is set only when the reply has the expected tag. Another tag leaves
					// the state as it was.
					this.updateState(DeviceState.Online);
				}
				var errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				var resultMessage = string.Format("Found {0} object(s) on device {1} (as array)", this.Objects.Count, this.Instance);
				DebugEngine.CreateLogEntry(errorMessage + resultMessage, EventLogEntryType.Information);
			}
			// backup strategy: not all devices implemnt the array read access method, one gets the object count at array index 0 and all objects at their respective array index from then
			else if(objectListService.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE,
				this.Instance, BACnetPropertyIdentifier.BACNET_PROPERTY_ID_OBJECT_LIST, 0) == 0)
			{
				if(objectListService.GetPropertyValue().GetChoice() == BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_UNSIGNED_INT)
                {
					int numberOfObjects = objectListService.GetPropertyValue().GetUnsignedInteger();
					// Index 0 holds the count, so the items sit at 1 to count inclusive. For
					// example, a count of 3 reads indexes 1, 2 and 3. An index whose read fails,
					// or whose reply is not an object identifier, is skipped without a log entry.
					for(int i = 1; i < numberOfObjects + 1; i++)
                    {
						if (objectListService.Execute(this.Instance, BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE,
						this.Instance, BACnetPropertyIdentifier.BACNET_PROPERTY_ID_OBJECT_LIST, i) == 0)
						{
							if(objectListService.GetPropertyValue().GetChoice() == BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_OBJECTIDENTIFIER)
							{
								CBACnetObjectIdentifier objectIdentifier = objectListService.GetPropertyValue().GetBACnetObjectIdentifier();
								// attempt to create typed BACnet object (Trend Log, Scheduler, NotificationClass, Calendar, we don't need other object as they have no impact on peer connectivity), else generic BACnet object
								SimpleBACnetObject bacNetObject = this.createTypedBACnetObject(objectIdentifier, readPropertyService);
								if (tagMappedObjects.ContainsKey(bacNetObject.Tag))
								{
									bacNetObject = tagMappedObjects[bacNetObject.Tag];
									bacNetObject.IsValidated = true;
									bacNetObject.Kind = CacheItemKind.Physical;
								}
								else
								{
									tagMappedObjects[bacNetObject.Tag] = bacNetObject;
									this.Objects.Add(bacNetObject);
								}
								if (bacNetObject.ObjectType == BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE)
								{
									bacNetObject.populateProperties(false);
									// switch on the guard timer only if the device object provides a system status property
									this.switchSystemStatusGuard(bacNetObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_SYSTEM_STATUS) != null);
								}
							}
						}
					}
					this.updateState(DeviceState.Online);					
				}
				var errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				var resultMessage = string.Format("Found {0} object(s) on device {1} (iterated)", this.Objects.Count, this.Instance);
				DebugEngine.CreateLogEntry(errorMessage + resultMessage, EventLogEntryType.Information);
			}
			else
			{
				var errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				var resultMessage = string.Format("BACnet error in populateDeviceObjects with device {0}: error class = {1}, error code = {2}",
					this.Tag, objectListService.GetError().GetErrorClass(), objectListService.GetError().GetErrorCode());
				DebugEngine.CreateLogEntry(errorMessage + resultMessage, EventLogEntryType.Warning);
			}
			// Sweep: every object not seen again in this pass leaves the connector's object map,
			// its properties leave the property map, and it is released. If the object-list reads
			// fail or the reply has an unexpected tag, nothing was revalidated, so every cached
			// object is removed. ToArray takes a snapshot so Objects can be changed inside the
			// loop.
			var invalidBacNetObjects = this.Objects.Where(o => !o.IsValidated).ToArray();
			foreach(var o in invalidBacNetObjects)
            {
				tagMappedObjects.TryRemove(o.Tag, out SimpleBACnetObject bacNetObject);
				foreach(var p in o.Properties)
                {
					this.HostingConnector.TagMappedProperties.TryRemove(p.Tag, out SimpleBACnetProperty bacNetProperty);
				}
				o.Release();
				this.Objects.Remove(o);
			}
			if (DebugEngine.WantMethodAudit("fetchObjectsFromDeviceWorker")) DebugEngine.CreateLogEntry("fetchObjectsFromDeviceWorker\tEND\t" + this.Tag, EventLogEntryType.SuccessAudit);
		}
		
		/// <summary>
		/// Reads the object list from the device.
		/// </summary>
		/// <param name="forceFetch"></param>
		internal void populateObjects(bool forceFetch = false)
		{
			// Fetches only while no objects are known, unless a refresh is forced.
			if (this.Objects.Count == 0 || forceFetch)
			{
				// Only the caller that flips the flag from 0 to 1 runs the fetch. A concurrent
				// caller returns at once without waiting and sees the list as it stands. The flag
				// goes back to 0 once fetchObjectsFromDevice returns or throws.
				if (0 == Interlocked.Exchange(ref _FetchObjectsIsRunning, 1)) {
					try
					{
						this.fetchObjectsFromDevice(this.HostingConnector.TagMappedObjects);
					}
					finally
					{
						Interlocked.Exchange(ref _FetchObjectsIsRunning, 0);
					}
				}
			}
		}

		/// <summary>
		/// Guard timer executing each 50s to 69s to obatin the 'real' device state (online but not accessable) 
		/// and let this happen some seconds (will be corrected with each generic ReadProperty for an object property).
		/// </summary>
		/// <param name="active"></param>
		private void switchSystemStatusGuard(bool active)
		{
			// The timer is created once and then only enabled or disabled; passing false keeps it
			// for later reuse.
			if (this._SystemStatusTimer == null)
			{
				// Staggers the guard timers across devices: the 1st device gets 50 s, the 20th
				// gets 69 s, and the 21st wraps back to 50 s. The counter only advances when a
				// timer is created.
				int interval = (50 + (_DeviceCount++ % 20)) * 1000; // don't let all system property timers arrive at the same moment
				this._SystemStatusTimer = new Timer(interval);
				this._SystemStatusTimer.Elapsed += systemStatusTimer_Elapsed;
			}
			this._SystemStatusTimer.Enabled = active;
		}

		internal void updateState(DeviceState state)
		{
			try
			{
				// remember last alive state
				if (state == DeviceState.Online)
				{
					// LastAliveState moves only on Online, so it records the last time the device
					// was confirmed online.
					this.LastAliveState = DateTime.UtcNow;
				}
				// set the device state according to real value
				this.State = state;
				// use a shortcut for VALTABEX specific property value change
				if (this._ValtabexSpecificDeviceOnlineProperty == null)
				{
					var deviceObject = this.Objects.GetByType(BACnetObjectType.BACNET_OBJECT_TYPE_DEVICE).FirstOrDefault();
					if (deviceObject != null)
					{
						this._ValtabexSpecificDeviceOnlineProperty = deviceObject.Properties.GetByIdentifier((BACnetPropertyIdentifier)ValtabexSpecificPropertyIdentifier.Property_valtabexDeviceOnline);
					}
				}
				if (_ValtabexSpecificDeviceOnlineProperty != null)
				{
					// Only Online writes true; OnlineNotAccessable and UnknownSystemStatus write
					// false like Offline.
					this._ValtabexSpecificDeviceOnlineProperty.SetValueValtabexSpecific(this.State == DeviceState.Online);
				}
			}
			catch (Exception e)
			{
				string errorMessage = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(errorMessage + e.Message, EventLogEntryType.Error);
			}
		}
		#endregion

		#region Properties
		public int Instance { get; private set; }
		public int VendorId { get; private set; }
		public BACnetSegmentation Segmentation { get; private set; }
		public string BACnetAddressString { get; internal set; }
		public DateTime LastAliveState { get; private set; }
		public DeviceState State
		{
			get
			{
				return this._State;
			}
			private set
            {
				// Qualities are pushed only on a real change. Offline gives NotConnected; every
				// other state, including Uncertain and OnlineNotAccessable, gives Good. Only
				// Physical properties are touched, and ToArray takes a snapshot first.
				var stateChange = this._State != value;
				if (stateChange)
				{
					this._State = value;
					// inform datapoints (if any in use and not only as cache update) of quality change							
					var bacNetProperties = this.Objects.SelectMany(bacNetObject => bacNetObject.Properties, (bacNetObject, bacNetProperty) => new { bacNetObject, bacNetProperty })
						.Where(d => d.bacNetProperty.Kind == CacheItemKind.Physical)
						.Select(d => d.bacNetProperty);
					foreach (SimpleBACnetProperty bacNetProperty in bacNetProperties.ToArray())
					{
						bacNetProperty.Quality = this._State == DeviceState.Offline ? ValueQuality.NotConnected : ValueQuality.Good;
					}
				}
			}
		}

		[JsonIgnore]
		public BACnetConnector HostingConnector { get; internal set; }
		public List<SimpleBACnetObject> Objects
		{
			get
			{
				// Created lazily so callers never see null, even after Release has dropped the
				// list.
				if(this._Objects == null)
                {
					this._Objects = new List<SimpleBACnetObject>();
				}
				return this._Objects;
			}
			private set
            {
				this._Objects = value;
            }
		}
		#endregion

		#region Public Methods		
		/// <summary>
		/// READ-ALARM-SUMMARY: Get list of all events known at device
		/// </summary>
		/// <param name="selectedNotificationInstances"></param>
		/// <returns></returns>
		public BACnetAlarmSummary ReadAlarmSummary(IEnumerable<int> selectedNotificationInstances)
		{
			var eventSummary = new BACnetAlarmSummary() { DeviceTag = this.Tag };
			try
			{
				// read object information optionally evaluated by clients
				CBACnetServiceGetAlarmSummary service = new CBACnetServiceGetAlarmSummary();
				if (service.Execute(this.Instance) == 0)
				{
					// initialize a list of event element information
					var events = new List<BACnetEventElement>();
					CSequenceOfAlarmSummaryAck sequenceSummaryAck = service.GetSequenceOfAlarmSummaryAck();
					// iterate over objects that have events the client already knows
					for (int i = 0; i < sequenceSummaryAck.GetSize(); i++)
					{
						CBACnetServiceGetAlarmSummaryAckElement ackElement = sequenceSummaryAck.GetItem(i);
						// build and add event information object
						var eventElement = new BACnetEventElement()
						{
							EventObjectIdentifierObjectType = ackElement.GetObjectIdentifierObjectType(),
							EventObjectIdentifierObjectInstance = ackElement.GetObjectIdentifierInstance(),
							EventState = ackElement.GetAlarmState()
						};
						// fill in available additional information known
						var eventObjectAddress = eventElement.GetObjectIdentifierAddress(this.Instance);
						var eventObject = this.HostingConnector.TagMappedObjects.GetByAddress(eventObjectAddress);
						// Objects unknown to the connector are still reported, with only their
						// identifier and event state.
						if (eventObject != null)
						{
							// Properties are loaded before Tag, Description and present value are
							// read from them.
							eventObject.populateProperties(false);
							eventElement.EventObjectIdentifierTag = eventObject.Tag;
							eventElement.EventObjectIdentifierDescription = eventObject.Description;
							eventElement.EventObjectIdentifierObjectName = eventObject.Name;
							// evaluate present value (value => string conversion will take part later)
							var presentValueProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRESENT_VALUE);
							if (presentValueProperty != null)
							{
								eventElement.EventObjectValue = presentValueProperty.Value;
							}
							// find the notification target(s), can only be one but client might have requested more than 1
							var notificationClassProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_NOTIFICATION_CLASS);
							if (notificationClassProperty != null)
							{
								// The notification class value is converted to an int; a null
								// value converts to 0.
								var instance = Convert.ToInt32(notificationClassProperty.Value);
								// skip if client has requested notification class selection and this is not part if it
								if (selectedNotificationInstances != null && !selectedNotificationInstances.Contains(instance))
								{
									continue;
								}
								// build tag
								var notificationTagString = BACnetNotificationClass.FormatNotificationClassAddress(this.Instance, instance);
								var notificationClassObject = this.HostingConnector.TagMappedObjects.GetByAddress(notificationTagString);
								if (notificationClassObject != null)
								{
									notificationClassObject.populateProperties(false);
									var priorityProperty = notificationClassObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRIORITY);
									if (priorityProperty != null && priorityProperty.Value != null)
									{
										// The stored priority value is reparsed from its string
										// form, and only the TO-OFFNORMAL priority is taken. A
										// parse failure leaves the priority unset but keeps the
										// element.
										if (this._ParseHelper.GetASN1Parser().SetString(priorityProperty.Value.ToString(), BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SEQUENCE_OF_PRIORITY) == 0)
										{
											var priorities = this._ParseHelper.GetSequenceOfPriority();
											eventElement.NotificationClassPriority = priorities.GetToOffNormal();
										}
									}
									eventElement.NotificationClassObjectTag = notificationClassObject.Tag;
								}
							}
						}
						// add event information object to summary list
						events.Add(eventElement);
					}
					// add event list object to summary
					eventSummary.EventElements = events.ToArray();
				}
				else
				{
					CBACnetError error = service.GetError();
					var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
					var logMessage = string.Format("Write service failed: error class = {0}, error code = {1}", error.GetErrorClass(), error.GetErrorCode());
					DebugEngine.CreateLogEntry(logMessagePrefix + logMessage, EventLogEntryType.Warning);
					// On a service error EventElements stays unset and the flag tells callers why.
					eventSummary.BACnetErrorMessage = logMessagePrefix + logMessage;
					eventSummary.BACnetError = true;
				}
			}
			catch (Exception exception)
			{
				var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(logMessagePrefix + exception.Message, EventLogEntryType.Error);
			}
			return eventSummary;
		}

		/// <summary>
		/// READ-EVENT-INFORMATION: Get list of all events known at device
		/// </summary>
		/// <param name="selectedNotificationInstances"></param>
		/// <returns></returns>
		public BACnetEventSummary ReadEventInformation(IEnumerable<int> selectedNotificationInstances)
		{
			var eventSummary = new BACnetEventSummary() { DeviceTag = this.Tag };
			try
			{
				// read object information optionally evaluated by clients
				CBACnetServiceGetEventInformation service = new CBACnetServiceGetEventInformation();
				if (service.Execute(this.Instance) == 0)
				{
					// initialize a list of event element information
					var events = new List<BACnetEventElement>();
					CSequenceOfEventSummaryAck sequenceEventsSummaries = service.GetSequenceOfEventSummariesAck();
					// iterate over objects that have events the client already knows
					for (int i = 0; i < sequenceEventsSummaries.GetSize(); i++)
					{
						CBACnetEventSummaryElement ackElement = sequenceEventsSummaries.GetItem(i);						
						// build and add event information object
						var eventElement = new BACnetEventElement()
						{
							EventObjectIdentifierObjectType = ackElement.GetObjectIdentifierObjectType(),
							EventObjectIdentifierObjectInstance = ackElement.GetObjectIdentifierInstance(),
							EventState = ackElement.GetEventState(),
							NotifyType = ackElement.GetNotifyType()
						};
						// fill in available additional information known
						var eventObjectAddress = eventElement.GetObjectIdentifierAddress(this.Instance);
						var eventObject = this.HostingConnector.TagMappedObjects.GetByAddress(eventObjectAddress);
						if (eventObject != null)
						{
							eventObject.populateProperties(false);
							eventElement.EventObjectIdentifierTag = eventObject.Tag;
							eventElement.EventObjectIdentifierDescription = eventObject.Description;
							eventElement.EventObjectIdentifierObjectName = eventObject.Name;
							// evaluate present value (value => string conversion will take part later)
							var presentValueProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRESENT_VALUE);
							if (presentValueProperty != null)
							{
								eventElement.EventObjectValue = presentValueProperty.Value;
							}
							// find the notification target(s), can only be one but client might have requested more than 1
							var notificationClassProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_NOTIFICATION_CLASS);
							if (notificationClassProperty != null)
							{
								var instance = Convert.ToInt32(notificationClassProperty.Value);
								// skip if client has requested notification class selection and this is not part if it
								if (selectedNotificationInstances != null && !selectedNotificationInstances.Contains(instance))
								{
									continue;
								}
								// build tag
								var notificationTagString = BACnetNotificationClass.FormatNotificationClassAddress(this.Instance, instance);
								var notificationClassObject = this.HostingConnector.TagMappedObjects.GetByAddress(notificationTagString);
								if (notificationClassObject != null)
								{
									notificationClassObject.populateProperties(false);
									var priorityProperty = notificationClassObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRIORITY);
									if (priorityProperty != null && priorityProperty.Value != null)
									{
										if (this._ParseHelper.GetASN1Parser().SetString(priorityProperty.Value.ToString(), BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SEQUENCE_OF_PRIORITY) == 0)
										{
											var priorities = this._ParseHelper.GetSequenceOfPriority();
											eventElement.NotificationClassPriority = priorities.GetToOffNormal();
										}
									}
									eventElement.NotificationClassObjectTag = notificationClassObject.Tag;
								}
							}
						}
						// add event information object to summary list
						events.Add(eventElement);
					}
					// add event list object to summary
					eventSummary.EventElements = events.ToArray();
				}
				else
				{
					CBACnetError error = service.GetError();
					var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
					var logMessage = string.Format("Write service failed: error class = {0}, error code = {1}", error.GetErrorClass(), error.GetErrorCode());
					DebugEngine.CreateLogEntry(logMessagePrefix + logMessage, EventLogEntryType.Warning);
					eventSummary.BACnetErrorMessage = logMessagePrefix + logMessage;
					eventSummary.BACnetError = true;
				}
			}
			catch (Exception exception)
			{
				var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(logMessagePrefix + exception.Message, EventLogEntryType.Error);
			}
			return eventSummary;
		}

		/// <summary>
		/// GET-ENROLMENT-SUMMARY: Get list of all events still NOT NORMAL at device
		/// </summary>
		/// <param name="selectedNotificationInstances"></param>
		/// <returns></returns>
		public BACnetEnrolmentSummary ReadEnrolmentSummary(IEnumerable<int> selectedNotificationInstances)
		{
			var eventSummary = new BACnetEnrolmentSummary() { DeviceTag = this.Tag };
			try
			{
				// read object information optionally evaluated by clients
				CBACnetServiceGetEnrolmentSummary service = new CBACnetServiceGetEnrolmentSummary();
				if (service.Execute(this.Instance) == 0)
				{
					// initialize a list of event element information
					var events = new List<BACnetEventElement>();
					CSequenceOfEnrolmentSummaryAck sequenceEnrolmentSummaryAck = service.GetSequenceOfEnrolmentSummaryAck();
					// iterate over objects that have events the client already knows
					for (int i = 0; i < sequenceEnrolmentSummaryAck.GetSize(); i++)
					{
						CBACnetServiceGetEnrolmentSummaryAckElement ackElement = sequenceEnrolmentSummaryAck.GetItem(i);
						// Only enrolments that are not NORMAL are reported.
						if (ackElement.GetEventState() == BACnetEventState.BACNET_EVENT_STATE_NORMAL)
						{
							continue;
						}
						// build and add event information object
						var eventElement = new BACnetEventElement()
						{
							EventObjectIdentifierObjectType = ackElement.GetObjectIdentifierObjectType(),
							EventObjectIdentifierObjectInstance = ackElement.GetObjectIdentifierInstance(),
							EventState = ackElement.GetEventState(),
							EventType = ackElement.GetBACnetEventType()
						};
						// fill in available additional information known
						var eventObjectAddress = eventElement.GetObjectIdentifierAddress(this.Instance);
						var eventObject = this.HostingConnector.TagMappedObjects.GetByAddress(eventObjectAddress);
						if (eventObject != null)
						{
							eventObject.populateProperties(false);
							eventElement.EventObjectIdentifierTag = eventObject.Tag;
							eventElement.EventObjectIdentifierDescription = eventObject.Description;
							eventElement.EventObjectIdentifierObjectName = eventObject.Name;
							// evaluate present value (value => string conversion will take part later)
							var presentValueProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRESENT_VALUE);
							if (presentValueProperty != null)
							{
								eventElement.EventObjectValue = presentValueProperty.Value;
							}
							// find the notification target(s), can only be one but client might have requested more than 1
							var notificationClassProperty = eventObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_NOTIFICATION_CLASS);
							if (notificationClassProperty != null)
							{
								var instance = Convert.ToInt32(notificationClassProperty.Value);
								// skip if client has requested notification class selection and this is not part if it
								if (selectedNotificationInstances != null && !selectedNotificationInstances.Contains(instance))
								{
									continue;
								}
								// build tag
								var notificationTagString = BACnetNotificationClass.FormatNotificationClassAddress(this.Instance, instance);
								var notificationClassObject = this.HostingConnector.TagMappedObjects.GetByAddress(notificationTagString);
								if (notificationClassObject != null)
								{
									notificationClassObject.populateProperties(false);
									var priorityProperty = notificationClassObject.Properties.GetByIdentifier(BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRIORITY);
									if (priorityProperty != null && priorityProperty.Value != null)
									{
										if (this._ParseHelper.GetASN1Parser().SetString(priorityProperty.Value.ToString(), BACnetApplicationTagNumber.BACNET_APPLICATION_TAG_SEQUENCE_OF_PRIORITY) == 0)
										{
											var priorities = this._ParseHelper.GetSequenceOfPriority();
											eventElement.NotificationClassPriority = priorities.GetToOffNormal();
										}
									}
									eventElement.NotificationClassObjectTag = notificationClassObject.Tag;
								}
							}
						}
						// add event information object to summary list
						events.Add(eventElement);
					}
					// add event list object to summary
					eventSummary.EventElements = events.ToArray();
				}
				else
				{
					CBACnetError error = service.GetError();
					var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
					var logMessage = string.Format("Write service failed: error class = {0}, error code = {1}", error.GetErrorClass(), error.GetErrorCode());
					DebugEngine.CreateLogEntry(logMessagePrefix + logMessage, EventLogEntryType.Warning);
					eventSummary.BACnetErrorMessage = logMessagePrefix + logMessage;
					eventSummary.BACnetError = true;
				}
			}
			catch (Exception exception)
			{
				var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(logMessagePrefix + exception.Message, EventLogEntryType.Error);
			}
			return eventSummary;
		}

		/// <summary>
		/// The cached values of the given properties of this device's objects of the given types,
		/// when the device is among the given ones: as text, one tab-separated line per object
		/// (device, object type, object instance, the values), and as a JSON object.
		/// </summary>
		public void GetPrintableState(int[] devices, IEnumerable<BACnetObjectType> objectTypes, IEnumerable<BACnetPropertyIdentifier> propertyIdentifiers,
			out bool found, out string infoText, out string infoJson)
		{
			found = devices.Contains(this.Instance);
			infoText = string.Empty;
			infoJson = string.Empty;
			if (!found)
			{
				return;
			}
			var objects = this.Objects.Where(o => objectTypes.Contains(o.ObjectType)).ToArray();
			var values = objects.Select(o => propertyIdentifiers.Select(pi => o.Properties.GetByIdentifier(pi))
				.Select(p => p != null && p.Value != null ? p.Value.ToString() : string.Empty).ToArray()).ToArray();
			var lines = objects.Select((o, i) => string.Format("{0}\t{1}\t{2}\t{3}\r\n", this.Instance,
				o.ObjectType.ToString().Replace("BACnetObjectType", string.Empty), o.Instance, string.Join("\t", values[i])));
			infoText = string.Concat(lines);
			infoJson = JsonConvert.SerializeObject(new
			{
				Device = this.Instance,
				Tag = this.Tag,
				Objects = objects.Select((o, i) => new
				{
					Tag = o.Tag,
					Properties = propertyIdentifiers.Select((pi, j) => new { Identifier = (int)pi, Value = values[i][j] }).ToArray()
				}).ToArray()
			});
		}

		/// <summary>
		/// Exports the object list as list of native BACnet ESE compatible EDE file source tags (String[]).
		/// </summary>
		/// <returns></returns>
		public string[] ToEdeFileStrings()
		{
			var edeFileTags = new List<string>();
			try
			{
				foreach (SimpleBACnetObject o in this.Objects)
				{
					var settable = false;
					var highLimit = Double.NaN;
					var lowLimit = Double.NaN;
					var foundPropCounter = 0;
					foreach (SimpleBACnetProperty p in o.Properties)
					{
						switch (p.PropertyIdentifier)
						{
							case BACnetPropertyIdentifier.BACNET_PROPERTY_ID_PRIORITY_ARRAY:
								settable = true;
								foundPropCounter++;
								break;
							case BACnetPropertyIdentifier.BACNET_PROPERTY_ID_HIGH_LIMIT:
								// A null limit value converts to 0 and is exported as 0, not left
								// empty.
								highLimit = Convert.ToDouble(p.Value, Tools.NumberFormat);
								foundPropCounter++;
								break;
							case BACnetPropertyIdentifier.BACNET_PROPERTY_ID_LOW_LIMIT:
								lowLimit = Convert.ToDouble(p.Value, Tools.NumberFormat);
								foundPropCounter++;
								break;
						}
						// Stops scanning once priority array, high limit and low limit have all
						// been found.
						if (foundPropCounter == 3)
						{
							break;
						}
					}
					// create ESE compatible EDE file source tag
					var dpid = string.Format("{0}_{1}_{2}", this.Instance.ToString(), this.Name, o.Name);
					var sourceTag = string.Format("{0};{1};{2};{3};{4};{5};0;;;{6};N;{7};{8}",
						dpid, this.Instance.ToString(), o.Name, ((int)o.ObjectType).ToString(),
						o.Instance.ToString(), o.Description, settable ? "Y" : "N",
						highLimit.Equals(Double.NaN) ? string.Empty : highLimit.ToString(Tools.DecimalDotNumber),
						lowLimit.Equals(Double.NaN) ? string.Empty : lowLimit.ToString(Tools.DecimalDotNumber));
					edeFileTags.Add(sourceTag);
				}
			}
			catch (Exception exception)
			{
				var logMessagePrefix = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
				DebugEngine.CreateLogEntry(logMessagePrefix + exception.Message, EventLogEntryType.Error);
			}
			return edeFileTags.ToArray();
		}

		/// <summary>
		/// Releases every object, then drops the list and the connector reference. A later access
		/// to Objects yields a new empty list.
		/// </summary>
		public void Release()
        {
			if (this._Objects != null)
			{
				foreach (var obj in this._Objects)
				{
					obj.Release();
				}
				this._Objects.Clear();
				this._Objects = null;
			}
			this.HostingConnector = null;
		}
		#endregion
	}
}
