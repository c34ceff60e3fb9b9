namespace VALTABEX.Project.Extensions.Connectivity.Interfaces
{
    /// <summary>
    /// The instance handling connections, retrieving, consistency and management.
    /// </summary>
    public interface IController
    {
        /// <summary>
        /// The run-time indication whether we are expected to live or not.
        /// </summary>
        bool IsStopping { get; }
    }
}
