/*
 * Describes a configured BACnet object by its object type, its instance number and its array of
 * properties, on top of the shared configuration, revision, shadow-copy and serialization
 * contracts.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public interface IBACnetDataPoint : IConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingleOfIConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IContainerDataPoint, IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		BACnetObjectType BACnetObjectType { get; set; }
		int Instance { get; set; }
		IBACnetProperty[] BACnetProperties { get; set; }
	}
}
