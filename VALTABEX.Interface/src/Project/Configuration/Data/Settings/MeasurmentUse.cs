/*
 * Uses a measurement can have, numbered 0 for Meter to 4 for Correlation.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public enum MeasurmentUse
	{
		Meter,
		Load,
		Consumption,
		PowerPerInterval,
		Correlation
	}
}
