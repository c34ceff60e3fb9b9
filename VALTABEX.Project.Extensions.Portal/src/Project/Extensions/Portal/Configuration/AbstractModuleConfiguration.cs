/*
 * Serializable base type for module configuration, carrying a module name, an entry point and an
 * active flag as settable properties.
 */
using System;

namespace VALTABEX.Project.Extensions.Portal.Configuration
{
    [Serializable]
    public abstract class AbstractModuleConfiguration
    {
        public AbstractModuleConfiguration()
        { }

        public string moduleName { get; set; }

        public string entryPoint { get; set; }

        public bool active { get; set; }
    }
}
