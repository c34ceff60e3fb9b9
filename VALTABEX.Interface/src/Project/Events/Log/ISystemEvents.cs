/*
 * Declares the live system-event collection. It has add, delete, edit, get, release, update and
 * clear calls, each with and without a ClientID and each with a SystemEventsEvent of matching
 * name, plus a History collection. Unlike IDataAlarms, it has no multi-item add, delete or update
 * calls and no raw string-array requests.
 */
namespace VALTABEX.Interface.Project.Events.Log
{
    public interface ISystemEvents : IEventCollection<ISystemEvent>
    {
        ISystemEventsHistory History { get; }

        // Additional SystemEvents section

        event SystemEventsEvent OnAddEvent;
        event SystemEventsEvent OnDeleteEvent;
        event SystemEventsEvent OnEditEvent;
        event SystemEventsEvent OnGetEvent;
        event SystemEventsEvent OnGetEvents;
        event SystemEventsEvent OnReleaseEvent;
        event SystemEventsEvent OnUpdateEvent;

        event SystemEventsEvent OnClearEvents;

        ISystemEvent AddEvent(ISystemEvent NewEvent, string ClientID);
        ISystemEvent AddEvent(ISystemEvent NewEvent);
        ISystemEvent DeleteEvent(string ID, string ClientID);
        ISystemEvent DeleteEvent(string ID);
        /// <summary>
        /// EditEvent can take an EditOperationType, the same type that
        /// IEventEditState.ApplyStateChange receives.
        /// </summary>
        ISystemEvent EditEvent(string ID, EditOperationType IntendedOperation, string ClientID);
        ISystemEvent EditEvent(string ID, EditOperationType IntendedOperation);
        ISystemEvent EditEvent(string ID, string ClientID);
        ISystemEvent EditEvent(string ID);
        ISystemEvent GetEvent(string ID, string ClientID);
        ISystemEvent GetEvent(string ID);
        ISystemEvent[] GetEvents(string ClientID);
        ISystemEvent[] GetEvents();
        ISystemEvent ReleaseEvent(string ID, string ClientID);
        ISystemEvent ReleaseEvent(string ID);
        ISystemEvent UpdateEvent(ISystemEvent ModifiedEvent, string ClientID);
        ISystemEvent UpdateEvent(ISystemEvent ModifiedEvent);
        /// <summary>
        /// The behaviour and the ClientID can each be left out, which gives four ClearEvents
        /// overloads.
        /// </summary>
        ISystemEvent[] ClearEvents(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        ISystemEvent[] ClearEvents(ClearanceBehaviourType ClearanceBehaviour);
        ISystemEvent[] ClearEvents(string ClientID);
        ISystemEvent[] ClearEvents();
    }
}
