/*
 * Manages exception-date programs through the generic helpers of ConfigurationCollection. Each
 * public operation passes the helper its operation name and a RaiseOn... callback. Each callback
 * sends the affected programs to _MaintainCache and then fires its event. Shorter overloads fill
 * in _ID as client, EditOperationType.None, or cbtClearAllWithCheck.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using VALTABEX.Interface.Project;
using VALTABEX.Interface.Project.Configuration;
using VALTABEX.Interface.Project.Configuration.Timer;

namespace VALTABEX.Project.Configuration.Timer
{
	/// <summary>
	/// The exception-date programs of a project: dates and ranges on which timer programs act differently.
	/// </summary>
	[Serializable]
	public class ExceptionDatePrograms : ConfigurationCollection<IExceptionDateProgram>, IExceptionDatePrograms
	{
		public ExceptionDatePrograms()
		{
			// Uses a multicast address of its own, distinct from those of the two message
			// collections.
			_MulticastAddress = "225.5.5.10:80";
		}

		/// <summary>
		/// Only the base deserializing constructor runs, so the address line of the parameterless
		/// constructor is skipped.
		/// </summary>
		protected ExceptionDatePrograms(SerializationInfo FieldData, StreamingContext Context) : base(FieldData, Context)
		{
		}

		public event ExceptionDateProgramsEvent OnAddProgram;
		public event ExceptionDateProgramsEvent OnDeleteProgram;
		public event ExceptionDateProgramsEvent OnEditProgram;
		public event ExceptionDateProgramsEvent OnGetProgram;
		public event ExceptionDateProgramsEvent OnGetPrograms;
		public event ExceptionDateProgramsEvent OnReleaseProgram;
		public event ExceptionDateProgramsEvent OnUpdateProgram;
		public event ExceptionDateProgramsEvent OnClearPrograms;

		private void raise(ExceptionDateProgramsEvent Handler, ExceptionDateProgramsEventArgs e)
		{
			// Because the delegate is a parameter, the null check and the call use the same
			// delegate; without subscribers the call is skipped.
			if (Handler != null) Handler(this, e);
		}

		public void RaiseOnAddProgram(IExceptionDateProgram Item)
		{
			// The cache is updated before handlers run; false is passed for every raiser except
			// delete and clear.
			_MaintainCache(new[] { Item }, false);
			raise(OnAddProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnDeleteProgram(IExceptionDateProgram Item)
		{
			// true goes to the cache step for a deleted program, as it does for cleared ones.
			_MaintainCache(new[] { Item }, true);
			raise(OnDeleteProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnEditProgram(IExceptionDateProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnEditProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnGetProgram(IExceptionDateProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnGetProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnGetPrograms(IExceptionDateProgram[] Items)
		{
			// The full array is passed on both to the cache step and to the event.
			_MaintainCache(Items, false);
			raise(OnGetPrograms, new ExceptionDateProgramsEventArgs(Items));
		}

		public void RaiseOnReleaseProgram(IExceptionDateProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnReleaseProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnUpdateProgram(IExceptionDateProgram Item)
		{
			_MaintainCache(new[] { Item }, false);
			raise(OnUpdateProgram, new ExceptionDateProgramsEventArgs(Item));
		}

		public void RaiseOnClearPrograms(IExceptionDateProgram[] Items)
		{
			_MaintainCache(Items, true);
			raise(OnClearPrograms, new ExceptionDateProgramsEventArgs(Items));
		}

		public IExceptionDateProgram AddProgram(IExceptionDateProgram NewProgram, string ClientID)
		{
			// The operation name and RaiseOnAddProgram are handed to the helper, which is given
			// this method as its callback.
			return _AddItem(NewProgram, ClientID, "AddProgram", RaiseOnAddProgram);
		}

		public IExceptionDateProgram AddProgram(IExceptionDateProgram NewProgram)
		{
			// Omitting the client ID means the collection acts as its own client through _ID.
			return AddProgram(NewProgram, _ID);
		}

		public IExceptionDateProgram DeleteProgram(string ID, string ClientID)
		{
			return _DeleteItem(ID, ClientID, "DeleteProgram", RaiseOnDeleteProgram);
		}

		public IExceptionDateProgram DeleteProgram(string ID)
		{
			return DeleteProgram(ID, _ID);
		}

		public IExceptionDateProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID)
		{
			// IntendedOperation is passed to the helper unchanged.
			return _EditItem(ID, IntendedOperation, ClientID, "EditProgram", RaiseOnEditProgram);
		}

		public IExceptionDateProgram EditProgram(string ID, EditOperationType IntendedOperation)
		{
			return EditProgram(ID, IntendedOperation, _ID);
		}

		public IExceptionDateProgram EditProgram(string ID, string ClientID)
		{
			// Overloads without an intended operation use EditOperationType.None.
			return EditProgram(ID, EditOperationType.None, ClientID);
		}

		public IExceptionDateProgram EditProgram(string ID)
		{
			return EditProgram(ID, EditOperationType.None, _ID);
		}

		public IExceptionDateProgram GetProgram(string ID, string ClientID)
		{
			return _GetItem(ID, ClientID, "GetProgram", RaiseOnGetProgram);
		}

		public IExceptionDateProgram GetProgram(string ID)
		{
			return GetProgram(ID, _ID);
		}

		public IExceptionDateProgram[] GetPrograms(string ClientID)
		{
			// The helper receives RaiseOnGetPrograms as its callback for this list request.
			return _GetItems(ClientID, "GetPrograms", RaiseOnGetPrograms);
		}

		public IExceptionDateProgram[] GetPrograms()
		{
			return GetPrograms(_ID);
		}

		public IExceptionDateProgram ReleaseProgram(string ID, string ClientID)
		{
			return _ReleaseItem(ID, ClientID, "ReleaseProgram", RaiseOnReleaseProgram);
		}

		public IExceptionDateProgram ReleaseProgram(string ID)
		{
			return ReleaseProgram(ID, _ID);
		}

		public IExceptionDateProgram UpdateProgram(IExceptionDateProgram ModifiedProgram, string ClientID)
		{
			return _UpdateItem(ModifiedProgram, ClientID, "UpdateProgram", RaiseOnUpdateProgram);
		}

		public IExceptionDateProgram UpdateProgram(IExceptionDateProgram ModifiedProgram)
		{
			return UpdateProgram(ModifiedProgram, _ID);
		}

		public IExceptionDateProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID)
		{
			// ClearanceBehaviour is passed unchanged to the helper.
			return _ClearItems(ClearanceBehaviour, ClientID, "ClearPrograms", RaiseOnClearPrograms);
		}

		public IExceptionDateProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour)
		{
			return ClearPrograms(ClearanceBehaviour, _ID);
		}

		public IExceptionDateProgram[] ClearPrograms(string ClientID)
		{
			// Overloads without a behaviour use cbtClearAllWithCheck.
			return ClearPrograms(ClearanceBehaviourType.cbtClearAllWithCheck, ClientID);
		}

		public IExceptionDateProgram[] ClearPrograms()
		{
			return ClearPrograms(ClearanceBehaviourType.cbtClearAllWithCheck, _ID);
		}
	}
}
