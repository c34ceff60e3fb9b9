using System;

using VALTABEX.Interface.Static;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// Data returned as part of project event.<br />
    /// </summary>
    public class VALTABEXProjectsEventArgs : EventArgs
    {
        /// <summary>
        /// If the event concerns a single GALVINOR project. Will be null if Projects returned. <br />
        /// <see cref="VALTABEX.Interface.Project.IBCONProject"/>
        /// </summary>
        public readonly IBCONProject Project;

        /// <summary>
        /// If the event concerns several GALVINOR projects. Will be null if Project returned. <br />
        /// <see cref="VALTABEX.Interface.Project.IBCONProject"/>
        /// </summary>
        public readonly IBCONProject[] Projects;
        /// <summary>
        /// -1= Project is null.<br />
        /// 1= Project is not null.<br />
        /// <see cref="VALTABEX.Interface.Project.IBCONProject"/>
        /// </summary>
        public readonly Int32 ProjectResult = -1;
        /// <summary>
        /// -1= Projects is null.<br />
        /// >=0 = Length of Projects.<br />
        /// <see cref="VALTABEX.Interface.Project.IBCONProject"/>
        /// </summary>
        public readonly Int32 ProjectsResult = -1;
        /// <summary>
        /// This time tells when the event was defined. To measure true event time, read the EventTime on method result instead.<br />
        /// </summary>
        public readonly DateTime EventTime = DateTime.UtcNow;

        /// <summary>
        /// Gives method information in event
        /// </summary>
        public readonly IMethodMetadata Metadata = new MethodMetadata();

        /// <summary>
        /// Default object
        /// </summary>
        public VALTABEXProjectsEventArgs()
        { }
        /// <summary>
        /// Projects stays null and ProjectsResult stays -1; ProjectResult becomes 1 only when
        /// Project is non-null.
        /// </summary>
        public VALTABEXProjectsEventArgs(IBCONProject Project)
        {
            this.Project = Project;
            if (Project != null)
                this.ProjectResult = 1;
        }
        /// <summary>
        /// The chained constructor sets Project and ProjectResult first. Metadata is then
        /// overwritten, even with null, which replaces the default instance.
        /// </summary>
        public VALTABEXProjectsEventArgs(IBCONProject Project, IMethodMetadata Metadata)
            : this(Project)
        {

            this.Metadata = Metadata;
        }

        /// <summary>
        /// An empty array sets ProjectsResult to 0 and null leaves it at -1. The single-project
        /// fields are left at their defaults.
        /// </summary>
        public VALTABEXProjectsEventArgs(IBCONProject[] Projects)
        {
            this.Projects = Projects;
            if (Projects != null)
                this.ProjectsResult = Projects.Length;
        }

        /// <summary>
        /// As with the single-project overload, a null Metadata here replaces the default
        /// MethodMetadata.
        /// </summary>
        public VALTABEXProjectsEventArgs(IBCONProject[] Projects, IMethodMetadata Metadata)
            : this(Projects)
        {

            this.Metadata = Metadata;
        }
    }
}
