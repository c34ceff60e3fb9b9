/*
 * Describes one message channel: its channel type plus string fields for address, detail, domain,
 * host, login and password, all readable and writable.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Message;
namespace VALTABEX.Interface.Project.Configuration.Message
{
	public interface IMessageChannel : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		MessageChannelType ChannelType { get; set; }
		string Address { get; set; }
		string Detail { get; set; }
		string Domain { get; set; }
		string Host { get; set; }
		string Login { get; set; }
		string Password { get; set; }
	}
}
