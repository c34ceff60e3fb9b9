/*
 * Empty subtype of IProjectCore: anything implementing it is an IProjectCore and must provide no
 * further members.
 */
namespace VALTABEX.Interface.Project.Configuration
{
	public interface IConfigurationCore : IProjectCore
	{
	}
}
