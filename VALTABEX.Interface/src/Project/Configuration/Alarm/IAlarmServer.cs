/*
 * Defines server run states and the alarm server item: hosting project, devices, WAN and LAN
 * endpoints, virtual path, client limit, state and default language.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    public enum ServerStateType
    {
        sstUnknown = 0,
        sstHalted,
        sstRunning,
        sstClosing,
        sstFailover,
        /// <summary>
        /// These are aliases: Started equals sstRunning (2) and Stopped equals sstHalted (1).
        /// </summary>
        Started = sstRunning, Stopped = sstHalted,
    }

    public interface IAlarmServer : IConfigurationBase
    {
        event AlarmServerEvent OnHandleAlarmEvent;
        IBCONProject HostingProject { get; set; }
        string[] Devices { get; set; }
        string WANLocation { get; set; }
        int WANPort { get; set; }
        string LANLocation { get; set; }
        int LANPort { get; set; }
        string VirtualPath { get; set; }
        int MaximumClientCount { get; set; }
        ServerStateType ServerState { get; set; }
        string DefaultLanguage { get; set; }
    }
}
