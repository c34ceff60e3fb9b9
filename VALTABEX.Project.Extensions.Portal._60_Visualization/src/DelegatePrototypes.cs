/*
 * Declares a delegate type that takes an operator and returns an array of visualization access
 * entries.
 */
using VALTABEX.Interface.Project.Configuration.Access;
using VALTABEX.Project.Extensions.Portal._60_Visualization.Logic;

namespace VALTABEX.Project.Extensions.Portal._60_Visualization
{
    public delegate ViConfig[] ReadValtabexViAccessRights(IOperator operatorObj);
}
