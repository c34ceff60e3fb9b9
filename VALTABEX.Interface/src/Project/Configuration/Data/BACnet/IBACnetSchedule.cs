/*
 * Extends the BACnet data point with schedule settings: how its values appear, whether writing a
 * null value is allowed, a table of value items, and the data type used when the appearance is
 * numeric.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public interface IBACnetSchedule : IBACnetDataPoint, IConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingleOfIConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IContainerDataPoint, IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		BACnetScheduleAppearance ScheduleAppearance { get; set; }
		bool AllowWriteNullValue { get; set; }
		IBACnetScheduleValueItem[] ValueTable { get; set; }
		BACnetApplicationTagNumber NumericAppearanceDataType { get; set; }
	}
}
