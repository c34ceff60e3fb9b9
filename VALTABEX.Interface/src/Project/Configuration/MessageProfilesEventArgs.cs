using System;
using VALTABEX.Interface.Project.Configuration.Message;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on MessageProfiles; the other one stays null.
	/// </summary>
	public class MessageProfilesEventArgs : EventArgs
	{
		public readonly IMessageProfile MessageProfile;
		public readonly IMessageProfile[] MessageProfiles;

		public MessageProfilesEventArgs(IMessageProfile MessageProfile)
		{
			this.MessageProfile = MessageProfile;
		}

		public MessageProfilesEventArgs(IMessageProfile[] MessageProfiles)
		{
			this.MessageProfiles = MessageProfiles;
		}
	}
}
