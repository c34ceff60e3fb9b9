/*
 * Configuration type for this module; its constructor starts moduleName and entryPoint as empty
 * strings.
 */
using System;

namespace VALTABEX.Project.Extensions.Portal._999_AppCenter
{
    [Serializable]
    public class ModuleConfiguration: Portal.Configuration.AbstractModuleConfiguration
    {
        public ModuleConfiguration()
            : base()
        {
            this.moduleName = "";
            this.entryPoint = "";
        }
    }
}
