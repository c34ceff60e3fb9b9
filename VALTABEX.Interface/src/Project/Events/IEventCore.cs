/*
 * Inherits IProjectCore and declares no members of its own, so it adds no obligations.
 */
namespace VALTABEX.Interface.Project.Events
{
	public interface IEventCore : IProjectCore
	{
	}
}
