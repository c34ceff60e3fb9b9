namespace VALTABEX.Interface.Project.Events
{
    /// <summary>
    /// The SystemEventContext sets flags to mark the context from where any system event is issued.
    /// Flagging the context helps to filter system events for various reports, such as the analytics for specific runtime
    /// aspects.
    /// </summary>
    [System.Flags]
    public enum SystemEventContext
    {
        /// <summary>
        /// Unknown event context
        /// </summary>
        secUnknown = 0,
        /// <summary>
        /// Relates to event logged as a result of inernal, project wideVALTABEX logic
        /// </summary>
        secInternalLogic = 1 << 0,
        /// <summary>
        /// Relates to event logged as a result of external VALTABEX integrations, like BACnet , OPC, etc.
        /// </summary>
        secExternalLogic = 1 << 1,
        /// <summary>
        /// Relates to events logged as a result of an Operator Interface interaction with a project UDE
        /// </summary>
        secUserAction = 1 << 2,
        /// <summary>
        /// Any other data event which falls under a routine change or movement or data
        /// </summary>
        secData = 1 << 3,
        ANY = secUnknown,
    }
}
