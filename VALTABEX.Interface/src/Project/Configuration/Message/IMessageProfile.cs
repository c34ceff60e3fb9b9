/*
 * A message profile, which here holds only an array of message channels on top of the shared
 * configuration contracts.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Message;
namespace VALTABEX.Interface.Project.Configuration.Message
{
	public interface IMessageProfile : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		IMessageChannel[] Channels { get; set; }
	}
}
