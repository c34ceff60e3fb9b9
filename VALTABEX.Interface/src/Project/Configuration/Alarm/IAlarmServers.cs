/*
 * Declares the collection of alarm servers, with the add, delete, edit, get, release, update and
 * clear operations of the other configuration collections plus InitializeServer and
 * SetServerState. Each operation has an overload with a trailing ClientID string and one without,
 * and each of the ten operation groups has an AlarmServersEvent.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Defines an interface to handle configuration item array 
    /// </summary>
    public interface IAlarmServers : IConfigurationCollection<IAlarmServer>
    {
        // Declaration of events
        event AlarmServersEvent OnAddServer;
        event AlarmServersEvent OnDeleteServer;
        event AlarmServersEvent OnEditServer;
        event AlarmServersEvent OnGetServer;
        event AlarmServersEvent OnGetServers;
        event AlarmServersEvent OnReleaseServer;
        event AlarmServersEvent OnUpdateServer;
        event AlarmServersEvent OnClearServers;
        event AlarmServersEvent OnInitializeServer;
        event AlarmServersEvent OnSetServerState;

        IAlarmServer AddServer(IAlarmServer NewServer, string ClientID);
        IAlarmServer AddServer(IAlarmServer NewServer);
        IAlarmServer DeleteServer(string ID, string ClientID);
        IAlarmServer DeleteServer(string ID);
        IAlarmServer EditServer(string ID, EditOperationType IntendedOperation, string ClientID);
        IAlarmServer EditServer(string ID, EditOperationType IntendedOperation);
        IAlarmServer EditServer(string ID, string ClientID);
        IAlarmServer EditServer(string ID);
        IAlarmServer GetServer(string ID, string ClientID);
        IAlarmServer GetServer(string ID);
        IAlarmServer[] GetServers(string ClientID);
        IAlarmServer[] GetServers();
        IAlarmServer ReleaseServer(string ID, string ClientID);
        IAlarmServer ReleaseServer(string ID);
        IAlarmServer UpdateServer(IAlarmServer ModifiedServer, string ClientID);
        IAlarmServer UpdateServer(IAlarmServer ModifiedServer);
        IAlarmServer[] ClearServers(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IAlarmServer[] ClearServers(ClearanceBehaviourType ClearanceBehaviour);
        IAlarmServer[] ClearServers(string ClientID);
        IAlarmServer[] ClearServers();
        /// <summary>
        /// InitializeServer takes the server ID, its hosting project, LAN and WAN host and port,
        /// and the client limit in one call, matching the IAlarmServer properties of the same
        /// names, and returns the server item.
        /// </summary>
        IAlarmServer InitializeServer(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount, string ClientID);
        IAlarmServer InitializeServer(string ID, IBCONProject HostingProject, string LANLocation, int LANPort, string WANLocation, int WANPort, int MaximumClientCount);
        /// <summary>
        /// SetServerState needs a Context string as well as the new ServerStateType value, and
        /// returns the server item.
        /// </summary>
        IAlarmServer SetServerState(string ID, ServerStateType ServerState, string Context, string ClientID);
        IAlarmServer SetServerState(string ID, ServerStateType ServerState, string Context);
    }
}
