/*
 * Logic an alarm condition uses, numbered 0 to 2 by position, so inserting a member would renumber
 * the ones after it.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public enum ConditionAlarmLogic
	{
		PositiveLogic,
		NegativeLogic,
		LimitingValue
	}
}
