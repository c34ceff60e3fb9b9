/*
 * Offers add, delete, edit, get, release, update and clear on message profiles. Each operation
 * goes to a generic helper of ConfigurationCollection, together with an operation name and the
 * matching RaiseOn... method as a callback. Every RaiseOn... method first calls _MaintainCache
 * with the affected items and then fires its own event. Overloads without a client ID pass the
 * collection's _ID. The shorter EditProfile and ClearProfiles overloads fill in
 * EditOperationType.None and cbtClearAllWithCheck.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Message;

namespace VALTABEX.Project.Configuration.Message
{
	/// <summary>
	/// The message profiles of a project: the channels a message can be sent through.
	/// </summary>
	[Serializable]
	public class MessageProfiles : ConfigurationCollection<IMessageProfile>, IMessageProfiles
	{
		public MessageProfiles()
		{
			// Each collection in the message and timer areas sets a different multicast address
			// here, so their traffic does not share one address.
			_MulticastAddress = "225.5.5.8:80";
		}

		/// <summary>
		/// Chains only to the base deserializing constructor, not to the parameterless one, so the
		/// multicast line above does not run here.
		/// </summary>
		protected MessageProfiles(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
		}

		public event MessageProfilesEvent OnAddProfile;
		public event MessageProfilesEvent OnDeleteProfile;
		public event MessageProfilesEvent OnEditProfile;
		public event MessageProfilesEvent OnGetProfile;
		public event MessageProfilesEvent OnGetProfiles;
		public event MessageProfilesEvent OnReleaseProfile;
		public event MessageProfilesEvent OnUpdateProfile;
		public event MessageProfilesEvent OnClearProfiles;

		private void raise(MessageProfilesEvent Handler, MessageProfilesEventArgs e)
		{
			// The event's delegate arrives as a parameter, so the null check and the call see the
			// same delegate even if subscribers change in between. With no subscribers, nothing is
			// called.
			if (Handler != null) Handler(this, e);
		}

		public void RaiseOnAddProfile(IMessageProfile Item)
		{
			// The cache step runs before handlers are called and gets a one-item array; false is
			// passed here and in every RaiseOn method except delete and clear.
			_MaintainCache(new[] { Item }, false);
			raise(OnAddProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnDeleteProfile(IMessageProfile Item)
		{
			// Delete passes true to the cache step, as RaiseOnClearProfiles does.
			_MaintainCache(new[] { Item }, true);
			raise(OnDeleteProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnEditProfile(IMessageProfile Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnEditProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnGetProfile(IMessageProfile Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnGetProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnGetProfiles(IMessageProfile[] Items)
		{
			// The same array goes to the cache step and to the event arguments.
			_MaintainCache(Items, false);
			raise(OnGetProfiles, new MessageProfilesEventArgs(Items));
		}

		public void RaiseOnReleaseProfile(IMessageProfile Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnReleaseProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnUpdateProfile(IMessageProfile Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnUpdateProfile, new MessageProfilesEventArgs(Item));
		}

		public void RaiseOnClearProfiles(IMessageProfile[] Items)
		{
			_MaintainCache(Items, true);
			raise(OnClearProfiles, new MessageProfilesEventArgs(Items));
		}

		public IMessageProfile AddProfile(IMessageProfile NewProfile, string ClientID)
		{
			// The name string identifies the operation to the helper, and RaiseOnAddProfile is
			// handed over as the callback for this operation.
			return _AddItem(NewProfile, ClientID, "AddProfile", RaiseOnAddProfile);
		}

		public IMessageProfile AddProfile(IMessageProfile NewProfile)
		{
			// Without a client ID, the collection's own _ID stands in as the caller.
			return AddProfile(NewProfile, _ID);
		}

		public IMessageProfile DeleteProfile(string ID, string ClientID)
		{
			return _DeleteItem(ID, ClientID, "DeleteProfile", RaiseOnDeleteProfile);
		}

		public IMessageProfile DeleteProfile(string ID)
		{
			return DeleteProfile(ID, _ID);
		}

		public IMessageProfile EditProfile(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			return _EditItem(ID, IntendedOperation, ClientID, "EditProfile", RaiseOnEditProfile);
		}

		public IMessageProfile EditProfile(string ID, EditOperationType IntendedOperation)
		{
			return EditProfile(ID, IntendedOperation, _ID);
		}

		public IMessageProfile EditProfile(string ID, string ClientID)
		{
			// Without an intended operation, EditOperationType.None is passed on.
			return EditProfile(ID, EditOperationType.None, ClientID);
		}

		public IMessageProfile EditProfile(string ID)
		{
			return EditProfile(ID, EditOperationType.None, _ID);
		}

		public IMessageProfile GetProfile(string ID, string ClientID)
		{
			return _GetItem(ID, ClientID, "GetProfile", RaiseOnGetProfile);
		}

		public IMessageProfile GetProfile(string ID)
		{
			return GetProfile(ID, _ID);
		}

		public IMessageProfile[] GetProfiles(string ClientID)
		{
			return _GetItems(ClientID, "GetProfiles", RaiseOnGetProfiles);
		}

		public IMessageProfile[] GetProfiles()
		{
			return GetProfiles(_ID);
		}

		public IMessageProfile ReleaseProfile(string ID, string ClientID)
		{
			return _ReleaseItem(ID, ClientID, "ReleaseProfile", RaiseOnReleaseProfile);
		}

		public IMessageProfile ReleaseProfile(string ID)
		{
			return ReleaseProfile(ID, _ID);
		}

		public IMessageProfile UpdateProfile(IMessageProfile ModifiedProfile, string ClientID)
		{
			return _UpdateItem(ModifiedProfile, ClientID, "UpdateProfile", RaiseOnUpdateProfile);
		}

		public IMessageProfile UpdateProfile(IMessageProfile ModifiedProfile)
		{
			return UpdateProfile(ModifiedProfile, _ID);
		}

		public IMessageProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			return _ClearItems(ClearanceBehaviour, ClientID, "ClearProfiles", RaiseOnClearProfiles);
		}

		public IMessageProfile[] ClearProfiles(ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearProfiles(ClearanceBehaviour, _ID);
		}

		public IMessageProfile[] ClearProfiles(string ClientID)
		{
			// Overloads without a clearance behaviour default to cbtClearAllWithCheck.
			return ClearProfiles(ClearanceBehaviourType.cbtClearAllWithCheck, ClientID);
		}

		public IMessageProfile[] ClearProfiles()
		{
			return ClearProfiles(ClearanceBehaviourType.cbtClearAllWithCheck, _ID);
		}

		public IMessageProfile[] GetProfiles(string[] ProfileIDs, string ClientID)
		{
			// The unfiltered list is fetched first, so anything that fetch triggers through
			// RaiseOnGetProfiles sees all profiles, not just the requested ones.
			IMessageProfile[] Profiles = GetProfiles(ClientID);
			// Keeps the profiles whose ID appears in ProfileIDs, in the order the fetch returned
			// them. Unknown IDs are skipped, and a repeated ID still yields its profile once. For
			// example, with profiles a, b, c and ProfileIDs {"c", "x", "c"}, the result is [c]. A
			// null ProfileIDs makes Contains throw when a profile is tested.
			return Profiles == null ? null : Profiles.Where(Profile => ProfileIDs.Contains(Profile.ID)).ToArray();
		}

		public IMessageProfile[] GetProfiles(string[] ProfileIDs)
		{
			return GetProfiles(ProfileIDs, _ID);
		}
	}
}
