namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// InTransition is -1 and the rest follow implicitly: Physical is 0 and RefreshRequired is 4.
  /// Inserting a member shifts later values.
  /// </summary>
  public enum CacheItemKind {
    /// <summary>
    /// An internal flag while the item is updated.
    /// The valid value will be placed at the end of the update.
    /// </summary>
    InTransition = -1,
    /// <summary>
    /// The Value is stored here.
    /// </summary>
    Physical,
    /// <summary>
    /// The Value is handled internally, if present and valid.
    /// </summary>
    ValtabexSpecific,
    FromEde,
    /// <summary>
    /// The Value is maintained in the store.
    /// </summary>
    FromStore,
    /// <summary>
    /// Refresh the value, because it was
    /// a) initially read or
    /// b) out of transition or
    /// c) timedout
    ///  because it probably changed while the subscription was closed
    /// </summary>
    RefreshRequired,
    /// <summary>
    /// A value read from the device, i.e. Physical.
    /// </summary>
    Normal = Physical
  }
}
