namespace VALTABEX.Interface.Project.Configuration.Alarm
{
    /// <summary>
    /// Defines an interface to handle  configuration items
    /// </summary>
    public interface IAlarmFilter : IConfigurationBase
    {
        /// <summary>
        /// Regular expressions of OPC Tags of the associated server to filter on
        /// </summary>
        string[] OPCTags { get; set; }

        /// <summary>
        /// Regular expression of the OPC Tagname of the associated server to filter on
        /// </summary>
        string OPCTagName { get; set; }

        /// <summary>
        /// Regular expression of the OPC Description of the associated server to filter on
        /// </summary>
        string OPCDescription { get; set; }

        /// <summary>
        /// The priority of the alarm to filter on
        /// </summary>
        int Priority { get; set; }
    }
}
