// Stand-in for the BACnet stack BACnAPI: the simulated BACnet network on this machine. Its devices,
// objects and properties come from BACnAPI.SimulatedNetwork.xml beside the assembly; the started
// local device joins them. Services act on these devices: reads answer the stored values, writes
// change them (commandable objects through their priority array) and notify the COV subscribers.
// A written object with limits reports leaving and regaining its range as an event to the local
// device when the recipient list of its notification class names it; trend logs add a record for
// each change of the property they log.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace com.scadaengine.bacnet
{
	internal class SimulatedProperty
	{
		public BACnetPropertyIdentifier Identifier;
		public CBACnetAny Value = new CBACnetAny();
		public bool Writable;
	}

	internal class SimulatedObject
	{
		public BACnetObjectType ObjectType;
		public int Instance;
		public readonly List<SimulatedProperty> Properties = new List<SimulatedProperty>();

		public SimulatedProperty Find(BACnetPropertyIdentifier Identifier)
		{
			return Properties.FirstOrDefault(Property => Property.Identifier == Identifier);
		}

		public SimulatedProperty Put(BACnetPropertyIdentifier Identifier, CBACnetAny Value, bool Writable)
		{
			SimulatedProperty Property = Find(Identifier);
			if (Property == null)
				Properties.Add(Property = new SimulatedProperty { Identifier = Identifier });
			Property.Value = CBACnetAny.CopyOf(Value);
			Property.Writable |= Writable;
			return Property;
		}
	}

	internal class SimulatedDevice
	{
		public int Instance;
		public int VendorId;
		public BACnetSegmentation Segmentation = BACnetSegmentation.NoSegmentation;
		public CBACnetAddress Address = new CBACnetAddress();
		public readonly List<SimulatedObject> Objects = new List<SimulatedObject>();

		public SimulatedObject Find(BACnetObjectType ObjectType, int Instance)
		{
			return Objects.FirstOrDefault(Object => Object.ObjectType == ObjectType && Object.Instance == Instance);
		}
	}

	/// <summary>
	/// The network and its devices; one per process, like the network the stack is attached to.
	/// </summary>
	internal static class Network
	{
		internal const string DataFileName = "BACnAPI.SimulatedNetwork.xml";

		private static readonly object _Lock = new object();
		private static List<SimulatedDevice> _Devices;
		private static SimulatedDevice _LocalDevice;
		private static CBACnetDriver _Driver;
		private static bool _Running;
		private static readonly List<object> _Handlers = new List<object>();
		private static readonly List<Tuple<CCache, CBACnetObjectPropertyValue>> _Subscriptions = new List<Tuple<CCache, CBACnetObjectPropertyValue>>();

		#region Errors
		/// <summary>
		/// In this stub an unknown device, or any device while the network is stopped, gives this
		/// error at once. On a real BACnet network a timeout is reported only after the request and
		/// its retries go unanswered.
		/// </summary>
		internal static CBACnetError Timeout() { return new CBACnetError("Communication", "Timeout"); }
		internal static CBACnetError ObjectError(string Code) { return new CBACnetError("Object", Code); }
		internal static CBACnetError PropertyError(string Code) { return new CBACnetError("Property", Code); }
		#endregion

		#region Devices from the data file
		private static CBACnetAddress ParseAddress(string EndPoint, int NetworkNumber)
		{
			string[] Parts = EndPoint.Split(':');
			byte[] Mac = IPAddress.Parse(Parts[0]).GetAddressBytes().Concat(new byte[2]).ToArray();
			int Port = Parts.Length > 1 ? int.Parse(Parts[1], CultureInfo.InvariantCulture) : 47808;
			Mac[4] = (byte)(Port >> 8);
			Mac[5] = (byte)(Port & 0xFF);
			CBACnetAddress Address = new CBACnetAddress();
			Address.SetNetworkNumber(NetworkNumber);
			Address.SetMACAddress(Mac, 6);
			return Address;
		}

		/// <summary>
		/// Reads the devices of the data file: device, object and property elements; names are
		/// those of the enumerations without their prefix, values in the parser's text form.
		/// </summary>
		private static List<SimulatedDevice> Load()
		{
			string Folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().EscapedCodeBase).LocalPath);
			List<SimulatedDevice> Devices = new List<SimulatedDevice>();
			string FilePath = Path.Combine(Folder, DataFileName);
			if (!File.Exists(FilePath))
				return Devices;
			foreach (XElement DeviceElement in XDocument.Load(FilePath).Root.Elements("device"))
			{
				SimulatedDevice Device = new SimulatedDevice
				{
					Instance = (int)DeviceElement.Attribute("instance"),
					VendorId = (int?)DeviceElement.Attribute("vendor") ?? 0,
					Address = ParseAddress((string)DeviceElement.Attribute("address") ?? "127.0.0.1", (int?)DeviceElement.Attribute("network") ?? 0)
				};
				foreach (XElement ObjectElement in DeviceElement.Elements("object"))
				{
					SimulatedObject Object = new SimulatedObject
					{
						ObjectType = (BACnetObjectType)Enum.Parse(typeof(BACnetObjectType), "BACnetObjectType" + (string)ObjectElement.Attribute("type")),
						Instance = (int)ObjectElement.Attribute("instance")
					};
					foreach (XElement PropertyElement in ObjectElement.Elements("property"))
					{
						BACnetPropertyIdentifier Identifier = (BACnetPropertyIdentifier)Enum.Parse(typeof(BACnetPropertyIdentifier), "Property_" + (string)PropertyElement.Attribute("id"));
						BACnetApplicationTagNumber DataType = (BACnetApplicationTagNumber)Enum.Parse(typeof(BACnetApplicationTagNumber), "bacnetDT_" + (string)PropertyElement.Attribute("type"));
						CBACnetAny Value = new CBACnetAny();
						if (!ASN1.Parse(Value, PropertyElement.Value, DataType))
							throw new InvalidDataException(string.Format("{0}: value of {1} in object {2},{3} is not {4}", DataFileName, Identifier, (int)Object.ObjectType, Object.Instance, DataType));
						Object.Put(Identifier, Value, (bool?)PropertyElement.Attribute("writable") ?? false);
					}
					Device.Objects.Add(Object);
				}
				Devices.Add(Device);
			}
			return Devices;
		}

		private static IEnumerable<SimulatedDevice> Reachable()
		{
			return _Running ? _Devices.Concat(_LocalDevice != null ? new[] { _LocalDevice } : new SimulatedDevice[0]) : Enumerable.Empty<SimulatedDevice>();
		}

		private static SimulatedDevice FindDevice(int Instance)
		{
			return Reachable().FirstOrDefault(Device => Device.Instance == Instance);
		}
		#endregion

		#region Stack
		internal static int Start(CBACnetDriver Driver, CBACnetLocalDevice LocalDevice, CPortIP Port, BACnetDeviceStatus Status, out string Error)
		{
			lock (_Lock)
			{
				Error = string.Empty;
				if (_Driver != null && _Driver != Driver)
					Error = "Another BACnet driver is already started in this process";
				else
				{
					try
					{
						if (_Devices == null)
							_Devices = Load();
					}
					catch (Exception E)
					{
						Error = E.Message;
					}
				}
				if (Error.Length == 0 && _Devices.Any(Device => Device.Instance == LocalDevice.GetInstance()))
					Error = string.Format("Device instance {0} is already used on the network", LocalDevice.GetInstance());
				if (Error.Length > 0)
					return (int)BACnetErrorCode.ERR_FAILED;
				SimulatedDevice Local = new SimulatedDevice
				{
					Instance = LocalDevice.GetInstance(),
					Address = ParseAddress(Port.EndPoint, Port.NetworkNumber)
				};
				SimulatedObject DeviceObject = new SimulatedObject { ObjectType = BACnetObjectType.BACnetObjectTypeDevice, Instance = Local.Instance };
				CBACnetAny Value = new CBACnetAny();
				foreach (var Text in LocalDevice.Strings)
				{
					Value.SetString(Text.Value.GetString());
					DeviceObject.Put(Text.Key, Value, false);
				}
				Value.SetEnumerated((int)Status);
				DeviceObject.Put(BACnetPropertyIdentifier.Property_systemStatus, Value, false);
				Value.SetEnumerated((int)Local.Segmentation);
				DeviceObject.Put(BACnetPropertyIdentifier.Property_segmentationSupported, Value, false);
				ASN1.Parse(Value, "{}", BACnetApplicationTagNumber.bacnetDT_List);
				DeviceObject.Put(BACnetPropertyIdentifier.Property_deviceAddressBinding, Value, true);
				Local.Objects.Add(DeviceObject);
				_LocalDevice = Local;
				_Driver = Driver;
				_Running = true;
				return (int)BACnetErrorCode.ERR_OK;
			}
		}

		internal static void Stop(CBACnetDriver Driver)
		{
			lock (_Lock)
			{
				if (_Driver != Driver)
					return;
				_Driver = null;
				_LocalDevice = null;
				_Running = false;
				_Subscriptions.Clear();
			}
		}

		internal static int SetRunning(CBACnetDriver Driver, bool Running)
		{
			lock (_Lock)
			{
				if (_Driver != Driver)
					return (int)BACnetErrorCode.ERR_FAILED;
				_Running = Running;
				return (int)BACnetErrorCode.ERR_OK;
			}
		}

		/// <summary>
		/// Incoming services go to the handlers that subclasses of the service classes register.
		/// </summary>
		internal static void SetHandler(object Handler, bool Active)
		{
			lock (_Handlers)
			{
				_Handlers.Remove(Handler);
				if (Active)
					_Handlers.Add(Handler);
			}
		}

		private static T[] Handlers<T>()
		{
			lock (_Handlers)
				return _Handlers.OfType<T>().ToArray();
		}
		#endregion

		#region Services
		/// <summary>
		/// Every reachable device in the range answers with an I-Am (a negative limit: no range).
		/// </summary>
		internal static bool WhoIs(int LowLimit, int HighLimit)
		{
			SimulatedDevice[] Answering;
			lock (_Lock)
			{
				if (!_Running)
					return false;
				Answering = Reachable().Where(Device => LowLimit < 0 || HighLimit < 0 || Device.Instance >= LowLimit && Device.Instance <= HighLimit).ToArray();
			}
			foreach (SimulatedDevice Device in Answering)
			{
				ThreadPool.QueueUserWorkItem(State =>
				{
					foreach (CBACnetServiceIam Handler in Handlers<CBACnetServiceIam>())
						lock (Handler)
						{
							Handler.Indicate(Device.Instance, Device.VendorId, Device.Segmentation);
							Handler.OnExecute(Device.Address);
						}
				});
			}
			return true;
		}

		private static CBACnetAny ObjectList(SimulatedDevice Device)
		{
			CBACnetAny Value = new CBACnetAny();
			CSequenceOfBACnetObjectIdentifier List = Value.GetSequenceOfBACnetObjectIdentifier();
			foreach (SimulatedObject Object in Device.Objects)
				List.Add(new CBACnetObjectIdentifier(Object.ObjectType, Object.Instance));
			return Value;
		}

		/// <summary>
		/// The properties of an object: its identifier and type, the stored ones, and for a
		/// device object the object list.
		/// </summary>
		private static List<Tuple<BACnetPropertyIdentifier, CBACnetAny>> All(SimulatedDevice Device, SimulatedObject Object)
		{
			CBACnetAny Identifier = new CBACnetAny(), Type = new CBACnetAny();
			Identifier.Set(BACnetApplicationTagNumber.bacnetDT_ObjectIdentifier, new CBACnetObjectIdentifier(Object.ObjectType, Object.Instance));
			Type.SetEnumerated((int)Object.ObjectType);
			List<Tuple<BACnetPropertyIdentifier, CBACnetAny>> Result = new List<Tuple<BACnetPropertyIdentifier, CBACnetAny>>
			{
				Tuple.Create(BACnetPropertyIdentifier.Property_objectIdentifier, Identifier),
				Tuple.Create(BACnetPropertyIdentifier.Property_objectType, Type)
			};
			Result.AddRange(Object.Properties.Select(Property => Tuple.Create(Property.Identifier, CBACnetAny.CopyOf(Property.Value))));
			if (Object.ObjectType == BACnetObjectType.BACnetObjectTypeDevice)
				Result.Add(Tuple.Create(BACnetPropertyIdentifier.Property_objectList, ObjectList(Device)));
			return Result;
		}

		private static CBACnetError Locate(int DeviceInstance, BACnetObjectType ObjectType, int Instance, out SimulatedDevice Device, out SimulatedObject Object)
		{
			Object = null;
			Device = FindDevice(DeviceInstance);
			if (Device == null)
				return Timeout();
			Object = Device.Find(ObjectType, Instance);
			return Object == null ? ObjectError("UnknownObject") : null;
		}

		/// <summary>
		/// Reads one property; an array index of 0 gives the array size, above 0 one element.
		/// </summary>
		internal static CBACnetError Read(int DeviceInstance, BACnetObjectType ObjectType, int Instance, BACnetPropertyIdentifier Identifier, int ArrayIndex, CBACnetAny Result)
		{
			lock (_Lock)
			{
				SimulatedDevice Device;
				SimulatedObject Object;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error != null)
					return Error;
				Tuple<BACnetPropertyIdentifier, CBACnetAny> Found = All(Device, Object).FirstOrDefault(Property => Property.Item1 == Identifier);
				if (Found == null)
					return PropertyError("UnknownProperty");
				if (ArrayIndex < 0)
				{
					Result.Copy(Found.Item2);
					return null;
				}
				List<string> Items = ASN1.SplitSequence(Found.Item2.ToText());
				if (Items == null)
					return PropertyError("PropertyIsNotAnArray");
				if (ArrayIndex > Items.Count)
					return PropertyError("InvalidArrayIndex");
				if (ArrayIndex == 0)
					Result.SetUnsignedInteger(Items.Count);
				else
					ASN1.Parse(Result, Items[ArrayIndex - 1], ASN1.DataTypeOf(ObjectType, Identifier, ArrayIndex));
				return null;
			}
		}

		internal static CBACnetError ReadAll(int DeviceInstance, BACnetObjectType ObjectType, int Instance, List<Tuple<BACnetPropertyIdentifier, CBACnetAny>> Result)
		{
			lock (_Lock)
			{
				SimulatedDevice Device;
				SimulatedObject Object;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error == null)
					Result.AddRange(All(Device, Object));
				return Error;
			}
		}

		/// <summary>
		/// Writes a property. A commandable object (one with a priority array) takes a present
		/// value at the priority (16 when none is given) and null relinquishes it; its present
		/// value is then the one of the highest priority in use, else the relinquish default.
		/// </summary>
		internal static CBACnetError Write(int DeviceInstance, BACnetObjectType ObjectType, int Instance, BACnetPropertyIdentifier Identifier, int ArrayIndex, int Priority, CBACnetAny Value)
		{
			List<SimulatedProperty> Changed = new List<SimulatedProperty>();
			SimulatedObject Object;
			CBACnetAddress Address;
			Action<CBACnetServiceEventNotificationRequest> Notification;
			lock (_Lock)
			{
				SimulatedDevice Device;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error != null)
					return Error;
				SimulatedProperty Property = Object.Find(Identifier);
				if (Property == null)
					return All(Device, Object).Any(Item => Item.Item1 == Identifier) ? PropertyError("WriteAccessDenied") : PropertyError("UnknownProperty");
				if (!Property.Writable)
					return PropertyError("WriteAccessDenied");
				if (ArrayIndex >= 0)
					return PropertyError("InvalidArrayIndex");
				SimulatedProperty PriorityArray = Object.Find(BACnetPropertyIdentifier.Property_priorityArray);
				bool Commanded = Identifier == BACnetPropertyIdentifier.Property_presentValue && PriorityArray != null;
				if (Value.GetChoice() == BACnetApplicationTagNumber.bacnetDT_Null ? !Commanded : Value.GetChoice() != Property.Value.GetChoice())
					return PropertyError("InvalidDataType");
				if (Commanded)
				{
					List<string> Slots = ASN1.SplitSequence(PriorityArray.Value.ToText());
					int Slot = (Priority < 1 || Priority > 16 ? 16 : Priority) - 1;
					if (Slots == null || Slots.Count != 16)
						return PropertyError("InconsistentConfiguration");
					Slots[Slot] = Value.ToText();
					ASN1.Parse(PriorityArray.Value, "{" + string.Join(",", Slots) + "}", BACnetApplicationTagNumber.bacnetDT_PriorityArray);
					Changed.Add(PriorityArray);
					string Highest = Slots.FirstOrDefault(Item => Item != "null");
					CBACnetAny Effective = new CBACnetAny();
					SimulatedProperty RelinquishDefault = Object.Find(BACnetPropertyIdentifier.Property_relinquishDefault);
					if (Highest != null)
						ASN1.Parse(Effective, Highest, Property.Value.GetChoice());
					else if (RelinquishDefault != null)
						Effective.Copy(RelinquishDefault.Value);
					else
						Effective.Copy(Property.Value);
					Value = Effective;
				}
				Property.Value = CBACnetAny.CopyOf(Value);
				Changed.Add(Property);
				Address = Device.Address;
				Notification = Evaluate(Device, Object, Changed);
				foreach (SimulatedProperty Item in Changed)
					Log(Device, Object, Item);
			}
			foreach (SimulatedProperty Property in Changed)
				Notify(DeviceInstance, Object, Property);
			if (Notification != null)
				foreach (CBACnetServiceEventNotificationRequest Handler in Handlers<CBACnetServiceEventNotificationRequest>())
					ThreadPool.QueueUserWorkItem(State =>
					{
						lock (Handler)
						{
							Notification(Handler);
							Handler.OnExecute(Address);
						}
					});
			return null;
		}

		/// <summary>
		/// Intrinsic reporting (out of range) of an object with limits and a notification class: a
		/// present value above the high limit or below the low limit, as far as the limit enable
		/// ("{low,high}") allows, puts it into high-limit or low-limit, and back within the limits
		/// by the deadband into normal. A new event state is set with the in-alarm flag, the
		/// transition (0 to-offnormal, 2 to-normal) gets its time stamp and loses its
		/// acknowledgement, and the notification is made for the local device when the recipient
		/// list of the notification class sends it the transition; null when there is none.
		/// </summary>
		private static Action<CBACnetServiceEventNotificationRequest> Evaluate(SimulatedDevice Device, SimulatedObject Object, List<SimulatedProperty> Changed)
		{
			SimulatedProperty EventState = Object.Find(BACnetPropertyIdentifier.Property_eventState), PresentValue = Object.Find(BACnetPropertyIdentifier.Property_presentValue),
				Class = Object.Find(BACnetPropertyIdentifier.Property_notificationClass), High = Object.Find(BACnetPropertyIdentifier.Property_highLimit),
				Low = Object.Find(BACnetPropertyIdentifier.Property_lowLimit), Enable = Object.Find(BACnetPropertyIdentifier.Property_limitEnable),
				Deadband = Object.Find(BACnetPropertyIdentifier.Property_deadband);
			if (EventState == null || PresentValue == null || Class == null || High == null || Low == null)
				return null;
			float Value = PresentValue.Value.GetReal(), Band = Deadband != null ? Deadband.Value.GetReal() : 0F;
			BACnetEventState From = (BACnetEventState)EventState.Value.GetEnumerated(), To = From;
			// The state changes on the write itself, with no time delay. BACnet out-of-range
			// reporting waits for the object's time delay before it makes the transition.
			if ((Enable == null || Enable.Value.GetBACnetBitString().GetBit(1)) && Value > High.Value.GetReal())
				To = BACnetEventState.BACNET_EVENT_STATE_HIGH_LIMIT;
			else if ((Enable == null || Enable.Value.GetBACnetBitString().GetBit(0)) && Value < Low.Value.GetReal())
				To = BACnetEventState.BACNET_EVENT_STATE_LOW_LIMIT;
			else if (From == BACnetEventState.BACNET_EVENT_STATE_HIGH_LIMIT && Value < High.Value.GetReal() - Band || From == BACnetEventState.BACNET_EVENT_STATE_LOW_LIMIT && Value > Low.Value.GetReal() + Band)
				To = BACnetEventState.BACNET_EVENT_STATE_NORMAL;
			if (To == From)
				return null;
			int Transition = To == BACnetEventState.BACNET_EVENT_STATE_NORMAL ? 2 : 0;
			CBACnetDateTime Stamp = new CBACnetDateTime();
			Stamp.Set(DateTime.Now);
			EventState.Value.SetEnumerated((int)To);
			Changed.Add(EventState);
			SimulatedProperty Flags = Object.Find(BACnetPropertyIdentifier.Property_statusFlags), Acked = Object.Find(BACnetPropertyIdentifier.Property_ackedTransitions),
				Stamps = Object.Find(BACnetPropertyIdentifier.Property_eventTimeStamps);
			if (Flags != null && Flags.Value.GetBACnetBitString().Bits.Length > 0)
			{
				Flags.Value.GetBACnetBitString().Bits[0] = To != BACnetEventState.BACNET_EVENT_STATE_NORMAL;
				Changed.Add(Flags);
			}
			if (Acked != null && Acked.Value.GetBACnetBitString().Bits.Length > Transition)
				Acked.Value.GetBACnetBitString().Bits[Transition] = false;
			List<string> Items = Stamps != null ? ASN1.SplitSequence(Stamps.Value.ToText()) : null;
			if (Items != null && Items.Count > Transition)
			{
				Items[Transition] = Stamp.ToText();
				ASN1.Parse(Stamps.Value, "{" + string.Join(",", Items) + "}", Stamps.Value.GetChoice());
			}
			int ClassNumber = Class.Value.GetUnsignedInteger();
			SimulatedObject NotificationClass = Device.Objects.FirstOrDefault(Item => Item.ObjectType == BACnetObjectType.BACnetObjectTypeNotificationClass
				&& (Item.Find(BACnetPropertyIdentifier.Property_notificationClass) != null ? Item.Find(BACnetPropertyIdentifier.Property_notificationClass).Value.GetUnsignedInteger() : Item.Instance) == ClassNumber);
			SimulatedProperty Recipients = NotificationClass != null ? NotificationClass.Find(BACnetPropertyIdentifier.Property_recipientList) : null;
			CSequenceOfBACnetDestination Destinations = new CSequenceOfBACnetDestination();
			if (_LocalDevice == null || Recipients == null || !Destinations.FromText(Recipients.Value.ToText()))
				return null;
			// Only the local device can receive the event. Other recipients in the list get
			// nothing, since this network has no other receivers.
			CBACnetDestination Destination = Enumerable.Range(0, Destinations.GetSize()).Select(Destinations.GetItem).FirstOrDefault(Item => Item.Notifies(_LocalDevice.Instance, Transition));
			if (Destination == null)
				return null;
			SimulatedProperty Priorities = NotificationClass.Find(BACnetPropertyIdentifier.Property_priority), AckRequired = NotificationClass.Find(BACnetPropertyIdentifier.Property_ackRequired),
				NotifyType = Object.Find(BACnetPropertyIdentifier.Property_notifyType);
			List<string> PriorityItems = Priorities != null ? ASN1.SplitSequence(Priorities.Value.ToText()) : null;
			int Priority = PriorityItems != null && PriorityItems.Count > Transition ? int.Parse(PriorityItems[Transition], CultureInfo.InvariantCulture) : 0;
			bool AckIsRequired = AckRequired != null && AckRequired.Value.GetBACnetBitString().GetBit(Transition);
			int DeviceInstance = Device.Instance, ProcessIdentifier = Destination.ProcessIdentifier;
			BACnetNotifyType Kind = NotifyType != null ? (BACnetNotifyType)NotifyType.Value.GetEnumerated() : BACnetNotifyType.Alarm;
			string StampText = Stamp.ToText();
			return Request =>
			{
				Request.TimeStamp.FromText(StampText);
				Request.EventType = BACnetEventType.BACNET_EVENT_OUT_OF_RANGE;
				Request.EventValues.GetOutOfRange().Value = Value;
				Request.DeviceInstance = DeviceInstance;
				Request.NotificationClass = ClassNumber;
				Request.Priority = Priority;
				Request.ObjectType = Object.ObjectType;
				Request.ObjectInstance = Object.Instance;
				Request.ProcessIdentifier = ProcessIdentifier;
				Request.NotifyType = Kind;
				Request.FromState = From;
				Request.ToState = To;
				Request.AckRequired = AckIsRequired;
			};
		}

		/// <summary>
		/// The enabled trend logs of the device that log the changed property add a record of the
		/// time, the value and the object's status flags; a full buffer drops its oldest record, or
		/// with stop-when-full logs no more.
		/// </summary>
		private static void Log(SimulatedDevice Device, SimulatedObject Object, SimulatedProperty Property)
		{
			foreach (SimulatedObject TrendLog in Device.Objects.Where(Item => Item.ObjectType == BACnetObjectType.BACnetObjectTypeTrendLog))
			{
				SimulatedProperty Logged = TrendLog.Find(BACnetPropertyIdentifier.Property_logDeviceObjectProperty), Buffer = TrendLog.Find(BACnetPropertyIdentifier.Property_logBuffer),
					Enable = TrendLog.Find(BACnetPropertyIdentifier.Property_enable), Size = TrendLog.Find(BACnetPropertyIdentifier.Property_bufferSize),
					StopWhenFull = TrendLog.Find(BACnetPropertyIdentifier.Property_stopWhenFull), Flags = Object.Find(BACnetPropertyIdentifier.Property_statusFlags);
				CBACnetDeviceObjectPropertyReference Reference = Logged != null ? Logged.Value.Content as CBACnetDeviceObjectPropertyReference : null;
				List<string> Records = Buffer != null ? ASN1.SplitSequence(Buffer.Value.ToText()) : null;
				if (Reference == null || Records == null || Enable != null && !Enable.Value.GetBoolean() || Reference.GetObjectIdentifierObjectType() != Object.ObjectType
					|| Reference.GetObjectIdentifierObjectInstance() != Object.Instance || Reference.GetPropertyIdentifier() != Property.Identifier
					|| Reference.GetDeviceIdentifierObjectInstance() >= 0 && Reference.GetDeviceIdentifierObjectInstance() != Device.Instance)
					continue;
				int Capacity = Size != null ? Size.Value.GetUnsignedInteger() : int.MaxValue;
				if (Records.Count >= Capacity && StopWhenFull != null && StopWhenFull.Value.GetBoolean())
					continue;
				CBACnetDateTime Now = new CBACnetDateTime();
				Now.Set(DateTime.Now);
				// A record is added only when a write changes the logged property. Nothing polls
				// by a log interval, so a trend log set up for periodic logging in BACnet gets no
				// records between writes.
				Records.Add("{" + Now.ToText() + "," + Property.Value.ToText() + "," + (Flags != null ? Flags.Value.ToText() : "{0,0,0,0}") + "}");
				Records.RemoveRange(0, Math.Max(0, Records.Count - Capacity));
				ASN1.Parse(Buffer.Value, "{" + string.Join(",", Records) + "}", BACnetApplicationTagNumber.bacnetDT_List);
				SimulatedProperty Count = TrendLog.Find(BACnetPropertyIdentifier.Property_recordCount), Total = TrendLog.Find(BACnetPropertyIdentifier.Property_totalRecordCount);
				if (Count != null)
					Count.Value.SetUnsignedInteger(Records.Count);
				if (Total != null)
					Total.Value.SetUnsignedInteger(Total.Value.GetUnsignedInteger() + 1);
			}
		}

		/// <summary>
		/// Adds elements to a list property; elements already in the list are left out.
		/// </summary>
		internal static CBACnetError AddListElements(int DeviceInstance, BACnetObjectType ObjectType, int Instance, BACnetPropertyIdentifier Identifier, IEnumerable<string> Elements)
		{
			SimulatedObject Object;
			SimulatedProperty Property;
			lock (_Lock)
			{
				SimulatedDevice Device;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error != null)
					return Error;
				Property = Object.Find(Identifier);
				if (Property == null)
					return PropertyError("UnknownProperty");
				if (!Property.Writable)
					return PropertyError("WriteAccessDenied");
				List<string> Items = Property.Value.GetChoice() == BACnetApplicationTagNumber.bacnetDT_List ? ASN1.SplitSequence(Property.Value.ToText()) : null;
				if (Items == null)
					return new CBACnetError("Services", "PropertyIsNotAList");
				Items.AddRange(Elements.Where(Element => !Items.Contains(Element)).Distinct().ToList());
				ASN1.Parse(Property.Value, "{" + string.Join(",", Items) + "}", BACnetApplicationTagNumber.bacnetDT_List);
			}
			Notify(DeviceInstance, Object, Property);
			return null;
		}

		/// <summary>
		/// Creates an object with the initial values (a later value of a property replaces an
		/// earlier one); a present value the object type has gets its default, writable.
		/// </summary>
		internal static CBACnetError CreateObject(int DeviceInstance, BACnetObjectType ObjectType, int Instance, IEnumerable<Tuple<BACnetPropertyIdentifier, CBACnetAny>> InitialValues)
		{
			lock (_Lock)
			{
				SimulatedDevice Device = FindDevice(DeviceInstance);
				if (Device == null)
					return Timeout();
				if (Device.Find(ObjectType, Instance) != null)
					return ObjectError("ObjectIdentifierAlreadyExists");
				SimulatedObject Object = new SimulatedObject { ObjectType = ObjectType, Instance = Instance };
				BACnetApplicationTagNumber? PresentValueType = ASN1.DataTypeOf(ObjectType, BACnetPropertyIdentifier.Property_presentValue, -1);
				CBACnetAny Value = new CBACnetAny();
				if (PresentValueType.HasValue && ASN1.Parse(Value, "0", PresentValueType))
					Object.Put(BACnetPropertyIdentifier.Property_presentValue, Value, true);
				ASN1.Parse(Value, "{0,0,0,0}", BACnetApplicationTagNumber.bacnetDT_BitString);
				Object.Put(BACnetPropertyIdentifier.Property_statusFlags, Value, false);
				foreach (Tuple<BACnetPropertyIdentifier, CBACnetAny> Initial in InitialValues)
					Object.Put(Initial.Item1, Initial.Item2, Initial.Item1 != BACnetPropertyIdentifier.Property_objectName);
				Device.Objects.Add(Object);
				return null;
			}
		}

		internal static CBACnetError DeleteObject(int DeviceInstance, BACnetObjectType ObjectType, int Instance)
		{
			lock (_Lock)
			{
				SimulatedDevice Device;
				SimulatedObject Object;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error != null)
					return Error;
				if (ObjectType == BACnetObjectType.BACnetObjectTypeDevice)
					return ObjectError("ObjectDeletionNotPermitted");
				Device.Objects.Remove(Object);
				_Subscriptions.RemoveAll(Subscription => Subscription.Item2.DeviceInstance == DeviceInstance && Subscription.Item2.ObjectType == ObjectType && Subscription.Item2.ObjectInstance == Instance);
				return null;
			}
		}

		/// <summary>
		/// The objects of a device whose event state is given, with that state and their
		/// properties, for the alarm and event services.
		/// </summary>
		internal static CBACnetError EventStates(int DeviceInstance, List<Tuple<SimulatedObject, BACnetEventState>> Result)
		{
			lock (_Lock)
			{
				SimulatedDevice Device = FindDevice(DeviceInstance);
				if (Device == null)
					return Timeout();
				foreach (SimulatedObject Object in Device.Objects)
				{
					SimulatedProperty EventState = Object.Find(BACnetPropertyIdentifier.Property_eventState);
					if (EventState != null)
						Result.Add(Tuple.Create(Object, (BACnetEventState)EventState.Value.GetEnumerated()));
				}
				return null;
			}
		}

		/// <summary>
		/// Acknowledges the transition into the given state: sets its bit in the acknowledged
		/// transitions (to-offnormal, to-fault, to-normal).
		/// </summary>
		internal static CBACnetError Acknowledge(int DeviceInstance, BACnetObjectType ObjectType, int Instance, BACnetEventState State)
		{
			lock (_Lock)
			{
				SimulatedDevice Device;
				SimulatedObject Object;
				CBACnetError Error = Locate(DeviceInstance, ObjectType, Instance, out Device, out Object);
				if (Error != null)
					return Error;
				SimulatedProperty Acked = Object.Find(BACnetPropertyIdentifier.Property_ackedTransitions);
				if (Acked == null)
					return new CBACnetError("Services", "InvalidEventState");
				bool[] Bits = Acked.Value.GetBACnetBitString().Bits;
				// No time stamp is compared and no acknowledgement notification is sent, unlike
				// BACnet AcknowledgeAlarm, which rejects a stale time stamp and notifies the
				// recipients. Whether the transition took place is also not checked.
				int Bit = State == BACnetEventState.BACNET_EVENT_STATE_NORMAL ? 2 : State == BACnetEventState.BACNET_EVENT_STATE_FAULT ? 1 : 0;
				if (Bits.Length > Bit)
					Bits[Bit] = true;
				return null;
			}
		}

		internal static bool Running
		{
			get { lock (_Lock) return _Running; }
		}
		#endregion

		#region Change of value
		internal static void Subscribe(CCache Cache, CBACnetObjectPropertyValue Entry)
		{
			lock (_Lock)
			{
				// Subscribing the same entry twice keeps only one subscription, but the current
				// value is still delivered again below.
				if (!_Subscriptions.Any(Subscription => Subscription.Item1 == Cache && Subscription.Item2 == Entry))
					_Subscriptions.Add(Tuple.Create(Cache, Entry));
			}
			Deliver(Cache, Entry);
		}

		internal static void Unsubscribe(CCache Cache, CBACnetObjectPropertyValue Entry)
		{
			lock (_Lock)
				_Subscriptions.RemoveAll(Subscription => Subscription.Item1 == Cache && Subscription.Item2 == Entry);
		}

		/// <summary>
		/// Reads the subscribed property into the entry and hands the entry to its cache.
		/// </summary>
		private static void Deliver(CCache Cache, CBACnetObjectPropertyValue Entry)
		{
			CBACnetAny Value = new CBACnetAny();
			CBACnetError Error = Read(Entry.DeviceInstance, Entry.ObjectType, Entry.ObjectInstance, Entry.PropertyIdentifier, Entry.ArrayIndex, Value);
			Entry.Update(Value, Error);
			ThreadPool.QueueUserWorkItem(State => Cache.OnCOV(Entry));
		}

		/// <summary>
		/// A changed property goes to the caches subscribed to it and to the COV notification
		/// handlers.
		/// </summary>
		private static void Notify(int DeviceInstance, SimulatedObject Object, SimulatedProperty Property)
		{
			Tuple<CCache, CBACnetObjectPropertyValue>[] Subscribed;
			lock (_Lock)
				Subscribed = _Subscriptions.Where(Subscription => Subscription.Item2.DeviceInstance == DeviceInstance && Subscription.Item2.ObjectType == Object.ObjectType
					&& Subscription.Item2.ObjectInstance == Object.Instance && Subscription.Item2.PropertyIdentifier == Property.Identifier).ToArray();
			// Every write notifies its subscribers, even when the value is unchanged. A BACnet
			// device notifies for an analog value only when the change reaches its COV increment.
			foreach (Tuple<CCache, CBACnetObjectPropertyValue> Subscription in Subscribed)
				Deliver(Subscription.Item1, Subscription.Item2);
			// Each handler gets only the changed property. A BACnet COV notification carries a
			// list of values, such as the present value together with the status flags.
			CBACnetAny Value = CBACnetAny.CopyOf(Property.Value);
			foreach (CBACnetServiceCOVNotificationRequest Handler in Handlers<CBACnetServiceCOVNotificationRequest>())
				ThreadPool.QueueUserWorkItem(State =>
				{
					lock (Handler)
					{
						Handler.Indicate(DeviceInstance, Object.ObjectType, Object.Instance, Property.Identifier, Value);
						CBACnetAddress Address;
						lock (_Lock)
							Address = FindDevice(DeviceInstance)?.Address ?? new CBACnetAddress();
						Handler.OnExecute(Address);
					}
				});
		}
		#endregion
	}
}
