/*
 * Event handler signature pairing a sender object with EventsEventArgs.
 */
namespace VALTABEX.Interface.Project.Events
{
    public delegate void EventsEvent(object sender, EventsEventArgs e);
}
