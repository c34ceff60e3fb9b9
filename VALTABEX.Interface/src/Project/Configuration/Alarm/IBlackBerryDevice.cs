/*
 * Extends an alarm device with an e-mail address, a PIN, and an MDS host and port.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    public interface IBlackBerryDevice : IAlarmDevice
    {
        string Email { get; set; }
        string PIN { get; set; }
        string MDSLocation { get; set; }
        int MDSPort { get; set; }
    }
}
