/*
 * Manages the collection of message profiles through eight operations (add, delete, edit, get one,
 * get many, release, update and clear), each with a same-named event. Every operation has one
 * overload with a trailing ClientID string and one without, and each returns a profile or an array
 * of profiles. The interface sets no order between calls and does not define when the events are
 * raised.
 */
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Message;
namespace VALTABEX.Interface.Project.Configuration.Message
{
	public interface IMessageProfiles : IConfigurationCollection<IMessageProfile>, IConfigurationCore, IProjectCore, IShadowCopyCollection<IMessageProfile>, IBCONObject, System.Runtime.Serialization.ISerializable
	{
		event MessageProfilesEvent OnAddProfile;
		event MessageProfilesEvent OnDeleteProfile;
		event MessageProfilesEvent OnEditProfile;
		event MessageProfilesEvent OnGetProfile;
		event MessageProfilesEvent OnGetProfiles;
		event MessageProfilesEvent OnReleaseProfile;
		event MessageProfilesEvent OnUpdateProfile;
		event MessageProfilesEvent OnClearProfiles;
		IMessageProfile AddProfile(IMessageProfile NewProfile, string ClientID);
		IMessageProfile AddProfile(IMessageProfile NewProfile);
		IMessageProfile DeleteProfile(string ID, string ClientID);
		IMessageProfile DeleteProfile(string ID);
		/// <summary>
		/// Edit takes an optional EditOperationType and ClearProfiles an optional
		/// ClearanceBehaviourType, each crossed with the optional ClientID for four overloads.
		/// </summary>
		IMessageProfile EditProfile(string ID, EditOperationType IntendedOperation, string ClientID);
		IMessageProfile EditProfile(string ID, EditOperationType IntendedOperation);
		IMessageProfile EditProfile(string ID, string ClientID);
		IMessageProfile EditProfile(string ID);
		IMessageProfile GetProfile(string ID, string ClientID);
		IMessageProfile GetProfile(string ID);
		/// <summary>
		/// GetProfiles can also be narrowed by an array of profile IDs, giving four overloads
		/// instead of two.
		/// </summary>
		IMessageProfile[] GetProfiles(string[] ProfileIDs, string ClientID);
		IMessageProfile[] GetProfiles(string[] ProfileIDs);
		IMessageProfile[] GetProfiles(string ClientID);
		IMessageProfile[] GetProfiles();
		IMessageProfile ReleaseProfile(string ID, string ClientID);
		IMessageProfile ReleaseProfile(string ID);
		IMessageProfile UpdateProfile(IMessageProfile ModifiedProfile, string ClientID);
		IMessageProfile UpdateProfile(IMessageProfile ModifiedProfile);
		IMessageProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
		IMessageProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour);
		IMessageProfile[] ClearProfiles(string ClientID);
		IMessageProfile[] ClearProfiles();
	}
}
