/*
 * Serializable per-user configuration for this module that defaults its module name and entry
 * point to the values Controller reports and starts with a new FilterLink as its static filter.
 */
namespace VALTABEX.Project.Extensions.Portal._32_MeasurementDataLogging
{
    using VALTABEX.Interface.Static.Filters;
    using VALTABEX.Project.Extensions.Portal.Configuration;
    using System;

    [Serializable]
    public class ModuleConfiguration : AbstractModuleConfiguration
    {
        public ModuleConfiguration()
        {
            this.moduleName = "VALTABEX.Project.Extensions.Portal.MeasurementDataLogging";
            this.entryPoint = "de.norretor.measurementDataLogging.Module";
            this.staticFilters = new FilterLink();
        }

        public AbstractFilter staticFilters
        {
            get;
            set;
        }
    }
}
