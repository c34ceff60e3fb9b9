/*
 * One step of an instruction, with a position number, a description, an external file and its own
 * acknowledged flag.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Instructions;
namespace VALTABEX.Interface.Project.Configuration.Instructions
{
	public interface IInstructionEntry : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		int Position { get; set; }
		string Description { get; set; }
		string ExternalFile { get; set; }
		bool Acknowledged { get; set; }
	}
}
