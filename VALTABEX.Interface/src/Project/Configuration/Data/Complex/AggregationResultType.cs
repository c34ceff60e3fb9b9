/*
 * Kind of result an aggregate yields; Undefined is another name for None, value 0.
 */
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public enum AggregationResultType
	{
		None,
		Undefined = None,
		Boolean,
		Numeric
	}
}
