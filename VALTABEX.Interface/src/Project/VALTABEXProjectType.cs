using System;

namespace VALTABEX.Interface.Project
{
    /// <summary>
    /// Flags enum: each role is its own bit, so one project can hold several roles, e.g. collector
    /// plus logic engine gives 4 | 8 = 12.
    /// </summary>
    [Flags]
	public enum VALTABEXProjectType : int
	{
		/// <summary>
		/// No assigned application role; default for all
		/// </summary>
		bptUndefined			= 0,
		/// <summary>
		/// Provides OPC data access to workers
		/// </summary>
		bptDataAccessServer		= 1,
        /// <summary>
        /// Any new role must take the next free power of two (256) so it does not overlap the
        /// existing bits.
        /// </summary>
        bptDataAccessClient = 2,
        /// <summary>
        /// Serves as Primary Data Handler host, incl. Access Managers.
        /// </summary>
        bptDataCollector = 4,
		/// <summary>
		/// Provides automation tools (timer, message handling, alarms)
		/// </summary>
		bptAutomationLogicEngine	= 8,
		/// <summary>
		/// Provides basic human machine interface
		/// </summary>
		bptVisualizationGUI			= 16,
        /// <summary>
        /// Provides historical data to workers
        /// </summary>
        bptInformationBroker = 32,
		/// <summary>
		/// Mirrors a data vault for a master collector
		/// </summary>
		bptFallbackSystem		= 64,
		/// <summary>
		/// Provides Backup client-availability service for Data Access Servers
		/// </summary>
        bptClientProbingServer = 128,
        Server = bptDataAccessServer, ProjectServer = bptDataAccessServer, WCFServer = bptDataAccessServer,
        Client = bptDataAccessClient, Backup = bptFallbackSystem, ClientApplication = bptClientProbingServer,
    }
}
