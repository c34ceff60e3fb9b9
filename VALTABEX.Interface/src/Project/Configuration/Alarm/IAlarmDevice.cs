using VALTABEX.Interface.Project.Events.Alarm;

namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Values are fixed numbers, so adtUnknown must stay 0 as the default for an unset device; new
    /// kinds go at the end to keep stored values valid.
    /// </summary>
    public enum AlarmDeviceType
    {
        adtUnknown = 0,
        adtBlackBerry,
        adtWindowsMobile,
        adtDesktopClient,
        adtMailReceiver,
        adtAmazonSQS,
        adtiPhone,
        BlackBerry = adtBlackBerry, MailReceiver = adtMailReceiver,
    }

    public interface IAlarmDevice : IConfigurationBase
    {
        /// <summary>
        /// Get-only: the kind of device is fixed by the implementing class, not set from
        /// configuration.
        /// </summary>
        AlarmDeviceType DeviceType { get; }
        IAlarmFilter Filter { get; set; }
        /// <summary>
        /// A remote AlarmServer has transmitted an alarm that is to be packed to the attached device
        /// </summary>
        /// <param name="NewAlarm">The newly received alarm that is to be queued</param>
        /// <param name="HostingServer">The server that called this</param>
        bool HandleAlarmEvent(IDataAlarm NewAlarm, IAlarmServer HostingServer);
        /// <summary>
        /// A remote AlarmServer has transmitted an alarm that is to be packed to the attached device
        /// </summary>
        /// <param name="NewAlarm">The newly received alarm that is to be queued</param>
        /// <param name="HostingProject">The \ref IBCONProject environement that the alarm came from</param>
        bool HandleAlarmEvent(IDataAlarm NewAlarm, IBCONProject HostingProject);

        /// <summary>
        /// A remote AlarmServer has transmitted an alarm that is to be packed to the attached device
        /// </summary>
        /// <param name="NewAlarm">The newly received alarm that is to be queued</param>
        bool HandleAlarmEvent(IDataAlarm NewAlarm);
    }
}
