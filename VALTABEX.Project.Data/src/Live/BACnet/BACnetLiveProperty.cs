/*
 * Extends a live data point with the identifier of the one BACnet property whose value it carries.
 * When serialized, that identifier is written after the base fields.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project.Configuration.Data.BACnet;
using VALTABEX.Interface.Project.Data.Live.BACnet;
using VALTABEX.Interface.Static;

namespace VALTABEX.Project.Data.Live.BACnet
{
	/// <summary>
	/// The live value of one property of a BACnet object.
	/// </summary>
	[Serializable]
	public class BACnetLiveProperty : LiveDataPoint, IBACnetLiveProperty
	{
		private BACnetPropertyIdentifier _BACnetPropertyIdentifier;

		public BACnetLiveProperty()
		{
		}

		internal BACnetLiveProperty(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				// A failed read is logged as a warning, and the identifier keeps its default
				// value.
				_BACnetPropertyIdentifier = (BACnetPropertyIdentifier)FieldData.GetValue("_BACnetPropertyIdentifier", typeof(BACnetPropertyIdentifier));
			}
			catch (Exception Ex)
			{
				DebugEngine.CreateLogEntry("Error while deserializing object of type " + GetType().FullName + ", .NET exception raised: " + Ex.Message, EventLogEntryType.Warning);
			}
		}

		public new void GetObjectData(SerializationInfo FieldData, StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			// The key name must match the one read in the deserialization constructor.
			FieldData.AddValue("_BACnetPropertyIdentifier", _BACnetPropertyIdentifier);
		}

		public BACnetPropertyIdentifier BACnetPropertyIdentifier
		{
			get { return _BACnetPropertyIdentifier; }
			set { _BACnetPropertyIdentifier = value; }
		}
	}
}
