/*
 * Defines the three access levels and a pair that links a visualization name to one of those
 * levels. The access checks in the visualization logic use the profile's own access-right type,
 * not this enum.
 */
using VALTABEX.Project.Extensions.Portal._00_Core.Helper;
using VALTABEX.Project.Extensions.Portal._00_Core.ClassExtensions;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization.Logic
{
    using VALTABEX.Interface.Project;
    using VALTABEX.Interface.Project.Configuration.Access;
    using ExtDirectStack.Attributes;
    using ExtDirectStack.Invoker;

    /// <summary>
    /// The members run from most to least permissive. FullAccess is the zero value, so a default
    /// ViAccessRight, or an unset AccessRight in a new ViConfig, means FullAccess.
    /// </summary>
    public enum ViAccessRight
    {
        FullAccess,
        ReadOnly,
        NoAccess
    }

    /**
     * Use this struct to store information about the access to a visualization.
     * */
    public struct ViConfig
    {
        public string ViName;
        public ViAccessRight AccessRight;
    }
}
