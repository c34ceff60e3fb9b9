namespace VALTABEX.Interface.Project.Configuration.Data.Complex
{
	/// <summary>
	/// Marks data points whose value is computed from other data points.
	/// </summary>
	public interface IComplexDataPoint
	{
	}
}
