using System;
using VALTABEX.Interface.Project.Configuration.Instructions;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on Instructions; the other one stays null.
	/// </summary>
	public class InstructionsEventArgs : EventArgs
	{
		public readonly IInstruction Instruction;
		public readonly IInstruction[] Instructions;

		public InstructionsEventArgs(IInstruction Instruction)
		{
			this.Instruction = Instruction;
		}

		public InstructionsEventArgs(IInstruction[] Instructions)
		{
			this.Instructions = Instructions;
		}
	}
}
