// Stand-in for the BACnet stack BACnAPI: the COV cache. Entries flagged for subscription are
// subscribed on the network; each change of their property (and the first value right after the
// subscription) is handed to OnCOV.
using System.Collections.Generic;
using System.Linq;

namespace com.scadaengine.bacnet
{
	public class CBACnetError
	{
		private readonly string _ErrorClass, _ErrorCode;

		public CBACnetError() : this(string.Empty, string.Empty) { }
		internal CBACnetError(string ErrorClass, string ErrorCode) { _ErrorClass = ErrorClass; _ErrorCode = ErrorCode; }

		public string GetErrorClass() { return _ErrorClass; }
		public string GetErrorCode() { return _ErrorCode; }
	}

	/// <summary>
	/// A property of an object of a device with its last value or error.
	/// </summary>
	public class CBACnetObjectPropertyValue
	{
		internal int DeviceInstance;
		internal BACnetObjectType ObjectType;
		internal int ObjectInstance;
		internal BACnetPropertyIdentifier PropertyIdentifier;
		internal int ArrayIndex = -1;
		internal bool SubscribeRequired, UnsubscribeRequired;
		/// <summary>
		/// Both intervals are only stored and nothing in this stub reads them, so entries are never
		/// polled or resubscribed on a timer. A value arrives only when the entry is subscribed and
		/// when the simulated network reports a write.
		/// </summary>
		private int _UpdateInterval, _ResubscriptionInterval;
		private readonly CBACnetAny _Value = new CBACnetAny();
		private CBACnetError _Error = new CBACnetError();

		internal void Update(CBACnetAny Value, CBACnetError Error)
		{
			lock (_Value)
			{
				if (Error == null)
					_Value.Copy(Value);
				_Error = Error ?? new CBACnetError();
			}
		}

		public void SetUpdateInterval(int Seconds) { _UpdateInterval = Seconds; }
		public void SetResubscriptionInterval(int Seconds) { _ResubscriptionInterval = Seconds; }
		public void SetSubscribeRequired(bool Value) { SubscribeRequired = Value; }
		public void SetUnsubscribeRequired(bool Value) { UnsubscribeRequired = Value; }
		public CBACnetAny GetValue() { return _Value; }
		public CBACnetError GetBACnetError() { return _Error; }

		public CBACnetDeviceObjectPropertyReference GetObjectPropertyReference()
		{
			CBACnetDeviceObjectPropertyReference Reference = new CBACnetDeviceObjectPropertyReference();
			Reference.SetDeviceIdentifierInstance(DeviceInstance);
			Reference.SetObjectIdentifierObjectType(ObjectType);
			Reference.SetObjectIdentifierInstance(ObjectInstance);
			Reference.SetPropertyIdentifier(PropertyIdentifier);
			Reference.SetPropertyArrayIndex(ArrayIndex);
			return Reference;
		}
	}

	/// <summary>
	/// Entries keyed by device, object, property and array index.
	/// </summary>
	public class CListOfBACnetObjectPropertyValue
	{
		private readonly List<CBACnetObjectPropertyValue> _Items = new List<CBACnetObjectPropertyValue>();

		internal CBACnetObjectPropertyValue[] Items
		{
			get { lock (_Items) return _Items.ToArray(); }
		}

		public CBACnetObjectPropertyValue GetPropertyValue(int DeviceInstance, BACnetObjectType ObjectType, int ObjectInstance, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex)
		{
			lock (_Items)
				return _Items.FirstOrDefault(Item => Item.DeviceInstance == DeviceInstance && Item.ObjectType == ObjectType && Item.ObjectInstance == ObjectInstance
					&& Item.PropertyIdentifier == PropertyIdentifier && Item.ArrayIndex == ArrayIndex);
		}

		/// <summary>
		/// The entry of that property; a new one if there is none.
		/// </summary>
		public CBACnetObjectPropertyValue Add(int DeviceInstance, BACnetObjectType ObjectType, int ObjectInstance, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex = -1)
		{
			lock (_Items)
			{
				CBACnetObjectPropertyValue Item = GetPropertyValue(DeviceInstance, ObjectType, ObjectInstance, PropertyIdentifier, ArrayIndex);
				if (Item == null)
					_Items.Add(Item = new CBACnetObjectPropertyValue
					{
						DeviceInstance = DeviceInstance, ObjectType = ObjectType, ObjectInstance = ObjectInstance, PropertyIdentifier = PropertyIdentifier, ArrayIndex = ArrayIndex
					});
				return Item;
			}
		}

		public void Remove(int DeviceInstance, BACnetObjectType ObjectType, int ObjectInstance, BACnetPropertyIdentifier PropertyIdentifier, int ArrayIndex)
		{
			lock (_Items)
				_Items.Remove(GetPropertyValue(DeviceInstance, ObjectType, ObjectInstance, PropertyIdentifier, ArrayIndex));
		}
	}

	public class CBACnetObjectPropertyValues
	{
		private readonly CListOfBACnetObjectPropertyValue _Values = new CListOfBACnetObjectPropertyValue();

		public CListOfBACnetObjectPropertyValue GetObjectPropertyValues() { return _Values; }
	}

	public class CCache
	{
		private readonly CListOfBACnetObjectPropertyValue _Values = new CListOfBACnetObjectPropertyValue();

		public CListOfBACnetObjectPropertyValue GetObjectPropertyValues() { return _Values; }

		/// <summary>
		/// Subscribes the entries flagged for it.
		/// </summary>
		public void Subscribe()
		{
			foreach (CBACnetObjectPropertyValue Entry in _Values.Items.Where(Item => Item.SubscribeRequired))
			{
				Entry.SubscribeRequired = false;
				// A subscription takes effect at once, with no request on the wire and no
				// lifetime, so it lasts until Unsubscribe or until the driver stops. A BACnet
				// SubscribeCOV, by contrast, runs out after its lifetime unless it is renewed.
				Network.Subscribe(this, Entry);
			}
		}

		/// <summary>
		/// Ends the subscriptions of the entries flagged for it.
		/// </summary>
		public void Unsubscribe()
		{
			foreach (CBACnetObjectPropertyValue Entry in _Values.Items.Where(Item => Item.UnsubscribeRequired))
			{
				Entry.UnsubscribeRequired = false;
				Network.Unsubscribe(this, Entry);
			}
		}

		public virtual void OnCOV(CBACnetObjectPropertyValue Value)
		{
		}
	}
}
