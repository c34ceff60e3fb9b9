/*
 * History rate choices, from None at 0 and EveryValueChange at 1 up to Days1 at 11.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public enum MeasurementHistoryRate
	{
		None,
		EveryValueChange,
		Minutes5,
		Minutes10,
		Minutes15,
		Minutes30,
		Hours1,
		Hours2,
		Hours3,
		Hours6,
		Hours12,
		Days1
	}
}
