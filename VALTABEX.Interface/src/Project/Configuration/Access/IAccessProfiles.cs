/*
 * Declares the collection of access profiles. Its operations add, delete, lock for editing, get,
 * release, update and clear profiles, and each has an event of the same name. Every operation
 * comes in overloads with and without a ClientID that names the calling client. Except for the
 * clear and list operations, each returns the affected IAccessProfile.
 */
namespace VALTABEX.Interface.Project.Configuration.Access
{
    /// <summary>
    /// Serves as a collection for multiple access profiles. Access level : FULL
    /// </summary>
    public interface IAccessProfiles : IConfigurationCollection<IAccessProfile>
    {

        #region IAccessProfiles properties


        #endregion

        #region IAccessProfiles events

        event AccessProfilesEvent OnAddProfile;
        event AccessProfilesEvent OnDeleteProfile;
        event AccessProfilesEvent OnEditProfile;
        event AccessProfilesEvent OnGetProfile;
        event AccessProfilesEvent OnGetProfiles;
        event AccessProfilesEvent OnReleaseProfile;
        event AccessProfilesEvent OnUpdateProfile;
        event AccessProfilesEvent OnClearProfiles;

        #endregion

        #region IAccessProfiles functions

		IAccessProfile AddProfile(IAccessProfile NewProfile, string ClientID);
		IAccessProfile AddProfile(IAccessProfile NewProfile);

		/// <summary>
		/// Delete, edit, get and release all take the profile ID instead of the profile, while add
		/// and update take a full IAccessProfile.
		/// </summary>
		IAccessProfile DeleteProfile(string ID, string ClientID);
		IAccessProfile DeleteProfile(string ID);

		/// <summary>
		/// The intended EditOperationType is passed along here; the shorter overloads leave it out,
		/// so the implementation picks the operation.
		/// </summary>
		IAccessProfile EditProfile(string ID, EditOperationType IntendedOperation, string ClientID);
		IAccessProfile EditProfile(string ID, EditOperationType IntendedOperation);
        IAccessProfile EditProfile(string ID, string ClientID);
        IAccessProfile EditProfile(string ID);

		IAccessProfile GetProfile(string ID, string ClientID);
		IAccessProfile GetProfile(string ID);

		IAccessProfile[] GetProfiles(string[] ProfileIDs, string ClientID);
		IAccessProfile[] GetProfiles(string[] ProfileIDs);
		IAccessProfile[] GetProfiles(string ClientID);
		IAccessProfile[] GetProfiles();

		IAccessProfile ReleaseProfile(string ID, string ClientID);
		IAccessProfile ReleaseProfile(string ID);

		IAccessProfile UpdateProfile(IAccessProfile ModifiedProfile, string ClientID);
		IAccessProfile UpdateProfile(IAccessProfile ModifiedProfile);

		/// <summary>
		/// ClearanceBehaviourType chooses between cbtClearAllWithCheck, which clears nothing if
		/// another client holds a lock, and cbtClearUnedited, which keeps the locked items.
		/// Overloads without it let the implementation choose.
		/// </summary>
		IAccessProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
		IAccessProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour);
		IAccessProfile[] ClearProfiles(string ClientID);
		IAccessProfile[] ClearProfiles();

        #endregion

    }
}
