/*
 * Acknowledgement modes of an instruction, from iatNone at 0 to iatMultiAcknowledgeInSequence at
 * 3.
 */
namespace VALTABEX.Interface.Project.Configuration.Instructions
{
	public enum InstructionAcknowledgeType
	{
		iatNone,
		iatSimpleSingleAcknowledge,
		iatMultiAcknowledge,
		iatMultiAcknowledgeInSequence
	}
}
