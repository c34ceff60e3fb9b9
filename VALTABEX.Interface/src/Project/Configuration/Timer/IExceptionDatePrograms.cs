/*
 * Declares the collection contract for exception-date programs, in the same shape as the other
 * program collections. It adds eight ExceptionDateProgramsEvent events, one per operation family,
 * and each operation comes in a plain form and a form that also takes a ClientID. It inherits
 * IConfigurationCollection and IShadowCopyCollection over IExceptionDateProgram.
 */
namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region IExceptionDatePrograms

	public interface IExceptionDatePrograms : IConfigurationCollection<IExceptionDateProgram>, IShadowCopyCollection<IExceptionDateProgram>
	{
		#region Core

		/// <summary>
		/// OnGetProgram and OnGetPrograms are separate events, so single reads and bulk reads can
		/// be observed apart.
		/// </summary>
		event ExceptionDateProgramsEvent OnAddProgram;
		event ExceptionDateProgramsEvent OnDeleteProgram;
		event ExceptionDateProgramsEvent OnEditProgram;
		event ExceptionDateProgramsEvent OnGetProgram;
		event ExceptionDateProgramsEvent OnGetPrograms;
		event ExceptionDateProgramsEvent OnReleaseProgram;
		event ExceptionDateProgramsEvent OnUpdateProgram;
		event ExceptionDateProgramsEvent OnClearPrograms;

		IExceptionDateProgram AddProgram(IExceptionDateProgram NewProgram);

		IExceptionDateProgram AddProgram(IExceptionDateProgram NewProgram, string ClientID);


		IExceptionDateProgram DeleteProgram(string ID);

		IExceptionDateProgram DeleteProgram(string ID, string ClientID);


		/// <summary>
		/// EditProgram has four overloads, covering each combination of with or without
		/// EditOperationType and with or without ClientID.
		/// </summary>
		IExceptionDateProgram EditProgram(string ID, EditOperationType IntendedOperation);

		IExceptionDateProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID);

		IExceptionDateProgram EditProgram(string ID);

		IExceptionDateProgram EditProgram(string ID, string ClientID);


		IExceptionDateProgram GetProgram(string ID);

		IExceptionDateProgram GetProgram(string ID, string ClientID);


		IExceptionDateProgram[] GetPrograms();

		IExceptionDateProgram[] GetPrograms(string ClientID);


		IExceptionDateProgram ReleaseProgram(string ID);

		IExceptionDateProgram ReleaseProgram(string ID, string ClientID);


		IExceptionDateProgram UpdateProgram(IExceptionDateProgram ModifiedProgram);

		IExceptionDateProgram UpdateProgram(IExceptionDateProgram ModifiedProgram, string ClientID);


		/// <summary>
		/// ClearPrograms returns the affected programs as an array; a ClearanceBehaviourType may be
		/// given or omitted, each with or without a ClientID.
		/// </summary>
		IExceptionDateProgram[] ClearPrograms();

		IExceptionDateProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour);

		IExceptionDateProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		IExceptionDateProgram[] ClearPrograms(string ClientID);

		#endregion
	}

	#endregion
}
