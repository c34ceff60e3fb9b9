namespace VALTABEX.Interface.Project.Configuration.Access
{
    /// <summary>
    /// Defines an access profile incl. all access mappings
    /// </summary>
    public interface IAccessProfile : IConfigurationBase
    {
        #region IAccessProfile properties

        /// <summary>
        /// Timeout takes effect only when TimeoutActive is set.
        /// </summary>
        IAccessMapping[] AccessMappings { get; set; }
        int Timeout { get; set; }
        bool TimeoutActive { get; set; }
        /// <summary>
        /// Index of the profile in the older legacy layout.
        /// </summary>
        int LegacyIndex { get; set; }
        #endregion
    }
}
