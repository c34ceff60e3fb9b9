namespace VALTABEX.Project.Extensions.Portal._60_Visualization
{
    using VALTABEX.Interface.Project;
    using VALTABEX.Project.Extensions.Portal.Configuration;
    using ExtDirectStack.Attributes;

    /// <summary>
    /// Class ModuleConfiguration.
    /// </summary>
    public class ModuleConfiguration : AbstractModuleConfiguration
    {
    }
}
