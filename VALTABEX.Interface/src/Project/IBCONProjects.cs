/*
 * Declares the collection of projects. Generic calls add, delete, lock, get, release and clear
 * projects, and project-only calls initialize, re-initialize, terminate, change state and update
 * properties. Initialization exists in synchronous and Async forms and takes the project's server
 * location, configuration store, role and client limit. Most calls have an event of the same name,
 * and LocalApplicationRole reports the local role.
 */
using VALTABEX.Interface.Internal.Communication;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// Serves as a repository for multiple VALTABEX projects.
    /// IProjects method notes:
    /// 1.) All methods have an synchronous interface in order to perform elementary operations in a synchronized fashion.
    /// 2.) When Methods are invoked to an remote collection by any kind of worker project, they have to be
    ///     routed via its stub to the serving host, thus automatically becoming asynchronous.
    /// </summary>
    public interface IBCONProjects : IProjectCollection<IBCONProject>, ICommunicationInformation
    {
        #region IBCONProjects properties

        #endregion

		#region IBCONProjects events

		event VALTABEXProjectsEvent OnAddProject;
		event VALTABEXProjectsEvent OnDeleteProject;
		event VALTABEXProjectsEvent OnEditProject;
		event VALTABEXProjectsEvent OnGetProject;
		event VALTABEXProjectsEvent OnGetProjects;
		event VALTABEXProjectsEvent OnReleaseProject;
		event VALTABEXProjectsEvent OnClearProjects;

		event VALTABEXProjectsEvent OnInitializeProject;
		event VALTABEXProjectsEvent OnTerminateProject;
		event VALTABEXProjectsEvent OnSetProjectState;
		event VALTABEXProjectsEvent OnUpdateProjectProperties;
        event VALTABEXProjectsEvent OnGlobalUpdateItems;

		#endregion

        #region IBCONProjects functions

        /// <summary>
        /// The combined VALTABEXProjectType flags of the local application.
        /// </summary>
        VALTABEXProjectType LocalApplicationRole { get; }

        #region Inherited collection manipulators

		/// <summary>
		/// Unlike IAccessProfiles, these calls take no ClientID; only one GetProjects overload and
		/// one ClearProjects overload do.
		/// </summary>
		IBCONProject AddProject(IBCONProject NewProject);
		IBCONProject DeleteProject(string ID);
		/// <summary>
		/// The intended EditOperationType is named here; the one-argument form leaves the choice to
		/// the implementation.
		/// </summary>
		IBCONProject EditProject(string ID, EditOperationType IntendedOperation);
        IBCONProject EditProject(string ID);
		IBCONProject GetProject(string ID);
		IBCONProject[] GetProjects(string ClientID);
        IBCONProject[] GetProjects();
		IBCONProject ReleaseProject(string ID);
		/// <summary>
		/// ClearanceBehaviourType chooses between clearing everything with a lock check and keeping
		/// the items other clients have locked.
		/// </summary>
		IBCONProject[] ClearProjects(ClearanceBehaviourType ClearanceBehaviour);
		IBCONProject[] ClearProjects(string ClientID);
		IBCONProject[] ClearProjects();

		#endregion
		
		#region VALTABEXProjects exclusive manipulators

		/// <summary>
		/// This adds PreferredLocalIP to the five-argument form; ApplicationRole can combine flags,
		/// for example bptDataCollector | bptFallbackSystem = 68.
		/// </summary>
		IBCONProject InitializeProject(string ID, string ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, string PreferredLocalIP);
		IBCONProject InitializeProject(string ID, string ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount);
		/// <summary>
		/// The Async forms return void, so the caller gets no IBCONProject back from them.
		/// </summary>
		void InitializeProjectAsync(string ID, string ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, string PreferredLocalIP);
		void InitializeProjectAsync(string ID, string ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount);
        /// <summary>
        /// Takes only a new server location and names no project ID.
        /// </summary>
        void ReInitializeProjectAsync(string NewServerLocation);

		/// <summary>
		/// The fullest overload adds a ClientID and a ref IMethodMetadata; because the parameter is
		/// ref, the implementation can replace the caller's metadata object.
		/// </summary>
		IBCONProject InitializeProject(string ID, string ServerLocation, string ConfigurationStore, VALTABEXProjectType ApplicationRole, int MaximumClientCount, string PreferredLocalIP, string ClientID, ref IMethodMetadata Metadata);
        /// <summary>
        /// SaveProject controls saving on termination; the one-argument form leaves it to the
        /// implementation.
        /// </summary>
        IBCONProject TerminateProject(string ID, bool SaveProject);
        IBCONProject TerminateProject(string ID);

		IBCONProject SetProjectState(string ID, ProjectStateType ProjectState);
        /// <summary>
        /// Adds a ClearAlarms flag; the two-argument form leaves it out.
        /// </summary>
        IBCONProject SetProjectState(string ID, ProjectStateType ProjectState, bool ClearAlarms);

		/// <summary>
		/// Sets many project properties in one call, with each argument named like an IBCONProject
		/// property; the second overload drops ClientID.
		/// </summary>
		IBCONProject UpdateProjectProperties	(
			string ID, string Name, string Description, bool AutoStart,
			bool[] SysBool, string[] SysString, bool[] SystemPrograms,
			string OPCFile, string StartVI, double[] SysNum,
			string LogFile, string AlarmFile, string[] ProgramPaths,
			string ClientID);

		IBCONProject UpdateProjectProperties	(
			string ID, string Name, string Description, bool AutoStart,
			bool[] SysBool, string[] SysString, bool[] SystemPrograms,
			string OPCFile, string StartVI, double[] SysNum,
			string LogFile, string AlarmFile, string[] ProgramPaths);


		#endregion

		#endregion
	}
}
