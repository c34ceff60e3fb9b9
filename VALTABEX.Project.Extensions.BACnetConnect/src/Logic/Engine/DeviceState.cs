namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// Uncertain is 0, so it is the value of an unset field.
  /// </summary>
  public enum DeviceState {
    Uncertain,
    Online,
    Offline,
    SystemStatusNotZero,
    UnknownSystemStatus,
    EdeDefined,
    /// <summary>
    /// Answers, but its system status is not operational.
    /// </summary>
    OnlineNotAccessable
  }
}
