/*
 * Common shape of a data item: an active switch, a name, an execution kind and a server location.
 */
namespace VALTABEX.Interface.Project.Data
{
	#region IDataBase

	public interface IDataBase : IDataCore
	{
		bool Active {get; set;}
		string Name {get; set;}
		DataExecutionType ExecutionType {get; set;}
		string ServerLocation {get; set;}
	}

	#endregion
}
