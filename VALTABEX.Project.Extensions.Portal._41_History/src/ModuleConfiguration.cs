/*
 * Holds the History portal module's settings: the module name, the client entry point and a static
 * filter that the constructor sets to a new FilterLink.
 */
using System;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Project.Extensions.Portal._41_History
{
    [Serializable]
    public class ModuleConfiguration : AbstractModuleConfiguration
    {
        public ModuleConfiguration()
        {
            moduleName = "VALTABEX.Project.Extensions.Portal.History";
            entryPoint = "de.norretor.history.Module";

            staticFilters = new FilterLink();
        }

        public VALTABEX.Interface.Static.Filters.AbstractFilter staticFilters { get; set; }

    }

}
