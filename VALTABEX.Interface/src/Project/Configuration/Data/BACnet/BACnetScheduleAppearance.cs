/*
 * Three ways a BACnet schedule's values can appear, numbered 0 to 2 by position.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.BACnet
{
	public enum BACnetScheduleAppearance
	{
		Boolean,
		Numeric,
		Enumeration
	}
}
