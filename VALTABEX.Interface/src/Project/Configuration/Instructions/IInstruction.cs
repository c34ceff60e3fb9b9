/*
 * Describes an instruction: its acknowledge type, entries, related data point IDs, an external
 * file and an acknowledged flag; entries and related points come in both List and array form, and
 * the interface does not say how the two forms relate.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Instructions;
using System.Collections.Generic;
namespace VALTABEX.Interface.Project.Configuration.Instructions
{
	public interface IInstruction : IConfigurationBase, IConfigurationCore, IProjectCore, IRevisionable, IShadowCopySupport, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		InstructionAcknowledgeType AcknowledgeType { get; set; }
		List<IInstructionEntry> Entries { get; set; }
		IInstructionEntry[] EntriesArray { get; set; }
		List<string> RelatedDataPoints { get; set; }
		string[] RelatedDataPointsArray { get; set; }
		string ExternalFile { get; set; }
		bool Acknowledged { get; set; }
	}
}
