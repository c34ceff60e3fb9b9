namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// None is 0, the default. These are plain levels, not flags.
  /// </summary>
  public enum PollingSpeed {
    None = 0,
    Slow = 1,
    Fast = 2,
    /// <summary>
    /// Properties in neither polling list; polled like slow ones.
    /// </summary>
    Normal = 3
  }
}
