/*
 * The operators that join aggregation rules, numbered by position from None at 0 to IfMore at 11.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public enum AggregationOperation
	{
		None,
		Add,
		Subtract,
		Multiply,
		Divide,
		And,
		Or,
		Equal,
		Unequal,
		Minimum,
		IfLess,
		IfMore
	}
}
