/*
 * Lets a portal module report the modules it offers.
 */
using VALTABEX.Interface.Project;

namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public interface IPortalModule
        {
        ModuleInfo[] GetAvailableModules();
        }
    }
