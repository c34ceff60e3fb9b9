using System;
using VALTABEX.Interface.Project.Configuration.Access;

namespace VALTABEX.Interface.Project.Configuration
{
	/// <summary>
	/// Carries the item or the items of an operation on AccessProfiles; the other one stays null.
	/// </summary>
	public class AccessProfilesEventArgs : EventArgs
	{
		public readonly IAccessProfile AccessProfile;
		public readonly IAccessProfile[] AccessProfiles;

		public AccessProfilesEventArgs(IAccessProfile AccessProfile)
		{
			this.AccessProfile = AccessProfile;
		}

		public AccessProfilesEventArgs(IAccessProfile[] AccessProfiles)
		{
			this.AccessProfiles = AccessProfiles;
		}
	}
}
