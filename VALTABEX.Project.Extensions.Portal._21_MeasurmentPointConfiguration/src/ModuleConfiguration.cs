/*
 * Defines the portal module's configuration: its module name, the client-side entry point it
 * loads, and a static filter that starts as a new FilterLink and can be replaced through
 * staticFilters.
 */
using System;
using VALTABEX.Project.Extensions.Portal.Configuration;
using VALTABEX.Interface.Static;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Project.Extensions.Portal._21_MeasurmentPointConfiguration
{
    [Serializable]
    public class ModuleConfiguration : AbstractModuleConfiguration
    {
        #region Constructor
        public ModuleConfiguration()
        {
            this.moduleName = "VALTABEX.Project.Extensions.Portal.MeasurmentPointConfiguration";
            this.entryPoint = "de.norretor.measurmentPointConfiguration.Module";
            staticFilters = new FilterLink();
        }
        #endregion

        #region Properties
        public AbstractFilter staticFilters { get; set; }
        #endregion
    }
}
