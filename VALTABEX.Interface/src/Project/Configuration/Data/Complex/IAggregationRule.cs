/*
 * One term of an aggregate: it links a data point by ID, scales it by a factor, applies an offset
 * with a chosen operation, joins its neighbouring term through RuleCombination and can open or
 * close a bracket.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Data.Complex;
using VALTABEX.Interface.Project.Data.Live;
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public interface IAggregationRule : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		AggregationOperation RuleCombination { get; set; }
		bool OpeningBracket { get; set; }
		string DataPointID { get; set; }
		double Factor { get; set; }
		OffsetOperation OffsetOperation { get; set; }
		double Offset { get; set; }
		bool ClosingBracket { get; set; }
		ILiveDataPoint RuleDataPointReference { get; }
		/// <summary>
		/// Unlike the aggregate's overloads, these take a single explicit value string rather than
		/// an array.
		/// </summary>
		string GetExpression(string ExplicitValue);
		string GetExpression();
		double Evaluate(string ExplicitValue);
		double Evaluate();
	}
}
