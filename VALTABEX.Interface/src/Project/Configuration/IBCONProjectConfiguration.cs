/*
 * Declares a project's configuration as a set of child collections, among them access profiles,
 * operators, alarm devices and servers, data points, message and timer profiles and programs, user
 * records, web sites and instructions. Each one is exposed read-only. SetupChildCollections
 * prepares them for an application role, a server location, a preferred local IP and an
 * impersonation ID. ResetChildCollections is its counterpart.
 */
using VALTABEX.Interface.Project.Configuration.Alarm;
using VALTABEX.Interface.Project.Configuration.Message;
using VALTABEX.Interface.Project.Configuration.Timer;
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Interface.Project.Configuration.User;
using VALTABEX.Interface.Project.Configuration.Web;
using VALTABEX.Interface.Project.Configuration.Data;

namespace VALTABEX.Interface.Project.Configuration
{
    /// <summary>
    /// Defines the configuration part of a VALTABEX project. Access level : FULL
    /// </summary>
    public interface IBCONProjectConfiguration : IConfigurationCore
    {
        #region IBCONProjectConfiguration properties

        /// <summary>
        /// This is a [Flags] value, so several modules can be enabled at once.
        /// </summary>
        FunctionModuleType EnabledFunctionModules { get; set; }

        IAccessProfiles AccessProfiles { get; }
        IOperators AccessManager { get; }
        IAlarmDevices AlarmDevices { get; }
        IAlarmPrograms AlarmHandler { get; }
        IAlarmServers AlarmServer { get; }
        IConfigurationDataPoints DataPoints { get; }
        IMessageProfiles MessageProfiles { get; }
        IMessagePrograms MessagePrograms { get; }
        IExceptionDatePrograms ExceptionDatePrograms { get; }
        ITimerProfiles TimerProfiles { get; }
        ITimerPrograms TimerPrograms { get; }
        IConfigurationUserRecords UserRecords { get; }
        IWebSites WebServer { get; }
        Instructions.IInstructions Instructions { get; }
        #endregion

        #region IBCONProjectConfiguration functions

        /// <summary>
        /// ApplicationRole is a flags value, so one call can serve a combined role such as
        /// bptDataCollector | bptAutomationLogicEngine = 12.
        /// </summary>
        void SetupChildCollections(VALTABEXProjectType ApplicationRole, string ServerLocation, string PreferredLocalIP, string ImpersonationID);
        void ResetChildCollections();

        #endregion

    }
}
