/*
 * Declares the server-side stub that tracks its clients and pushes function results and property
 * changes to them, either by broadcast, by queued broadcast or by multicast. It shares its
 * addressing, queue name and timeout properties with IServiceProxy. It also has limits for client
 * count, client idle time and result array split size, and a switch to disable or enable client
 * handling.
 */
using System;

namespace VALTABEX.Interface.Internal.Communication
{
	public interface IServiceStub : ICommunicationCore
	{
        #region IServiceStub properties

        Exception LastException { get; }
        string LocalQueuename { get; set; }
        string MulticastAddress { get; set; }
        object HostCollection { get; set; }
        double MessageTimeout { get; set; }
        string[] ClientsInfo { get; }
        IMSMQClientCollection ServiceClients { get; }
        bool PreventNullBroadcasts { get; set; }

        #endregion

        #region IServiceStub functions

        bool BroadcastFunctionResult(string FunctionName, object FunctionResult);
        /// <summary>
        /// This overload takes an IServiceCommand that is already built, so the name, result and
        /// flags come from that command instead of from separate arguments.
        /// </summary>
        bool BroadcastFunctionResult(IServiceCommand BroadcastCommand);
        void BroadcastFunctionResultQueued(string FunctionName, object FunctionResult);
        bool MulticastFunctionResult(string FunctionName, object FunctionResult);
        bool BroadcastPropertyChange(string PropertyName, object PropertyValue);
        bool RequestClientReconnect(string[] ServerAndClients);

        /// <summary>
        /// Gets the IP.
        /// </summary>
        /// <value>The IP.</value>
        string LocalIP { get; }
        string PreferredLocalIP { get; set; }
        string LocalHostName { get; }
        bool UseHashedAddressing { get; set; }
        void DisableClientHandling();
        bool EnableClientHandling(bool PurgeQueue);
        /// <summary>
        /// The parameterless overload omits PurgeQueue, so the implementation picks the value;
        /// DisableClientHandling is the opposite call.
        /// </summary>
        bool EnableClientHandling();

        int ResultArraySplitSize { get; set; }
        int MaximumClientCount { get; set; }
        int ClientsIdleTime { get; set; }
        #endregion

	}
}
