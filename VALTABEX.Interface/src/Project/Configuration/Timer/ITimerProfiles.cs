/*
 * Declares the collection contract for timer profiles, with eight TimerProfilesEvent events and
 * add, delete, edit, get, release, update and clear calls. Each call also has an overload that
 * takes a ClientID. Unlike the program collections, GetProfiles can also take a string array of
 * IDs, the same type ITimerProgram.Profiles holds.
 */
namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ITimerProfiles

	public interface ITimerProfiles : IConfigurationCollection<ITimerProfile>, IShadowCopyCollection<ITimerProfile>
	{
		#region Core

		event TimerProfilesEvent OnAddProfile;
		event TimerProfilesEvent OnDeleteProfile;
		event TimerProfilesEvent OnEditProfile;
		event TimerProfilesEvent OnGetProfile;
		event TimerProfilesEvent OnGetProfiles;
		event TimerProfilesEvent OnReleaseProfile;
		event TimerProfilesEvent OnUpdateProfile;
		event TimerProfilesEvent OnClearProfiles;

		ITimerProfile AddProfile(ITimerProfile NewProfile);

		ITimerProfile AddProfile(ITimerProfile NewProfile, string ClientID);


		ITimerProfile DeleteProfile(string ID);

		ITimerProfile DeleteProfile(string ID, string ClientID);


		/// <summary>
		/// EditProfile has four overloads, covering each combination of with or without
		/// EditOperationType and with or without ClientID.
		/// </summary>
		ITimerProfile EditProfile(string ID, EditOperationType IntendedOperation);

		ITimerProfile EditProfile(string ID, EditOperationType IntendedOperation, string ClientID);

		ITimerProfile EditProfile(string ID);

		ITimerProfile EditProfile(string ID, string ClientID);


		ITimerProfile GetProfile(string ID);

		ITimerProfile GetProfile(string ID, string ClientID);


		ITimerProfile[] GetProfiles();

		ITimerProfile[] GetProfiles(string ClientID);

		/// <summary>
		/// Accepts a string array like the one ITimerProgram.Profiles stores, so a program's
		/// profile list can be passed straight in.
		/// </summary>
		ITimerProfile[] GetProfiles(string[] ProfileIDs);

		ITimerProfile[] GetProfiles(string[] ProfileIDs, string ClientID);


		ITimerProfile ReleaseProfile(string ID);

		ITimerProfile ReleaseProfile(string ID, string ClientID);


		ITimerProfile UpdateProfile(ITimerProfile ModifiedProfile);

		ITimerProfile UpdateProfile(ITimerProfile ModifiedProfile, string ClientID);


		ITimerProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour);

		ITimerProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		ITimerProfile[] ClearProfiles();

		ITimerProfile[] ClearProfiles(string ClientID);
		
		#endregion
	}

	#endregion
}
