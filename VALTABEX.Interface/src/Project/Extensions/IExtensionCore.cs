/*
 * Requires exactly what IProjectCore requires, because it declares no further members.
 */
namespace VALTABEX.Interface.Project.Extensions
{
	public interface IExtensionCore : IProjectCore
	{
	}
}
