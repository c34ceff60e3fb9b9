/*
 * System-event history that only adds and reads events, with reads optionally filtered by a
 * criteria string. Besides a database store, it can be pointed at a log file.
 */
namespace VALTABEX.Interface.Project.Events.Log
{
    public interface ISystemEventsHistory : IEventCollection<ISystemEvent>
    {
        // Local data store
        string DataStore { get; set; }

        // The SystemEventsHistory-specific type of relay event
        event SystemEventsEvent OnAddEvent;
        event SystemEventsEvent OnGetEvents;

        ISystemEvent AddEvent(ISystemEvent NewEvent, string ClientID);
        ISystemEvent AddEvent(ISystemEvent NewEvent);

        ISystemEvent[] GetEvents(string FilterCriteria, string ClientID);
        ISystemEvent[] GetEvents(string FilterCriteria);
        ISystemEvent[] GetEvents();

        // Support storage interface section
        bool UseMSSQLDataStore(string ServerInstance, string DatabaseName, string UserID, string Password);
        /// <summary>
        /// UseLogFile takes the column headers and returns a string; LogFileFullName holds the
        /// file's full name.
        /// </summary>
        string UseLogFile(string[] ColumnHeaders);
        string LogFileFullName { get; set; }
    }
}
