/*
 * Declares a project. It holds the server location, role and state, the configuration, data,
 * events and extensions parts, start-up files, system setting arrays, mail server settings, and
 * the IBCONProjects collection that hosts it.
 */
using VALTABEX.Interface.Project.Settings;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// Defines the meta- and supporting information for a serialized VALTABEX project. Access level : FULL
    /// </summary>
    public interface IBCONProject : IProjectBase, IRevisionable
    {
        #region IBCONProject properties

        IMethodError MethodError { get; set; }
        string ServerLocation { get; set; }
        string Description { get; set; }


        Configuration.IBCONProjectConfiguration Configuration { get; }
        Data.IBCONProjectData Data
        {
            get;
        }
        Events.IBCONProjectEvents Events
        {
            get;
        }
        Extensions.IBCONExtensions Extensions { get; }

        /// <summary>
        /// May hold several VALTABEXProjectType flags at once.
        /// </summary>
        VALTABEXProjectType ApplicationRole { get; set; }
        /// <summary>
        /// ProjectStateType mixes states such as pstRunning with requests such as
        /// pstStopCommunication and pstRefreshLiveDataPoints.
        /// </summary>
        ProjectStateType ProjectState { get; set; }

        bool AutoStart { get; set; }
        string AlarmFile { get; set; }
        string LogFile { get; set; }
        string StartVI { get; set; }
        string OPCFile { get; set; }
        string SystemHelp { get; set; }
        int OperationTime { get; set; }



        /// <summary>
        /// Setting arrays split by type (string, bool, double) plus task names; this interface
        /// fixes neither their lengths nor what each index means.
        /// </summary>
        string[] SysString { get; set; }
        bool[] SysBool { get; set; }
        double[] SysNum { get; set; }
        string[] AvailTask { get; set; }

        bool[] SystemPrograms { get; set; }
        string[] ProgramPaths { get; set; }




        IMailServerSetting[] MailServerSettings { get; set; }

        /// <summary>
        /// This points back to the owning collection, so a project and its IBCONProjects each hold
        /// a reference to the other.
        /// </summary>
        IBCONProjects HostingCollection { get; set; }
        #endregion
    }
}
