/*
 * Adds no members to IProjectCore, so implementing it requires only what IProjectCore requires.
 */
namespace VALTABEX.Interface.Project.Data
{
	public interface IDataCore : IProjectCore
	{
	}
}
