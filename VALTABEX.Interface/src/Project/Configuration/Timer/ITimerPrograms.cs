/*
 * Declares the collection contract for timer programs. It has eight TimerProgramsEvent events and
 * add, delete, edit, get, release, update and clear calls, each also in a form taking a ClientID.
 * It inherits IConfigurationCollection and IShadowCopyCollection over ITimerProgram.
 */
namespace VALTABEX.Interface.Project.Configuration.Timer
{
	#region ITimerPrograms

	public interface ITimerPrograms : IConfigurationCollection<ITimerProgram>, IShadowCopyCollection<ITimerProgram>
	{
		#region Core

		/// <summary>
		/// There is one event per operation family, so the overloads with and without ClientID have
		/// no separate events.
		/// </summary>
		event TimerProgramsEvent OnAddProgram;
		event TimerProgramsEvent OnDeleteProgram;
		event TimerProgramsEvent OnEditProgram;
		event TimerProgramsEvent OnGetProgram;
		event TimerProgramsEvent OnGetPrograms;
		event TimerProgramsEvent OnReleaseProgram;
		event TimerProgramsEvent OnUpdateProgram;
		event TimerProgramsEvent OnClearPrograms;

		/// <summary>
		/// Changing calls return an ITimerProgram, and ClearPrograms returns an array, so callers
		/// get items back rather than a status flag.
		/// </summary>
		ITimerProgram AddProgram(ITimerProgram NewProgram);

		ITimerProgram AddProgram(ITimerProgram NewProgram, string ClientID);


		ITimerProgram DeleteProgram(string ID);

		ITimerProgram DeleteProgram(string ID, string ClientID);


		ITimerProgram EditProgram(string ID, EditOperationType IntendedOperation);

		ITimerProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID);

		ITimerProgram EditProgram(string ID);

		ITimerProgram EditProgram(string ID, string ClientID);


		ITimerProgram GetProgram(string ID);

		ITimerProgram GetProgram(string ID, string ClientID);


		ITimerProgram[] GetPrograms();

		ITimerProgram[] GetPrograms(string ClientID);


		ITimerProgram ReleaseProgram(string ID);

		ITimerProgram ReleaseProgram(string ID, string ClientID);


		ITimerProgram UpdateProgram(ITimerProgram ModifiedProgram);

		ITimerProgram UpdateProgram(ITimerProgram ModifiedProgram, string ClientID);


		ITimerProgram[] ClearPrograms();

		ITimerProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour);

		ITimerProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID);

		ITimerProgram[] ClearPrograms(string ClientID);
		
		#endregion
	}

	#endregion
}
