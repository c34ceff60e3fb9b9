/*
 * Declares the contract for message programs and their collection. A program holds channel objects
 * directly but refers to profiles and objects only by string. The collection offers add, delete,
 * edit, get, release, update and clear calls, each with an overload that also takes a ClientID. It
 * declares eight MessageProgramsEvent events, one per operation family. MessageChannelType lists
 * the delivery channel kinds a channel can use.
 */
namespace VALTABEX.Interface.Project.Configuration.Message
{
	#region IMessageProgram

	public interface IMessageProgram : IConfigurationBase
	{
		/// <summary>
		/// Channels hold full IMessageChannel objects, while Profiles and Objects hold plain
		/// strings, so those two arrays carry references by key rather than the items themselves.
		/// </summary>
		IMessageChannel[] Channels {get; set;}
		string[] Profiles {get; set;}
		string[] Objects {get; set;}
	}

	#endregion

	#region IMessagePrograms

	public interface IMessagePrograms : IConfigurationCollection<IMessageProgram>, IShadowCopyCollection<IMessageProgram>
	{
		#region Core

		event MessageProgramsEvent OnAddProgram;
		event MessageProgramsEvent OnDeleteProgram;
		event MessageProgramsEvent OnEditProgram;
		event MessageProgramsEvent OnGetProgram;
		event MessageProgramsEvent OnGetPrograms;
		event MessageProgramsEvent OnReleaseProgram;
		event MessageProgramsEvent OnUpdateProgram;
		event MessageProgramsEvent OnClearPrograms;

		IMessageProgram AddProgram(IMessageProgram NewProgram);

		IMessageProgram AddProgram(IMessageProgram NewProgram, string ClientID);


		IMessageProgram DeleteProgram(string ID);

		IMessageProgram DeleteProgram(string ID, string ClientID);


		/// <summary>
		/// EditProgram takes an EditOperationType, the same type IDataEditState.ApplyStateChange
		/// receives as its requested operation; the two overloads without it leave the operation to
		/// the implementation.
		/// </summary>
		IMessageProgram EditProgram(string ID, EditOperationType IntendedOperation);

		IMessageProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID);

		IMessageProgram EditProgram(string ID);

		IMessageProgram EditProgram(string ID, string ClientID);


		IMessageProgram GetProgram(string ID);

		IMessageProgram GetProgram(string ID, string ClientID);


		IMessageProgram[] GetPrograms();

		IMessageProgram[] GetPrograms(string ClientID);


		IMessageProgram ReleaseProgram(string ID);

		IMessageProgram ReleaseProgram(string ID, string ClientID);


		IMessageProgram UpdateProgram(IMessageProgram ModifiedProgram);

		IMessageProgram UpdateProgram(IMessageProgram ModifiedProgram, string ClientID);


		/// <summary>
		/// ClearPrograms returns an array of programs rather than a count; only the
		/// ClearanceBehaviourType overloads let the caller choose a behaviour.
		/// </summary>
		IMessageProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour);

		IMessageProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		IMessageProgram[] ClearPrograms();

		IMessageProgram[] ClearPrograms(string ClientID);

		#endregion
	}

	public enum MessageChannelType
	{
		/// <summary>
		/// mctUnknown has no explicit value, so it is 0 and a default MessageChannelType reads as
		/// unknown; the rest count up from 1 in declaration order, so reordering members changes
		/// any stored numbers.
		/// </summary>
		mctUnknown,
		mctEmail,
		mctSMS,
		mctMMS,
		mctPhone,
		mctFax,
		mctPager,
		mctSNMP,
		mctMSMQ,
		mctWebService,
	}

	#endregion
}
