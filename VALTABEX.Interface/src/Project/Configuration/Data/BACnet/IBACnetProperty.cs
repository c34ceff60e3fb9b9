/*
 * Describes one property of a BACnet object: which property identifier it holds, plus an imported
 * value kept as text and an import time stamp stored as a double.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public interface IBACnetProperty : IConfigurationDataPoint, IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingleOfIConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		BACnetPropertyIdentifier BACnetPropertyIdentifier
		{
			get;
			set;
		}
		string ImportValue
		{
			get;
			set;
		}
		double ImportTimeStamp
		{
			get;
			set;
		}
	}
}
