/*
 * Alarm history collection that only adds and reads alarms. Reads can be filtered by a criteria
 * string and come in blocking and void async forms, with optional metadata.
 */
namespace VALTABEX.Interface.Project.Events.Alarm
{
    public interface IDataAlarmsHistory : IEventCollection<IDataAlarm>
    {
        // Local data store
        string DataStore { get; set; }

        // The DataAlarmsHistory-specific type of relay event
        event DataAlarmsEvent OnAddAlarm;
        event DataAlarmsEvent OnGetAlarms;

        IDataAlarm AddAlarm(IDataAlarm NewAlarm, string ClientID);
        IDataAlarm AddAlarm(IDataAlarm NewAlarm);

        IDataAlarm[] GetAlarms(string FilterCriteria, string ClientID);
        /// <summary>
        /// Async variants return void, so they hand back no alarms through their return value.
        /// </summary>
        void GetAlarmsAsync(string FilterCriteria, string ClientID);
        IDataAlarm[] GetAlarms(string FilterCriteria);
        void GetAlarmsAsync(string FilterCriteria);
        IDataAlarm[] GetAlarms();
        void GetAlarmsAsync();
        /// <summary>
        /// Metadata is passed by ref, so the callee may replace the caller's IMethodMetadata
        /// object.
        /// </summary>
        IDataAlarm[] GetAlarms(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata);
        IDataAlarm[] GetAlarms(string FilterCriteria, ref IMethodMetadata Metadata);
        IDataAlarm[] GetAlarms(ref IMethodMetadata Metadata);
        void GetAlarmsAsync(string FilterCriteria, string ClientID, ref IMethodMetadata Metadata);
        void GetAlarmsAsync(string FilterCriteria, ref IMethodMetadata Metadata);
        void GetAlarmsAsync(ref IMethodMetadata Metadata);

        // Support storage interface section
        bool UseMSSQLDataStore(string ServerInstance, string DatabaseName, string UserID, string Password);
    }
}
