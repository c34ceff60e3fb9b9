/*
 * Comparison operators for an alarm condition's ComparisonValue, numbered 0 to 5 by position.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public enum ConditionComparisonMode
	{
		LessThan,
		GreaterThan,
		LessOrEqual,
		GreaterOrEqual,
		Equal,
		Unequal
	}
}
