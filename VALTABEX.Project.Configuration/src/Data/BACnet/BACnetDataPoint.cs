/*
 * Holds the configuration of one BACnet object (its instance number, object type and list of
 * properties) and turns it into a live data point when a project runs. CreateLiveDataPoint first
 * charges the object's license credits against one shared counter, then charges each active
 * property's credits. It builds a live property for each one that still fits and hands them to the
 * live point as its subscribed properties. The serialization constructor and GetObjectData read
 * and write the same three keys on top of the base class data. Every setter reports its change
 * through _RecordItemChange.
 */
using System;
using System.Diagnostics;
using System.Linq;

namespace VALTABEX.Project.Configuration.Data.BACnet
{
	[Serializable]
	public class BACnetDataPoint : ConfigurationDataPoint, VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetDataPoint, System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// The typed constructor and the subclass default constructors chain here, so ObjectType is
		/// BACnetObject before their own fields are set.
		/// </summary>
		public BACnetDataPoint()
		{
			 ObjectType = VALTABEX.Interface.Project.Configuration.Data.DataPointObjectType.BACnetObject;
		}
		
		public BACnetDataPoint(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType ObjectType) : this()
		{
			this.BACnetObjectType = ObjectType;
		}
		
		/// <summary>
		/// If a key is missing or has the wrong type, the exception is logged as a warning and the
		/// fields after it keep their initial values; for example, a missing _BACnetObjectType
		/// leaves _BACnetProperties as the empty array.
		/// </summary>
		internal BACnetDataPoint(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context) : base(FieldData, Context)
		{
			try
			{
				_Instance = (int)(FieldData.GetValue("_Instance", typeof(int)));
				_BACnetObjectType = (VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType)(FieldData.GetValue("_BACnetObjectType", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType)));
				_BACnetProperties = (VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetProperty[])(FieldData.GetValue("_BACnetProperties", typeof(VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetProperty[])));
			}
			catch (Exception e)
			{
				VALTABEX.Interface.Static.DebugEngine.CreateLogEntry("Error while deserializing object of type " + this.GetType().FullName + ", .NET exception raised: " + e.Message, EventLogEntryType.Warning);
			}
		}
		
		/// <summary>
		/// Key names must match the ones read by the serialization constructor; the base data is
		/// written first.
		/// </summary>
		public void GetObjectData(System.Runtime.Serialization.SerializationInfo FieldData, System.Runtime.Serialization.StreamingContext Context)
		{
			base.GetObjectData(FieldData, Context);
			FieldData.AddValue("_Instance", _Instance);
			FieldData.AddValue("_BACnetObjectType", _BACnetObjectType);
			FieldData.AddValue("_BACnetProperties", _BACnetProperties);
		}
		
		/// <summary>
		/// Returns null and leaves the counter unchanged when RemainingLicenseCredits is below this
		/// object's LicenseCredits. Otherwise the object's credits are taken first and each active
		/// property then takes its own from what remains, so properties can be dropped while the
		/// object itself is still created. With 10 credits, 2 for the object and 3 for each of
		/// three active properties, the counter goes 8, 5, 2, and the third property returns null
		/// and is left out.
		/// </summary>
		public override VALTABEX.Interface.Project.Data.Live.ILiveDataPoint CreateLiveDataPoint(ref int RemainingLicenseCredits)
		{
			VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveDataPoint lBACnetLiveDataPoint = null;
			
			if (RemainingLicenseCredits >= LicenseCredits)
			{
				RemainingLicenseCredits -= LicenseCredits;
				
				lBACnetLiveDataPoint = VALTABEX.Interface.Static.ObjectFactory.CreateInstance<VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveDataPoint>();
				lBACnetLiveDataPoint.OPCTag = OPCTag;
				lBACnetLiveDataPoint.Formula = Formula;
				lBACnetLiveDataPoint.LegacyIndex = LegacyIndex;
				lBACnetLiveDataPoint.DatabaseID = DatabaseID;
				lBACnetLiveDataPoint.ConfigReference = this;
				
				// Runs after OPCTag is copied, so it sees this point's tag.
				lBACnetLiveDataPoint.AdoptIDfromOPCTag();
				
				lBACnetLiveDataPoint.Instance = Instance;
				lBACnetLiveDataPoint.BACnetObjectType = BACnetObjectType;
				
				System.Collections.Generic.List<VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty> lBACnetProperties = new System.Collections.Generic.List<VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty>();

				// Properties are handled in array order; inactive ones use no credits.
				for (int i = 0; i < BACnetProperties.Length; i++)
				{
					if (BACnetProperties[i].Active)
					{
						VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty lBACnetLiveProperty = (VALTABEX.Interface.Project.Data.Live.BACnet.IBACnetLiveProperty)(BACnetProperties[i].CreateLiveDataPoint(ref RemainingLicenseCredits));
						
						if (lBACnetLiveProperty != null)
						{
							// Weise der BACnetDP in bestimmten Fällen auch die DefaultItem zu:
							switch (lBACnetLiveProperty.BACnetPropertyIdentifier) 
							{
								// When more than one property is PresentValue or MultiStateValue,
								// the last one in array order ends up as DefaultItem; with none,
								// DefaultItem is not set here.
								case VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier.PresentValue :
								case VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetPropertyIdentifier.MultiStateValue :
									lBACnetLiveDataPoint.DefaultItem = lBACnetLiveProperty;
									break;
							}
							
							
							lBACnetProperties.Add(lBACnetLiveProperty);
						}
					}
				}
				
				// Gets an empty array when no active property could be created.
				lBACnetLiveDataPoint.SubscribedBACnetProperties = lBACnetProperties.ToArray();
			}
			
			return(lBACnetLiveDataPoint);
		}
		
		private int _Instance;
		public int Instance
		{
			get { return(_Instance); }
			set { _Instance = value; _RecordItemChange("Instance", value); }
		}
		
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType _BACnetObjectType;
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.BACnetObjectType BACnetObjectType
		{
			get { return(_BACnetObjectType); }
			set { _BACnetObjectType = value; _RecordItemChange("BACnetObjectType", value); }
		}
		
		/// <summary>
		/// Starts empty so the loop in CreateLiveDataPoint and the lookups below work on a new
		/// object; they read the array directly, so it must not be null.
		/// </summary>
		private VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetProperty[] _BACnetProperties = {};
		public VALTABEX.Interface.Project.Configuration.Data.BACnet.IBACnetProperty[] BACnetProperties
		{
			get { return(_BACnetProperties); }
			set { _BACnetProperties = value; _RecordItemChange("BACnetProperties", value); }
		}
		
		public System.Collections.Generic.IEnumerable<VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint> GetContainedItems()
		{
			return(BACnetProperties);
		}
		/// <summary>
		/// Returns the first property whose ID matches, or null when none matches or the array is
		/// empty.
		/// </summary>
		public VALTABEX.Interface.Project.Configuration.Data.IConfigurationDataPoint GetContainedItem(string ID)
		{
			return((from bp in BACnetProperties where bp.ID == ID select bp).FirstOrDefault());
		}
	}
}
