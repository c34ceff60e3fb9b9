// Stand-in for the BACnet stack BACnAPI: the services. Client services act on the simulated
// network and answer 0 on success, else an error that GetError describes ("Timeout" for a device
// that does not answer). Service classes that a subclass overrides with
// SetServiceOverrideHandler(true) receive the incoming services in OnExecute.
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.scadaengine.bacnet
{
	#region Lists
	public class CList<T>
	{
		internal readonly List<T> Items = new List<T>();

		public int GetSize() { return Items.Count; }
		public T GetItem(int Index) { return Items[Index]; }
	}

	/// <summary>
	/// A property identifier with a value.
	/// </summary>
	public class CBACnetPropertyValue
	{
		private BACnetPropertyIdentifier _PropertyIdentifier;
		private readonly CBACnetAny _PropertyValue = new CBACnetAny();

		internal CBACnetPropertyValue(BACnetPropertyIdentifier PropertyIdentifier) { _PropertyIdentifier = PropertyIdentifier; }

		public BACnetPropertyIdentifier GetPropertyIdentifier() { return _PropertyIdentifier; }
		public CBACnetAny GetPropertyValue() { return _PropertyValue; }
	}

	public class CListOfBACnetPropertyValue : CList<CBACnetPropertyValue>
	{
		public CBACnetPropertyValue Add(BACnetPropertyIdentifier PropertyIdentifier)
		{
			CBACnetPropertyValue Item = new CBACnetPropertyValue(PropertyIdentifier);
			Items.Add(Item);
			return Item;
		}
	}

	public class CListOfElements : CList<CBACnetAny>
	{
		public CBACnetAny Add()
		{
			CBACnetAny Item = new CBACnetAny();
			Items.Add(Item);
			return Item;
		}
	}

	public class CPropertyReference
	{
		internal BACnetPropertyIdentifier PropertyIdentifier;
	}

	public class CListOfPropertyReference : CList<CPropertyReference>
	{
		public CPropertyReference Add(BACnetPropertyIdentifier PropertyIdentifier)
		{
			CPropertyReference Item = new CPropertyReference { PropertyIdentifier = PropertyIdentifier };
			Items.Add(Item);
			return Item;
		}
	}

	public class CReadAccessSpecification
	{
		internal BACnetObjectType ObjectType;
		internal int Instance;
		private readonly CListOfPropertyReference _References = new CListOfPropertyReference();

		public CListOfPropertyReference GetListOfPropertyReferences() { return _References; }
	}

	public class CListOfReadAccessSpecification : CList<CReadAccessSpecification>
	{
		public CReadAccessSpecification Add(BACnetObjectType ObjectType, int Instance)
		{
			CReadAccessSpecification Item = new CReadAccessSpecification { ObjectType = ObjectType, Instance = Instance };
			Items.Add(Item);
			return Item;
		}
	}

	public class CReadAccessResultElement
	{
		private readonly BACnetPropertyIdentifier _PropertyIdentifier;
		private readonly CBACnetAny _Value;
		private readonly CBACnetError _Error;

		internal CReadAccessResultElement(BACnetPropertyIdentifier PropertyIdentifier, CBACnetAny Value, CBACnetError Error)
		{
			_PropertyIdentifier = PropertyIdentifier;
			_Value = Value;
			_Error = Error;
		}

		public BACnetPropertyIdentifier GetPropertyIdentifier() { return _PropertyIdentifier; }
		public BACnetReadAccessReadResultType GetReadResultType() { return _Error == null ? BACnetReadAccessReadResultType.BACnetREADRESULTDATA : BACnetReadAccessReadResultType.BACnetREADRESULTERROR; }
		public CBACnetAny GetPropertyValue() { return _Value; }
	}

	public class CReadAccessResult
	{
		private readonly CList<CReadAccessResultElement> _Results = new CList<CReadAccessResultElement>();

		public CList<CReadAccessResultElement> GetListOfResults() { return _Results; }
	}
	#endregion

	#region Client services
	/// <summary>
	/// Base of the client services: the error of the last execution.
	/// </summary>
	public abstract class CBACnetService
	{
		private CBACnetError _Error = new CBACnetError();

		public CBACnetError GetError() { return _Error; }

		internal int Result(CBACnetError Error)
		{
			_Error = Error ?? new CBACnetError();
			return Error == null ? (int)BACnetErrorCode.ERR_OK : (int)BACnetErrorCode.ERR_FAILED;
		}
	}

	public class CBACnetServiceWhoIs : CBACnetService
	{
		/// <summary>
		/// Asks the devices in the instance range to announce themselves; they answer with I-Am
		/// after this returns.
		/// </summary>
		public int Execute(int LowLimit, int HighLimit)
		{
			return Result(Network.WhoIs(LowLimit, HighLimit) ? null : Network.Timeout());
		}
	}

	/// <summary>
	/// Base of the services on one property of one object of one device.
	/// </summary>
	public abstract class CBACnetPropertyService : CBACnetService
	{
		protected int _DeviceID;
		protected BACnetObjectType _ObjectType;
		protected int _Instance;
		protected BACnetPropertyIdentifier _PropertyIdentifier;
		protected int _ArrayIndex = -1;
		protected readonly CBACnetAny _Value = new CBACnetAny();

		public void SetDeviceID(int Value) { _DeviceID = Value; }
		public void SetObjectIdentifierObjectType(BACnetObjectType Value) { _ObjectType = Value; }
		public void SetObjectIdentifierInstance(int Value) { _Instance = Value; }
		public void SetPropertyIdentifier(BACnetPropertyIdentifier Value) { _PropertyIdentifier = Value; }
		public void SetPropertyArrayIndex(int Value) { _ArrayIndex = Value; }
		public CBACnetAny GetPropertyValue() { return _Value; }
	}

	public class CBACnetServiceReadProperty : CBACnetPropertyService
	{
		public int Execute()
		{
			return Result(Network.Read(_DeviceID, _ObjectType, _Instance, _PropertyIdentifier, _ArrayIndex, _Value));
		}

		public int Execute(int DeviceID, BACnetObjectType ObjectType, int Instance, BACnetPropertyIdentifier PropertyIdentifier)
		{
			return Execute(DeviceID, ObjectType, Instance, PropertyIdentifier, -1);
		}

		public int Execute(int DeviceID, BACnetObjectType ObjectType, int Instance, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex)
		{
			SetDeviceID(DeviceID);
			SetObjectIdentifierObjectType(ObjectType);
			SetObjectIdentifierInstance(Instance);
			SetPropertyIdentifier(PropertyIdentifier);
			SetPropertyArrayIndex(ArrayIndex);
			return Execute();
		}
	}

	public class CBACnetServiceWriteProperty : CBACnetPropertyService
	{
		private int _Priority;

		public void SetPriority(int Value) { _Priority = Value; }

		public int Execute()
		{
			return Result(Network.Write(_DeviceID, _ObjectType, _Instance, _PropertyIdentifier, _ArrayIndex, _Priority, _Value));
		}
	}

	public class CBACnetServiceReadPropertyMultiple : CBACnetService
	{
		private readonly CListOfReadAccessSpecification _Specifications = new CListOfReadAccessSpecification();
		private CList<CReadAccessResult> _Results = new CList<CReadAccessResult>();

		public CListOfReadAccessSpecification GetListOfReadAccessSpecs() { return _Specifications; }
		public CList<CReadAccessResult> GetListOfReadAccessResult() { return _Results; }

		/// <summary>
		/// Reads the referenced properties of each object; property all gives every property.
		/// </summary>
		public int Execute(int DeviceID)
		{
			CList<CReadAccessResult> Results = new CList<CReadAccessResult>();
			foreach (CReadAccessSpecification Specification in _Specifications.Items)
			{
				List<Tuple<BACnetPropertyIdentifier, CBACnetAny>> All = new List<Tuple<BACnetPropertyIdentifier, CBACnetAny>>();
				CBACnetError Error = Network.ReadAll(DeviceID, Specification.ObjectType, Specification.Instance, All);
				if (Error != null)
					return Result(Error);
				CReadAccessResult ReadAccessResult = new CReadAccessResult();
				foreach (BACnetPropertyIdentifier Identifier in Specification.GetListOfPropertyReferences().Items.Select(Reference => Reference.PropertyIdentifier))
				{
					if (Identifier == BACnetPropertyIdentifier.Property_all)
						ReadAccessResult.GetListOfResults().Items.AddRange(All.Select(Property => new CReadAccessResultElement(Property.Item1, Property.Item2, null)));
					else
					{
						Tuple<BACnetPropertyIdentifier, CBACnetAny> Property = All.FirstOrDefault(Item => Item.Item1 == Identifier);
						ReadAccessResult.GetListOfResults().Items.Add(new CReadAccessResultElement(Identifier, Property != null ? Property.Item2 : new CBACnetAny(),
							Property != null ? null : Network.PropertyError("UnknownProperty")));
					}
				}
				Results.Items.Add(ReadAccessResult);
			}
			_Results = Results;
			return Result(null);
		}
	}

	public class CBACnetServiceCreateObject : CBACnetService
	{
		private readonly CListOfBACnetPropertyValue _InitialValues = new CListOfBACnetPropertyValue();

		public CListOfBACnetPropertyValue GetListOfInitialValues() { return _InitialValues; }

		public int Execute(int DeviceID, BACnetObjectType ObjectType, int Instance)
		{
			return Result(Network.CreateObject(DeviceID, ObjectType, Instance, _InitialValues.Items.Select(Item => Tuple.Create(Item.GetPropertyIdentifier(), Item.GetPropertyValue())).ToList()));
		}
	}

	public class CBACnetServiceDeleteObject : CBACnetService
	{
		public int Execute(int DeviceID, BACnetObjectType ObjectType, int Instance)
		{
			return Result(Network.DeleteObject(DeviceID, ObjectType, Instance));
		}
	}

	public class CBACnetServiceAddListElement : CBACnetPropertyService
	{
		private readonly CListOfElements _Elements = new CListOfElements();

		public CListOfElements GetListOfElements() { return _Elements; }

		public int Execute()
		{
			return Result(Network.AddListElements(_DeviceID, _ObjectType, _Instance, _PropertyIdentifier, _Elements.Items.Select(Element => Element.ToText()).ToList()));
		}
	}

	public class CBACnetServiceUtcTimeSynchronization : CBACnetService
	{
		private readonly CBACnetDateTime _Time = new CBACnetDateTime();

		public CBACnetDateTime GetTime() { return _Time; }

		/// <summary>
		/// Sends the time to the devices; the simulated devices keep no clock.
		/// </summary>
		public int Execute()
		{
			return Result(Network.Running ? null : Network.Timeout());
		}
	}

	public class CBACnetServiceAcknowledgeAlarm : CBACnetService
	{
		private int _DeviceID, _Instance, _ProcessIdentifier;
		private BACnetObjectType _ObjectType;
		private BACnetEventState _State;
		private readonly CBACnetTimeStamp _TimeStamp = new CBACnetTimeStamp();

		public void SetDeviceID(int Value) { _DeviceID = Value; }
		public void SetEventObjectIdentifierObjectType(BACnetObjectType Value) { _ObjectType = Value; }
		public void SetEventObjectIdentifierInstance(int Value) { _Instance = Value; }
		public void SetEventStateAcknowledged(BACnetEventState Value) { _State = Value; }
		public CBACnetTimeStamp GetTimeStamp() { return _TimeStamp; }
		public void SetAcknowledgingProcessIdentifier(int Value) { _ProcessIdentifier = Value; }

		public int Execute()
		{
			// This stub hands the simulated network only the device, the object and the
			// acknowledged state, so the time stamp and the acknowledging process identifier set
			// on it are never sent. A BACnet AcknowledgeAlarm request carries both, and a device
			// compares that time stamp with the one of the event being acknowledged.
			return Result(Network.Acknowledge(_DeviceID, _ObjectType, _Instance, _State));
		}
	}

	/// <summary>
	/// An object of a device with its event state.
	/// </summary>
	public class CBACnetEventStateElement
	{
		private readonly BACnetObjectType _ObjectType;
		private readonly int _Instance;
		private readonly BACnetEventState _State;
		private readonly int _Kind;

		internal CBACnetEventStateElement(SimulatedObject Object, BACnetEventState State, BACnetPropertyIdentifier Kind)
		{
			_ObjectType = Object.ObjectType;
			_Instance = Object.Instance;
			_State = State;
			SimulatedProperty Property = Object.Find(Kind);
			_Kind = Property != null ? Property.Value.GetEnumerated() : 0;
		}

		public BACnetObjectType GetObjectIdentifierObjectType() { return _ObjectType; }
		public int GetObjectIdentifierInstance() { return _Instance; }
		public BACnetEventState GetEventState() { return _State; }
		protected int Kind { get { return _Kind; } }
	}

	public class CBACnetServiceGetAlarmSummaryAckElement : CBACnetEventStateElement
	{
		internal CBACnetServiceGetAlarmSummaryAckElement(SimulatedObject Object, BACnetEventState State) : base(Object, State, BACnetPropertyIdentifier.Property_eventState) { }
		public BACnetEventState GetAlarmState() { return GetEventState(); }
	}

	public class CBACnetEventSummaryElement : CBACnetEventStateElement
	{
		internal CBACnetEventSummaryElement(SimulatedObject Object, BACnetEventState State) : base(Object, State, BACnetPropertyIdentifier.Property_notifyType) { }
		public BACnetNotifyType GetNotifyType() { return (BACnetNotifyType)Kind; }
	}

	public class CBACnetServiceGetEnrolmentSummaryAckElement : CBACnetEventStateElement
	{
		internal CBACnetServiceGetEnrolmentSummaryAckElement(SimulatedObject Object, BACnetEventState State) : base(Object, State, BACnetPropertyIdentifier.Property_eventType) { }
		public BACnetEventType GetBACnetEventType() { return (BACnetEventType)Kind; }
	}

	public class CSequenceOfAlarmSummaryAck : CList<CBACnetServiceGetAlarmSummaryAckElement> { }
	public class CSequenceOfEventSummaryAck : CList<CBACnetEventSummaryElement> { }
	public class CSequenceOfEnrolmentSummaryAck : CList<CBACnetServiceGetEnrolmentSummaryAckElement> { }

	/// <summary>
	/// The objects of a device that are not in the normal state.
	/// </summary>
	public class CBACnetServiceGetAlarmSummary : CBACnetService
	{
		private readonly CSequenceOfAlarmSummaryAck _Ack = new CSequenceOfAlarmSummaryAck();

		public CSequenceOfAlarmSummaryAck GetSequenceOfAlarmSummaryAck() { return _Ack; }

		public int Execute(int DeviceID)
		{
			List<Tuple<SimulatedObject, BACnetEventState>> States = new List<Tuple<SimulatedObject, BACnetEventState>>();
			CBACnetError Error = Network.EventStates(DeviceID, States);
			_Ack.Items.Clear();
			_Ack.Items.AddRange(States.Where(State => State.Item2 != BACnetEventState.BACNET_EVENT_STATE_NORMAL).Select(State => new CBACnetServiceGetAlarmSummaryAckElement(State.Item1, State.Item2)));
			return Result(Error);
		}
	}

	/// <summary>
	/// The objects of a device that are not in the normal state or have unacknowledged
	/// transitions.
	/// </summary>
	public class CBACnetServiceGetEventInformation : CBACnetService
	{
		private readonly CSequenceOfEventSummaryAck _Ack = new CSequenceOfEventSummaryAck();

		public CSequenceOfEventSummaryAck GetSequenceOfEventSummariesAck() { return _Ack; }

		public int Execute(int DeviceID)
		{
			List<Tuple<SimulatedObject, BACnetEventState>> States = new List<Tuple<SimulatedObject, BACnetEventState>>();
			CBACnetError Error = Network.EventStates(DeviceID, States);
			_Ack.Items.Clear();
			_Ack.Items.AddRange(States.Where(State => State.Item2 != BACnetEventState.BACNET_EVENT_STATE_NORMAL
				|| (State.Item1.Find(BACnetPropertyIdentifier.Property_ackedTransitions)?.Value.GetBACnetBitString().Bits.Contains(false) ?? false))
				.Select(State => new CBACnetEventSummaryElement(State.Item1, State.Item2)));
			return Result(Error);
		}
	}

	/// <summary>
	/// The objects of a device that report events (have a notification class).
	/// </summary>
	public class CBACnetServiceGetEnrolmentSummary : CBACnetService
	{
		private readonly CSequenceOfEnrolmentSummaryAck _Ack = new CSequenceOfEnrolmentSummaryAck();

		public CSequenceOfEnrolmentSummaryAck GetSequenceOfEnrolmentSummaryAck() { return _Ack; }

		public int Execute(int DeviceID)
		{
			List<Tuple<SimulatedObject, BACnetEventState>> States = new List<Tuple<SimulatedObject, BACnetEventState>>();
			CBACnetError Error = Network.EventStates(DeviceID, States);
			_Ack.Items.Clear();
			_Ack.Items.AddRange(States.Where(State => State.Item1.Find(BACnetPropertyIdentifier.Property_notificationClass) != null)
				.Select(State => new CBACnetServiceGetEnrolmentSummaryAckElement(State.Item1, State.Item2)));
			return Result(Error);
		}
	}
	#endregion

	#region Incoming services
	/// <summary>
	/// I-Am: a device announces itself.
	/// </summary>
	public class CBACnetServiceIam
	{
		private int _DeviceInstance, _VendorID;
		private BACnetSegmentation _Segmentation;

		internal void Indicate(int DeviceInstance, int VendorID, BACnetSegmentation Segmentation)
		{
			_DeviceInstance = DeviceInstance;
			_VendorID = VendorID;
			_Segmentation = Segmentation;
		}

		public void SetServiceOverrideHandler(bool Active) { Network.SetHandler(this, Active); }
		public int GetDeviceIdentifierInstance() { return _DeviceInstance; }
		public int GetVendorID() { return _VendorID; }
		public BACnetSegmentation GetSegmentationSupported() { return _Segmentation; }

		public virtual bool OnExecute(CBACnetAddress SourceAddress) { return false; }
	}

	/// <summary>
	/// A change-of-value notification of a device.
	/// </summary>
	public class CBACnetServiceCOVNotificationRequest
	{
		private int _DeviceInstance, _ObjectInstance;
		private BACnetObjectType _ObjectType;
		private readonly CList<CBACnetPropertyValue> _Values = new CList<CBACnetPropertyValue>();

		internal void Indicate(int DeviceInstance, BACnetObjectType ObjectType, int ObjectInstance, BACnetPropertyIdentifier PropertyIdentifier, CBACnetAny Value)
		{
			_DeviceInstance = DeviceInstance;
			_ObjectType = ObjectType;
			_ObjectInstance = ObjectInstance;
			CBACnetPropertyValue PropertyValue = new CBACnetPropertyValue(PropertyIdentifier);
			PropertyValue.GetPropertyValue().Copy(Value);
			_Values.Items.Clear();
			_Values.Items.Add(PropertyValue);
		}

		public void SetServiceOverrideHandler(bool Active) { Network.SetHandler(this, Active); }
		public CList<CBACnetPropertyValue> GetListOfValues() { return _Values; }
		public int GetInitiatingDeviceObjectInstance() { return _DeviceInstance; }
		public BACnetObjectType GetMonitoredObjectIdentifierObjectType() { return _ObjectType; }
		public int GetMonitoredObjectIdentifierObjectInstance() { return _ObjectInstance; }

		public virtual bool OnExecute(CBACnetAddress SourceAddress) { return false; }
	}

	/// <summary>
	/// The values an event notification reports, by event type.
	/// </summary>
	public class CBACnetNotificationParameters
	{
		public class CChangeOfBitString { internal CBACnetBitString Bits = new CBACnetBitString(); public CBACnetBitString GetReferencedBitstring() { return Bits; } }
		public class CPropertyStates { internal int State; public int GetUnsigned() { return State; } }
		public class CChangeOfState { internal CPropertyStates State = new CPropertyStates(); public CPropertyStates GetNewState() { return State; } }
		public class CChangeOfValue { internal float Value; public float GetChangedValue() { return Value; } }
		public class CCommandFailure { internal CBACnetAny Value = new CBACnetAny(); public CBACnetAny GetFeedbackValue() { return Value; } }
		public class CFloatingLimit { internal float Value; public float GetReferenceValue() { return Value; } }
		public class COutOfRange { internal float Value; public float GetExceedingValue() { return Value; } }

		private readonly CChangeOfBitString _ChangeOfBitString = new CChangeOfBitString();
		private readonly CChangeOfState _ChangeOfState = new CChangeOfState();
		private readonly CChangeOfValue _ChangeOfValue = new CChangeOfValue();
		private readonly CCommandFailure _CommandFailure = new CCommandFailure();
		private readonly CFloatingLimit _FloatingLimit = new CFloatingLimit();
		private readonly COutOfRange _OutOfRange = new COutOfRange();

		public CChangeOfBitString GetChangeOfBitString() { return _ChangeOfBitString; }
		public CChangeOfState GetChangeOfState() { return _ChangeOfState; }
		public CChangeOfValue GetChangeOfValue() { return _ChangeOfValue; }
		public CCommandFailure GetCommandFailure() { return _CommandFailure; }
		public CFloatingLimit GetFloatingLimit() { return _FloatingLimit; }
		public COutOfRange GetOutOfRange() { return _OutOfRange; }
	}

	/// <summary>
	/// An event notification of a device; the network hands it to the handlers.
	/// </summary>
	public class CBACnetServiceEventNotificationRequest
	{
		internal CBACnetTimeStamp TimeStamp = new CBACnetTimeStamp();
		internal CBACnetNotificationParameters EventValues = new CBACnetNotificationParameters();
		internal BACnetEventType EventType = BACnetEventType.BACNET_EVENT_UNKNOWN;
		internal int DeviceInstance, NotificationClass, Priority, ObjectInstance, ProcessIdentifier;
		internal BACnetNotifyType NotifyType;
		internal BACnetEventState FromState, ToState;
		internal CBACnetCharacterString MessageText = new CBACnetCharacterString();
		internal BACnetObjectType ObjectType;
		internal bool AckRequired;

		public void SetServiceOverrideHandler(bool Active) { Network.SetHandler(this, Active); }
		public CBACnetTimeStamp GetTimeStamp() { return TimeStamp; }
		public CBACnetNotificationParameters GetEventValues() { return EventValues; }
		public BACnetEventType GetEventType() { return EventType; }
		public int GetInitiatingDeviceIdentifierObjectInstance() { return DeviceInstance; }
		public int GetNotificationClass() { return NotificationClass; }
		public BACnetNotifyType GetNotifyType() { return NotifyType; }
		public BACnetEventState GetFromState() { return FromState; }
		public BACnetEventState GetToState() { return ToState; }
		public CBACnetCharacterString GetMessageText() { return MessageText; }
		public int GetPriority() { return Priority; }
		public BACnetObjectType GetEventObjectIdentifierObjectType() { return ObjectType; }
		public int GetEventObjectIdentifierObjectInstance() { return ObjectInstance; }
		public int GetProcessIdentifer() { return ProcessIdentifier; }
		public bool GetAckRequired() { return AckRequired; }

		public virtual bool OnExecute(CBACnetAddress SourceAddress) { return false; }
	}
	#endregion

	/// <summary>
	/// Status codes compared with the results of the services and the parser.
	/// </summary>
	public static class CBACnetErrorCode
	{
		public const int BACNET_STATUS_OK = (int)BACnetErrorCode.ERR_OK;
	}
}
