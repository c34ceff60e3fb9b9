/*
 * Holds the configuration of one property of a BACnet object: its property identifier plus an
 * import value and time stamp. BACnetDataPoint keeps these in an array and calls
 * CreateLiveDataPoint on each active one, passing its shared credit counter. The live property
 * built here then ends up in the parent's subscribed list. Serialization writes and reads three
 * keys after the base data, and each setter records its change.
 */
using System;
using System.Diagnostics;

namespace VALTABEX.Project.Configuration.Data.BACnet
{
	[Serializable]
	public class BACnetProperty : ConfigurationDataPoint, VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetProperty, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Sets the same ObjectType value as BACnetDataPoint does.
		/// </summary>
		public BACnetProperty()
		{
			ObjectType = VALTABEX.Interface.Project.Configuration.Data.DataPointObjectType.BACnetObject;
		}
		
		public BACnetProperty(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier PropertyIdentifier) : this()
		{
			this.BACnetPropertyIdentifier = PropertyIdentifier;
		}
		
		/// <summary>
		/// A failed read is logged as a warning and later fields keep their defaults, so a missing
		/// _ImportValue leaves it empty and _ImportTimeStamp at 0.
		/// </summary>
		internal BACnetProperty(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_BACnetPropertyIdentifier = (VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier)(FieldData.GetValue("_BACnetPropertyIdentifier", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier)));
				_ImportValue = (string)(FieldData.GetValue("_ImportValue", typeof(string)));
				_ImportTimeStamp = (double)(FieldData.GetValue("_ImportTimeStamp", typeof(double)));
			}
			catch (Exception e)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
			}
		}
		
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_BACnetPropertyIdentifier", _BACnetPropertyIdentifier);
			FieldData.AddValue("_ImportValue", _ImportValue);
			FieldData.AddValue("_ImportTimeStamp", _ImportTimeStamp);
		}
		
		/// <summary>
		/// Takes this property's LicenseCredits from the shared counter only when enough remain;
		/// otherwise it returns null with the counter untouched, and the parent skips the property.
		/// The identifier is copied last, and the parent switches on it to pick DefaultItem.
		/// </summary>
		public override VALTABEX.Interface.Project.Data.Live.ILiveDataPoint CreateLiveDataPoint(ref int RemainingLicenseCredits)
		{
			VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty lBACnetLiveProperty = null;
			if (RemainingLicenseCredits >= LicenseCredits)
			{
				RemainingLicenseCredits -= LicenseCredits;
				
				lBACnetLiveProperty = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty>();
				lBACnetLiveProperty.OPCTag = OPCTag;
				lBACnetLiveProperty.Formula = Formula;
				lBACnetLiveProperty.LegacyIndex = LegacyIndex;
				lBACnetLiveProperty.DatabaseID = DatabaseID;
				lBACnetLiveProperty.ConfigReference = this;
				
				// Called once OPCTag is set, so it works from this property's tag.
				lBACnetLiveProperty.AdoptIDfromOPCTag();

				lBACnetLiveProperty.BACnetPropertyIdentifier = BACnetPropertyIdentifier;
			}
			return(lBACnetLiveProperty);
		}
		
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier _BACnetPropertyIdentifier;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier BACnetPropertyIdentifier
		{
			get { return(_BACnetPropertyIdentifier); }
			set { _BACnetPropertyIdentifier = value; _RecordItemChange("BACnetPropertyIdentifier", value); }
		}
		
		/// <summary>
		/// Starts empty rather than null.
		/// </summary>
		private string _ImportValue = string.Empty;
		public string ImportValue
		{
			get { return(_ImportValue); }
			set { _ImportValue = value; _RecordItemChange("ImportValue", value); }
		}
		
		private double _ImportTimeStamp;
		public double ImportTimeStamp
		{
			get { return(_ImportTimeStamp); }
			set { _ImportTimeStamp = value; _RecordItemChange("ImportTimeStamp", value); }
		}
	}
}
