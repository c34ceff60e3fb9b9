/*
 * How a rule's Offset is combined: add, subtract, multiply or divide, numbered 0 to 3 by position.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public enum OffsetOperation
	{
		Add,
		Subtract,
		Multiply,
		Divide
	}
}
