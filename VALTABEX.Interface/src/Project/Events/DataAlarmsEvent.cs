/*
 * Handler signature shared by every alarm collection and alarm history event.
 */
namespace VALTABEX.Interface.Project.Events
{
    public delegate void DataAlarmsEvent(object sender, DataAlarmsEventArgs e);
}
