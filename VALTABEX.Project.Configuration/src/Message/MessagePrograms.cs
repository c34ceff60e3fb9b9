/*
 * Gives message programs the same set of collection operations as the other configuration
 * collections. Every public call ends in a ConfigurationCollection helper that receives the
 * operation name and a RaiseOn... callback. The callbacks first pass the affected programs to
 * _MaintainCache, then fire the matching event. Overloads that leave out the client ID, edit
 * operation or clearance behaviour substitute _ID, EditOperationType.None and
 * cbtClearAllWithCheck.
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
	/// The message programs of a project: which profiles and channels a message about which objects goes to.
	/// </summary>
	[Serializable]
	public class MessagePrograms : ConfigurationCollection<IMessageProgram>, IMessagePrograms
	{
		public MessagePrograms()
		{
			// Its multicast address differs from those set by MessageProfiles and
			// ExceptionDatePrograms.
			_MulticastAddress = "225.5.5.9:80";
		}

		/// <summary>
		/// Chains to the base deserializing constructor only; the address assignment in the
		/// parameterless constructor does not run here.
		/// </summary>
		protected MessagePrograms(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
		}

		public event MessageProgramsEvent OnAddProgram;
		public event MessageProgramsEvent OnDeleteProgram;
		public event MessageProgramsEvent OnEditProgram;
		public event MessageProgramsEvent OnGetProgram;
		public event MessageProgramsEvent OnGetPrograms;
		public event MessageProgramsEvent OnReleaseProgram;
		public event MessageProgramsEvent OnUpdateProgram;
		public event MessageProgramsEvent OnClearPrograms;

		private void raise(MessageProgramsEvent Handler, MessageProgramsEventArgs e)
		{
			// Invokes the delegate passed in, so the null test and the call use one snapshot of
			// the subscriber list.
			if (Handler != null) Handler(this, e);
		}

		public void RaiseOnAddProgram(IMessageProgram Item)
		{
			// Cache step first, event second, so handlers run after _MaintainCache has seen the
			// item.
			_MaintainCache(new[] { Item }, false);
			raise(OnAddProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnDeleteProgram(IMessageProgram Item)
		{
			// Delete and clear are the only raisers that pass true to the cache step.
			_MaintainCache(new[] { Item }, true);
			raise(OnDeleteProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnEditProgram(IMessageProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnEditProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnGetProgram(IMessageProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnGetProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnGetPrograms(IMessageProgram[] Items)
		{
			// The whole array is handed to the cache step and to the event unchanged.
			_MaintainCache(Items, false);
			raise(OnGetPrograms, new MessageProgramsEventArgs(Items));
		}

		public void RaiseOnReleaseProgram(IMessageProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnReleaseProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnUpdateProgram(IMessageProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnUpdateProgram, new MessageProgramsEventArgs(Item));
		}

		public void RaiseOnClearPrograms(IMessageProgram[] Items)
		{
			_MaintainCache(Items, true);
			raise(OnClearPrograms, new MessageProgramsEventArgs(Items));
		}

		public IMessageProgram AddProgram(IMessageProgram NewProgram, string ClientID)
		{
			// The string names the operation for the helper, and RaiseOnAddProgram is passed as
			// its callback.
			return _AddItem(NewProgram, ClientID, "AddProgram", RaiseOnAddProgram);
		}

		public IMessageProgram AddProgram(IMessageProgram NewProgram)
		{
			// The collection's own _ID is used as the client ID.
			return AddProgram(NewProgram, _ID);
		}

		public IMessageProgram DeleteProgram(string ID, string ClientID)
		{
			return _DeleteItem(ID, ClientID, "DeleteProgram", RaiseOnDeleteProgram);
		}

		public IMessageProgram DeleteProgram(string ID)
		{
			return DeleteProgram(ID, _ID);
		}

		public IMessageProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			return _EditItem(ID, IntendedOperation, ClientID, "EditProgram", RaiseOnEditProgram);
		}

		public IMessageProgram EditProgram(string ID, EditOperationType IntendedOperation)
		{
			return EditProgram(ID, IntendedOperation, _ID);
		}

		public IMessageProgram EditProgram(string ID, string ClientID)
		{
			// No intended operation given means EditOperationType.None.
			return EditProgram(ID, EditOperationType.None, ClientID);
		}

		public IMessageProgram EditProgram(string ID)
		{
			return EditProgram(ID, EditOperationType.None, _ID);
		}

		public IMessageProgram GetProgram(string ID, string ClientID)
		{
			return _GetItem(ID, ClientID, "GetProgram", RaiseOnGetProgram);
		}

		public IMessageProgram GetProgram(string ID)
		{
			return GetProgram(ID, _ID);
		}

		public IMessageProgram[] GetPrograms(string ClientID)
		{
			// Returns whatever array the helper produces for this client.
			return _GetItems(ClientID, "GetPrograms", RaiseOnGetPrograms);
		}

		public IMessageProgram[] GetPrograms()
		{
			return GetPrograms(_ID);
		}

		public IMessageProgram ReleaseProgram(string ID, string ClientID)
		{
			return _ReleaseItem(ID, ClientID, "ReleaseProgram", RaiseOnReleaseProgram);
		}

		public IMessageProgram ReleaseProgram(string ID)
		{
			return ReleaseProgram(ID, _ID);
		}

		public IMessageProgram UpdateProgram(IMessageProgram ModifiedProgram, string ClientID)
		{
			return _UpdateItem(ModifiedProgram, ClientID, "UpdateProgram", RaiseOnUpdateProgram);
		}

		public IMessageProgram UpdateProgram(IMessageProgram ModifiedProgram)
		{
			return UpdateProgram(ModifiedProgram, _ID);
		}

		public IMessageProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			return _ClearItems(ClearanceBehaviour, ClientID, "ClearPrograms", RaiseOnClearPrograms);
		}

		public IMessageProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearPrograms(ClearanceBehaviour, _ID);
		}

		public IMessageProgram[] ClearPrograms(string ClientID)
		{
			// Without an explicit behaviour, clearing uses cbtClearAllWithCheck.
			return ClearPrograms(ClearanceBehaviourType.cbtClearAllWithCheck, ClientID);
		}

		public IMessageProgram[] ClearPrograms()
		{
			return ClearPrograms(ClearanceBehaviourType.cbtClearAllWithCheck, _ID);
		}
	}
}
