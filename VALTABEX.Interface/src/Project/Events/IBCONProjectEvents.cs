/*
 * Groups a project's alarm and system-event collections behind read-only properties, with calls to
 * set up and reset those child collections.
 */
using B = VALTABEX.Interface.Project.Events.Alarm;
using L = VALTABEX.Interface.Project.Events.Log;

namespace VALTABEX.Interface.Project.Events
{
    public interface IBCONProjectEvents : IEventCore
    {
        B.IDataAlarms DataAlarms { get; }
        L.ISystemEvents SystemEvents { get; }

        void SetupChildCollections(VALTABEXProjectType ApplicationRole, string ServerLocation, string PreferredLocalIP, string ImpersonationID);
        void ResetChildCollections();
    }
}
