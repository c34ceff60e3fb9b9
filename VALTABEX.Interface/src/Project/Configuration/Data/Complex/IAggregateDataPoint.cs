/*
 * Describes a complex data point built from an array of aggregation rules, with a read-only result
 * type and live data point reference, and methods that render the rules as an expression string or
 * evaluate them to a number.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Data.Live;
namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	public interface IAggregateDataPoint : IComplexDataPoint, IConfigurationDataPoint, IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, VALTABEX.Interface.Internal.DataHandling.IDataStringHandlerSingleOfIConfigurationDataPoint, VALTABEX.Interface.Internal.DataHandling.IDataHandlingCore, VALTABEX.Interface.Internal.IInternalCore, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		IAggregationRule[] Rules { get; set; }
		AggregationResultType ResultType { get; }
		ILiveDataPoint LiveDataPointReference { get; }
		/// <summary>
		/// Each overload pair differs only by an array of explicit values, and Evaluate returns a
		/// double even when ResultType is Boolean.
		/// </summary>
		string GetExpression(string[] ExplicitValues);
		string GetExpression();
		double Evaluate(string[] ExplicitValues);
		double Evaluate();
	}
}
