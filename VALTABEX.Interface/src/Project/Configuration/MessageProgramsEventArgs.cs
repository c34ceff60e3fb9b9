using System;
using VALTABEX.Interface.Project.Configuration.Message;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on MessagePrograms; the other one stays null.
	/// </summary>
	public class MessageProgramsEventArgs : EventArgs
	{
		public readonly IMessageProgram MessageProgram;
		public readonly IMessageProgram[] MessagePrograms;

		public MessageProgramsEventArgs(IMessageProgram MessageProgram)
		{
			this.MessageProgram = MessageProgram;
		}

		public MessageProgramsEventArgs(IMessageProgram[] MessagePrograms)
		{
			this.MessagePrograms = MessagePrograms;
		}
	}
}
