/*
 * Declares one access rule. Its target is an explicit object, a Type or a string descriptor, and
 * it has separate read and write levels and an AccessPermissionType.
 */
using System;

namespace VALTABEX.Interface.Project.Configuration.Access
{
    public interface IAccessMapping : IConfigurationBase
    {
        #region IAccessMapping properties

        object ExplicitObject { get; set; }
        Type ObjectType { get; set; }
        string[] ObjectDescriptor { get; set; }
        int AccessLevelRead { get; set; }
        int AccessLevelWrite { get; set; }
        AccessPermissionType AccessPermission { get; set; }
        #endregion
    }
}
