/*
 * Event kinds an alarm condition can produce, from NoEvent at 0 up to Alarm at 3.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public enum ConditionEventType
	{
		NoEvent,
		Information,
		PreAlarm,
		Alarm
	}
}
