namespace VALTABEX.Interface.Project.Events
{
    /// <summary>
    /// This is not a flags enum. Values 7 and 8 are states in their own right, not bit combinations
    /// of lower states. astUnknown = 0 is also what an unset field of this type holds, so keep it
    /// at 0.
    /// </summary>
    public enum AlarmStateType
    {
        /// <summary>
        /// Unknown
        /// </summary>
        astUnknown = 0,
        /// <summary>
        /// New alarm with respect to condition
        /// </summary>
        astNew = 1,
        /// <summary>
        /// Condition returned to normal
        /// </summary>
        astConditionGone = 2,
        /// <summary>
        /// Alarm acknowledged
        /// </summary>
        astAcknowledged = 3,
        /// <summary>
        /// Alarm suppressed
        /// </summary>
        astSuppressed = 4,
        /// <summary>
        /// Alarm is in a pending state with respect to alert engine
        /// </summary>
        astPending = 5,
        /// <summary>
        /// User has quit the alarm in the alert engine
        /// </summary>
        astQuit = 6,
        /// <summary>
        /// Alarm has returned from suppress state while in acknowledged state
        /// </summary>
        astUnsuppressedAndAcknowledged = 7,
        /// <summary>
        /// Alarm has returned from suppress state and condition
        /// </summary>
        astUnsuppressedAndConditionGone = 8,
        State_Gone = astConditionGone
    }
}
