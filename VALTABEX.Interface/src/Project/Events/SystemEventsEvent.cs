/*
 * Handler signature shared by every system-event collection and history event.
 */
namespace VALTABEX.Interface.Project.Events
{
    public delegate void SystemEventsEvent(object sender, SystemEventsEventArgs e);
}
