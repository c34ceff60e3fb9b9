/*
 * Holds the history settings, which here are only an array of group name strings.
 */
using VALTABEX.Interface.Project.Configuration;
namespace VALTABEX.Interface.Project.Configuration.Data.Settings
{
	public interface IHistorySetting : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		string[] Groups { get; set; }
	}
}
