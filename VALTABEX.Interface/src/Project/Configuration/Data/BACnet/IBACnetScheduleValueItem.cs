/*
 * One entry in a schedule's value table: an untyped value, its BACnet application data type tag
 * and a text label.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public interface IBACnetScheduleValueItem : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		BACnetApplicationTagNumber DataType { set; get; }
		object Value { get; set; }
		string Text { get; set; }
	}
}
