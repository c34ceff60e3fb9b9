/*
 * Declares the collection of alarm programs with the same operation set as the alarm device
 * collection: add, delete, edit, get, release, update and clear. Every operation has an overload
 * with a trailing ClientID string and one without, and an AlarmProgramsEvent is declared for each
 * of the eight operation groups.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Defines an interface to handle configuration item array 
    /// </summary>
    public interface IAlarmPrograms : IConfigurationCollection<IAlarmProgram>
    {
        // Declaration of events
        event AlarmProgramsEvent OnAddProgram;
        event AlarmProgramsEvent OnDeleteProgram;
        event AlarmProgramsEvent OnEditProgram;
        event AlarmProgramsEvent OnGetProgram;
        event AlarmProgramsEvent OnGetPrograms;
        event AlarmProgramsEvent OnReleaseProgram;
        event AlarmProgramsEvent OnUpdateProgram;
        event AlarmProgramsEvent OnClearPrograms;

        /// <summary>
        /// AddProgram and UpdateProgram take a whole IAlarmProgram, while the other single-item
        /// operations take only its ID string.
        /// </summary>
        IAlarmProgram AddProgram(IAlarmProgram NewProgram, string ClientID);
        IAlarmProgram AddProgram(IAlarmProgram NewProgram);
        IAlarmProgram DeleteProgram(string ID, string ClientID);
        IAlarmProgram DeleteProgram(string ID);
        IAlarmProgram EditProgram(string ID, EditOperationType IntendedOperation, string ClientID);
        IAlarmProgram EditProgram(string ID, EditOperationType IntendedOperation);
        IAlarmProgram EditProgram(string ID, string ClientID);
        IAlarmProgram EditProgram(string ID);
        IAlarmProgram GetProgram(string ID, string ClientID);
        IAlarmProgram GetProgram(string ID);
        IAlarmProgram[] GetPrograms(string ClientID);
        IAlarmProgram[] GetPrograms();
        IAlarmProgram ReleaseProgram(string ID, string ClientID);
        IAlarmProgram ReleaseProgram(string ID);
        IAlarmProgram UpdateProgram(IAlarmProgram ModifiedProgram, string ClientID);
        IAlarmProgram UpdateProgram(IAlarmProgram ModifiedProgram);
        /// <summary>
        /// The ClearanceBehaviourType overloads let the caller pick how clearing behaves, and all
        /// four overloads return an array of programs.
        /// </summary>
        IAlarmProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IAlarmProgram[] ClearPrograms(ClearanceBehaviourType ClearanceBehaviour);
        IAlarmProgram[] ClearPrograms(string ClientID);
        IAlarmProgram[] ClearPrograms();
    }
}
