/*
 * Declares the live alarm collection. It has add, delete, edit, get, release, update and clear
 * calls, each with and without a ClientID, and each with a DataAlarmsEvent of matching name. It
 * also has a History collection and three request calls that take raw string arrays.
 */
using VALTABEX.Interface.Internal.DataHandling;

namespace VALTABEX.Interface.Project.Events.Alarm
{
    /// <summary>
    /// This interface defines the collection of data alarms.
    /// </summary>
    public interface IDataAlarms : IEventCollection<IDataAlarm>, IDataStringHandlerMulti<IDataAlarm>
    {
        /// <summary>
        /// History is a separate collection of the same alarm type that offers only add and get
        /// calls.
        /// </summary>
        IDataAlarmsHistory History { get; }

        event DataAlarmsEvent OnAddAlarm;
        event DataAlarmsEvent OnAddAlarms;
        event DataAlarmsEvent OnDeleteAlarm;
        event DataAlarmsEvent OnDeleteAlarms;
        event DataAlarmsEvent OnEditAlarm;
        event DataAlarmsEvent OnGetAlarm;
        event DataAlarmsEvent OnGetAlarms;
        event DataAlarmsEvent OnReleaseAlarm; // Equivalent to unlock
        event DataAlarmsEvent OnUpdateAlarm;
        event DataAlarmsEvent OnUpdateAlarms;
        event DataAlarmsEvent OnClearAlarms;

        // Additional DataAlarms section

        IDataAlarm AddAlarm(IDataAlarm NewAlarm, string ClientID);
        IDataAlarm AddAlarm(IDataAlarm NewAlarm);
        IDataAlarm DeleteAlarm(string ID, string ClientID);
        IDataAlarm DeleteAlarm(string ID);
        IDataAlarm[] DeleteAlarms(string[] IDs, string ClientID);
        IDataAlarm[] DeleteAlarms(string[] IDs);
        /// <summary>
        /// IntendedOperation is the same EditOperationType that IEventEditState.ApplyStateChange
        /// takes; the shorter EditAlarm overloads leave it out.
        /// </summary>
        IDataAlarm EditAlarm(string ID, EditOperationType IntendedOperation, string ClientID);
        IDataAlarm EditAlarm(string ID, EditOperationType IntendedOperation);
        IDataAlarm EditAlarm(string ID, string ClientID);
        IDataAlarm EditAlarm(string ID);
        IDataAlarm GetAlarm(string ID, string ClientID);
        IDataAlarm GetAlarm(string ID);
        IDataAlarm[] GetAlarms(string ClientID);
        IDataAlarm[] GetAlarms();
        IDataAlarm ReleaseAlarm(string ID, string ClientID);
        IDataAlarm ReleaseAlarm(string ID);
        IDataAlarm UpdateAlarm(IDataAlarm ModifiedAlarm, string ClientID);
        IDataAlarm UpdateAlarm(IDataAlarm ModifiedAlarm);
        IDataAlarm[] UpdateAlarms(IDataAlarm[] ModifiedAlarms, string ClientID);
        IDataAlarm[] UpdateAlarms(IDataAlarm[] ModifiedAlarms);
        /// <summary>
        /// The ClearanceBehaviourType and the ClientID can each be left out, which gives four
        /// ClearAlarms overloads.
        /// </summary>
        IDataAlarm[] ClearAlarms(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IDataAlarm[] ClearAlarms(ClearanceBehaviourType ClearanceBehaviour);
        IDataAlarm[] ClearAlarms(string ClientID);
        IDataAlarm[] ClearAlarms();

        event DataAlarmsEvent OnAddAlarmsRequest;
        event DataAlarmsEvent OnUpdateAlarmsRequest;
        event DataAlarmsEvent OnDeleteAlarmsRequest;

        /// <summary>
        /// These take raw string arrays and return nothing, unlike the typed calls above; each has
        /// a request event of matching name.
        /// </summary>
        void AddAlarmsRequest(string[] Data);
        void UpdateAlarmsRequest(string[] Data);
        void DeleteAlarmsRequest(string[] Data);
    }
}
