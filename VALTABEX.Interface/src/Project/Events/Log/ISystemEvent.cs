namespace VALTABEX.Interface.Project.Events.Log
{
    /// <summary>
    /// This interface defines the system event.
    /// </summary>
    public interface ISystemEvent : IEventBase
    {
        
        /// <summary>
        /// Gets or sets a value indicating whether to exclude this event from being logged.
        /// </summary>
        /// <value>
        ///   <c>true</c> if excluded from being logged; otherwise, <c>false</c>.
        /// </value>
        bool NoLogging { get; set; }
        /// <summary>
        /// This is a flags value, so contexts combine. For example, secExternalLogic | secData = 2
        /// | 8 = 10. Test bits with a mask. HasFlag(secUnknown) is true for any value, so test for
        /// 0 with equality.
        /// </summary>
        SystemEventContext EventContext { get; set; }
        /// <summary>
        /// Gets the time the system event was created (UTC).
        /// </summary>
        System.DateTime CreationTime { get; }
        /// <summary>
        /// Gets or sets the system event reference.
        /// </summary>
        /// <value>
        /// The system event reference.
        /// </value>
        string Reference { get; set; }
        /// <summary>
        /// Gets or sets the source identifier of the system event.
        /// </summary>
        /// <value>
        /// The source identifier of the system event.
        /// </value>
        string SourceID { get; set; }
        /// <summary>
        /// Gets or sets the type of the source.
        /// </summary>
        /// <value>
        /// The type of the source.
        /// </value>
        string SourceDetail { get; set; }
        /// <summary>
        /// Gets or sets the operator identifier of the system event.
        /// </summary>
        /// <value>
        /// The operator identifier of the system event.
        /// </value>
        string OperatorID { get; set; }
        /// <summary>
        /// Gets or sets the type of the operator.
        /// </summary>
        /// <value>
        /// The type of the operator.
        /// </value>
        string OperatorDetail { get; set; }

        string AEMmetrics { get; set; }
    }
}
