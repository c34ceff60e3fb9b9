/*
 * Pairs a module name with its entry point; both stay settable after construction.
 */
namespace VALTABEX.Project.Extensions.Portal
    {
    public class ModuleInfo
        {
        public ModuleInfo(string moduleName, string entryPoint)
            {
            Name = moduleName;
            EntryPoint = entryPoint;
            }
        public string Name { get; set; }
        public string EntryPoint { get; set; }
        }
    }
