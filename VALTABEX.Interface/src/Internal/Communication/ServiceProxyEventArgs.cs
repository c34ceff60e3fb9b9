/*
 * Event data pairing a server notification kind with a detail string, each keeping its default
 * when not given, and stamped with the UTC creation time.
 */
namespace VALTABEX.Interface.Internal.Communication
{
    using System;

    public class ServiceProxyEventArgs : EventArgs
    {
        /// <summary>
        /// Stays sntUnknown when the parameterless or Detail-only constructor is used.
        /// </summary>
        public readonly ServerNotificationType ServerNotification = ServerNotificationType.sntUnknown;
        public readonly String Detail = String.Empty;
        public readonly DateTime EventTime = DateTime.UtcNow;

        public ServiceProxyEventArgs()
        {
        }

        public ServiceProxyEventArgs(String Detail)
        {
            this.Detail = Detail;
        }

        public ServiceProxyEventArgs(ServerNotificationType ServerNotification)
        {
            this.ServerNotification = ServerNotification;
        }

        public ServiceProxyEventArgs(ServerNotificationType ServerNotification, String Detail)
        {
            this.ServerNotification = ServerNotification;
            this.Detail = Detail;
        }
    }
}
