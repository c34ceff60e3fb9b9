/*
 * Holds the serializable settings of the alarm portal module, namely the static filters and the
 * fixed module name and client entry point, set by the parameterless constructor.
 */
using System;
using VALTABEX.Interface.Static.Filters;

namespace VALTABEX.Project.Extensions.Portal._20_Aem
{
    [Serializable]
    public class ModuleConfiguration : Configuration.AbstractModuleConfiguration
    {
        public AbstractFilter staticFilters { get; set; }


        /// <summary>
        /// Default constructor used in serialization
        /// </summary>
        public ModuleConfiguration()
            : base()
        {
            // Starts as an empty filter link; the second constructor replaces it with the given
            // filters.
            this.staticFilters = new FilterLink();
            this.moduleName = "VALTABEX.Project.Extensions.Portal.Aem";
            this.entryPoint = "de.norretor.aem.Module";
        }
        /// <summary>
        /// Runs the default constructor first, so the module name and entry point stay set.
        /// </summary>
        public ModuleConfiguration(FilterLink staticFilters)
            : this()
        {
            this.staticFilters = staticFilters;
        } // eof constructor
    } // class ModuleConfiguration
} // namespace
