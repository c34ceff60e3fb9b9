/*
 * Declares the collection of alarm devices and its operations to add, delete, edit, get, release,
 * update and clear them. Each operation comes in overloads with and without a trailing ClientID
 * string, and each of the eight operation groups has its own AlarmDevicesEvent declared beside it.
 */
namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Defines an interface to handle configuration item array 
    /// </summary>
    public interface IAlarmDevices : IConfigurationCollection<IAlarmDevice>
    {
        // Declaration of events
        event AlarmDevicesEvent OnAddDevice;
        event AlarmDevicesEvent OnDeleteDevice;
        event AlarmDevicesEvent OnEditDevice;
        event AlarmDevicesEvent OnGetDevice;
        event AlarmDevicesEvent OnGetDevices;
        event AlarmDevicesEvent OnReleaseDevice;
        event AlarmDevicesEvent OnUpdateDevice;
        event AlarmDevicesEvent OnClearDevices;

        IAlarmDevice AddDevice(IAlarmDevice NewDevice, string ClientID);
        IAlarmDevice AddDevice(IAlarmDevice NewDevice);
        IAlarmDevice DeleteDevice(string ID, string ClientID);
        IAlarmDevice DeleteDevice(string ID);
        /// <summary>
        /// EditDevice can also take an EditOperationType, which lets the caller state the intended
        /// operation; the two shorter overloads leave it unstated.
        /// </summary>
        IAlarmDevice EditDevice(string ID, EditOperationType IntendedOperation, string ClientID);
        IAlarmDevice EditDevice(string ID, EditOperationType IntendedOperation);
        IAlarmDevice EditDevice(string ID, string ClientID);
        IAlarmDevice EditDevice(string ID);
        IAlarmDevice GetDevice(string ID, string ClientID);
        IAlarmDevice GetDevice(string ID);
        IAlarmDevice[] GetDevices(string ClientID);
        IAlarmDevice[] GetDevices();
        IAlarmDevice ReleaseDevice(string ID, string ClientID);
        IAlarmDevice ReleaseDevice(string ID);
        IAlarmDevice UpdateDevice(IAlarmDevice ModifiedDevice, string ClientID);
        IAlarmDevice UpdateDevice(IAlarmDevice ModifiedDevice);
        /// <summary>
        /// Clearing returns an array of devices, and the ClearanceBehaviourType overloads let the
        /// caller choose the clearing behaviour.
        /// </summary>
        IAlarmDevice[] ClearDevices(ClearanceBehaviourType ClearanceBehaviour, string ClientID);
        IAlarmDevice[] ClearDevices(ClearanceBehaviourType ClearanceBehaviour);
        IAlarmDevice[] ClearDevices(string ClientID);
        IAlarmDevice[] ClearDevices();
    }
}
