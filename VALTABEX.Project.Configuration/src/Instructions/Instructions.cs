/*
 * Manages a project's instructions on top of ConfigurationCollection<IInstruction>. Each public
 * operation (add, delete, edit, get one, get all, release, update, clear) hands its arguments, an
 * operation name and the matching RaiseOn method to a base helper such as _AddItem. Each RaiseOn
 * method first updates the cache through _MaintainCache, passing true only for delete and clear,
 * and then fires the matching event. Overloads without a client ID pass the collection's own _ID
 * as the client ID.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Instructions;

namespace VALTABEX.Project.Configuration.Instructions
{
	/// <summary>
	/// The instructions of a project: the steps an operator follows for related data points.
	/// </summary>
	[Serializable]
	public class Instructions : ConfigurationCollection<IInstruction>, IInstructions
	{
		public Instructions()
		{
			// Only the parameterless constructor sets this address. The deserialization
			// constructor leaves the field to the base class.
			_MulticastAddress = "225.5.5.11:80";
		}

		protected Instructions(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
		}

		/// <summary>
		/// All eight events share the InstructionsEvent delegate. Their InstructionsEventArgs carry
		/// either one instruction or an array.
		/// </summary>
		public event InstructionsEvent OnAddInstruction;
		public event InstructionsEvent OnDeleteInstruction;
		public event InstructionsEvent OnEditInstruction;
		public event InstructionsEvent OnGetInstruction;
		public event InstructionsEvent OnGetInstructions;
		public event InstructionsEvent OnReleaseInstruction;
		public event InstructionsEvent OnUpdateInstruction;
		public event InstructionsEvent OnClearInstructions;

		/// <summary>
		/// The handler arrives as a parameter, so the null check and the call use the same delegate
		/// even if a subscriber is removed in between. With no subscribers, nothing is called.
		/// </summary>
		private void raise(InstructionsEvent Handler, InstructionsEventArgs e)
		{
			if (Handler != null) Handler(this, e);
		}

		public void RaiseOnAddInstruction(IInstruction Item)
		{
			// The cache is updated before the event fires, so handlers run after the item is
			// already in the cache.
			_MaintainCache(new[] { Item }, false);
			raise(OnAddInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnDeleteInstruction(IInstruction Item)
		{
			// True here and in the clear handler: the flag is set only where instructions leave
			// the collection.
			_MaintainCache(new[] { Item }, true);
			raise(OnDeleteInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnEditInstruction(IInstruction Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnEditInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnGetInstruction(IInstruction Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnGetInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnGetInstructions(IInstruction[] Items)
		{
			// The whole array goes to the cache and to the event arguments in one call.
			_MaintainCache(Items, false);
			raise(OnGetInstructions, new InstructionsEventArgs(Items));
		}

		public void RaiseOnReleaseInstruction(IInstruction Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnReleaseInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnUpdateInstruction(IInstruction Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnUpdateInstruction, new InstructionsEventArgs(Item));
		}

		public void RaiseOnClearInstructions(IInstruction[] Items)
		{
			_MaintainCache(Items, true);
			raise(OnClearInstructions, new InstructionsEventArgs(Items));
		}

		public IInstruction AddInstruction(IInstruction NewInstruction, string ClientID)
		{
			// "AddInstruction" names the operation for the base helper, and RaiseOnAddInstruction
			// is passed as its callback. The other operations follow the same pattern.
			return _AddItem(NewInstruction, ClientID, "AddInstruction", RaiseOnAddInstruction);
		}

		public IInstruction AddInstruction(IInstruction NewInstruction)
		{
			// Uses the collection's own _ID as the client ID.
			return AddInstruction(NewInstruction, _ID);
		}

		public IInstruction DeleteInstruction(string ID, string ClientID)
		{
			return _DeleteItem(ID, ClientID, "DeleteInstruction", RaiseOnDeleteInstruction);
		}

		public IInstruction DeleteInstruction(string ID)
		{
			return DeleteInstruction(ID, _ID);
		}

		public IInstruction EditInstruction(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			// IntendedOperation is passed through to _EditItem unchanged.
			return _EditItem(ID, IntendedOperation, ClientID, "EditInstruction", RaiseOnEditInstruction);
		}

		public IInstruction EditInstruction(string ID, EditOperationType IntendedOperation)
		{
			return EditInstruction(ID, IntendedOperation, _ID);
		}

		public IInstruction EditInstruction(string ID, string ClientID)
		{
			// Overloads without an intended operation use EditOperationType.None.
			return EditInstruction(ID, EditOperationType.None, ClientID);
		}

		public IInstruction EditInstruction(string ID)
		{
			return EditInstruction(ID, EditOperationType.None, _ID);
		}

		public IInstruction GetInstruction(string ID, string ClientID)
		{
			return _GetItem(ID, ClientID, "GetInstruction", RaiseOnGetInstruction);
		}

		public IInstruction GetInstruction(string ID)
		{
			return GetInstruction(ID, _ID);
		}

		public IInstruction[] GetInstructions(string ClientID)
		{
			// Returns an array, and the callback receives the same kind of array through
			// RaiseOnGetInstructions.
			return _GetItems(ClientID, "GetInstructions", RaiseOnGetInstructions);
		}

		public IInstruction[] GetInstructions()
		{
			return GetInstructions(_ID);
		}

		public IInstruction ReleaseInstruction(string ID, string ClientID)
		{
			return _ReleaseItem(ID, ClientID, "ReleaseInstruction", RaiseOnReleaseInstruction);
		}

		public IInstruction ReleaseInstruction(string ID)
		{
			return ReleaseInstruction(ID, _ID);
		}

		public IInstruction UpdateInstruction(IInstruction ModifiedInstruction, string ClientID)
		{
			return _UpdateItem(ModifiedInstruction, ClientID, "UpdateInstruction", RaiseOnUpdateInstruction);
		}

		public IInstruction UpdateInstruction(IInstruction ModifiedInstruction)
		{
			return UpdateInstruction(ModifiedInstruction, _ID);
		}

		public IInstruction[] ClearInstructions(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			// The ClearanceBehaviour value is passed to _ClearItems. RaiseOnClearInstructions
			// removes the returned items from the cache.
			return _ClearItems(ClearanceBehaviour, ClientID, "ClearInstructions", RaiseOnClearInstructions);
		}

		public IInstruction[] ClearInstructions(ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearInstructions(ClearanceBehaviour, _ID);
		}

		public IInstruction[] ClearInstructions(string ClientID)
		{
			// Overloads without a behaviour use cbtClearAllWithCheck.
			return ClearInstructions(ClearanceBehaviourType.cbtClearAllWithCheck, ClientID);
		}

		public IInstruction[] ClearInstructions()
		{
			return ClearInstructions(ClearanceBehaviourType.cbtClearAllWithCheck, _ID);
		}
	}
}
