/*
 * Manages the collection of instructions through eight operations (add, delete, edit, get one, get
 * all, release, update and clear), each with a same-named event. Every operation has one overload
 * with a trailing ClientID string and one without, and each returns an instruction or an array of
 * them. The interface sets no order between calls and does not define when the events are raised.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Instructions;
namespace VALTABEX.Interface.Project.Configuration.Instructions
{
	public interface IInstructions : IConfigurationCollection<IInstruction>, IConfigurationCore, IProjectCore, IShadowCopyCollection<IInstruction>, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		event InstructionsEvent OnAddInstruction;
		event InstructionsEvent OnDeleteInstruction;
		event InstructionsEvent OnEditInstruction;
		event InstructionsEvent OnGetInstruction;
		event InstructionsEvent OnGetInstructions;
		event InstructionsEvent OnReleaseInstruction;
		event InstructionsEvent OnUpdateInstruction;
		event InstructionsEvent OnClearInstructions;
		IInstruction AddInstruction(IInstruction NewInstruction, string ClientID);
		IInstruction AddInstruction(IInstruction NewInstruction);
		IInstruction DeleteInstruction(string ID, string ClientID);
		IInstruction DeleteInstruction(string ID);
		/// <summary>
		/// Edit has four overloads: with or without an EditOperationType, each with or without
		/// ClientID.
		/// </summary>
		IInstruction EditInstruction(string ID, EditOperationType IntendedOperation, string ClientID);
		IInstruction EditInstruction(string ID, EditOperationType IntendedOperation);
		IInstruction EditInstruction(string ID, string ClientID);
		IInstruction EditInstruction(string ID);
		IInstruction GetInstruction(string ID, string ClientID);
		IInstruction GetInstruction(string ID);
		IInstruction[] GetInstructions(string ClientID);
		IInstruction[] GetInstructions();
		IInstruction ReleaseInstruction(string ID, string ClientID);
		IInstruction ReleaseInstruction(string ID);
		IInstruction UpdateInstruction(IInstruction ModifiedInstruction, string ClientID);
		IInstruction UpdateInstruction(IInstruction ModifiedInstruction);
		/// <summary>
		/// Clear also takes an optional ClearanceBehaviourType and returns an array rather than a
		/// single instruction.
		/// </summary>
		IInstruction[] ClearInstructions(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
		IInstruction[] ClearInstructions(ClearanceBehaviourType ClearanceBehaviour);
		IInstruction[] ClearInstructions(string ClientID);
		IInstruction[] ClearInstructions();
	}
}
