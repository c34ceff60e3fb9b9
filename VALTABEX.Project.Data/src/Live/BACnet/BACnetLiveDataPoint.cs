/*
 * Extends a live data point with the BACnet object type, the instance number and the array of
 * subscribed property points. That array is exposed as the point's contained items, so they can be
 * listed or found by ID. Serialization writes the base point's fields first and then these three.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Project.Data.Live;
using VALTABEX.Interface.Project.Data.Live.BACnet;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Data.Live.BACnet
{
	/// <summary>
	/// The live values of a BACnet object: a container point whose contained points are its
	/// subscribed properties.
	/// </summary>
	[Serializable]
	public class BACnetLiveDataPoint : LiveDataPoint, IBACnetLiveDataPoint
	{
		private BACnetObjectType _BACnetObjectType;
		private int _Instance;
		private IBACnetLiveProperty[] _SubscribedBACnetProperties = new IBACnetLiveProperty[0];

		public BACnetLiveDataPoint()
		{
		}

		internal BACnetLiveDataPoint(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			// Fields are read in order. If one read fails, the warning is logged and the later
			// fields keep their initial values, such as the empty property array.
			try
			{
				_BACnetObjectType = (BACnetObjectType)FieldData.GetValue("_BACnetObjectType", typeof(BACnetObjectType));
				_Instance = FieldData.GetInt32("_Instance");
				_SubscribedBACnetProperties = (IBACnetLiveProperty[])FieldData.GetValue("_SubscribedBACnetProperties", typeof(IBACnetLiveProperty[]));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_BACnetObjectType", _BACnetObjectType);
			FieldData.AddValue("_Instance", _Instance);
			// Each key must match the name read in the deserialization constructor.
			FieldData.AddValue("_SubscribedBACnetProperties", _SubscribedBACnetProperties);
		}

		public BACnetObjectType BACnetObjectType
		{
			get { return _BACnetObjectType; }
			set { _BACnetObjectType = value; }
		}

		public int Instance
		{
			get { return _Instance; }
			set { _Instance = value; }
		}

		public IBACnetLiveProperty[] SubscribedBACnetProperties
		{
			get { return _SubscribedBACnetProperties; }
			set { _SubscribedBACnetProperties = value; }
		}

		public IEnumerable<ILiveDataPoint> GetContainedItems()
		{
			// Returns the stored array itself, so an array assigned through
			// SubscribedBACnetProperties shows here at once.
			return _SubscribedBACnetProperties;
		}

		/// <summary>
		/// Null when no subscribed property has that ID.
		/// </summary>
		public ILiveDataPoint GetContainedItem(string ID)
		{
			// Compares IDs with string equality, and the first match wins when two properties
			// share an ID. Needs a non-null array, since FirstOrDefault throws on null.
			return _SubscribedBACnetProperties.FirstOrDefault(Property => Property.ID == ID);
		}
	}
}
