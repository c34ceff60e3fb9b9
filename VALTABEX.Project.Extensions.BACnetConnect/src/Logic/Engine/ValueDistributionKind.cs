namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// EveryUpdate is 0, the default, and the others are numbered by order.
  /// </summary>
  public enum ValueDistributionKind {
    EveryUpdate,
    ChangesAndPresentValueUpdates,
    ChangesOnly,
    /// <summary>
    /// The default: changes and every present value update.
    /// </summary>
    Accelerated = ChangesAndPresentValueUpdates
  }
}
