/*
 * Controller contract for registering docked extensions and listing modules and docked
 * controllers.
 */
namespace VALTABEX.Project.Extensions.Portal.Interfaces
    {
    public interface IMasterController
        {
        void Register(IDockableExtension dockableExtension);
        ModuleInfo[] AvailableModules {get;}
        IDockableController[] DockedExtensionControllers {get;}
        }
    }
