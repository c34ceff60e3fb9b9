/*
 * Execution kinds numbered 0 to 2, with detAny as the default 0.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region DataExecutionType

	public enum DataExecutionType
	{
		detAny = 0,
		detOPC = 1,
		detVirtual = 2
	}
	
	#endregion
}
