namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// EvaluationWithTimeout is 0, so it is the value of an unset field.
  /// </summary>
  public enum DriverRegistrationState {
    EvaluationWithTimeout,
    EvaluationForNumberOfDays,
    FullyRegisteredVersion,
    /// <summary>
    /// Before the registration was handled.
    /// </summary>
    Initialize = -1
  }
}
