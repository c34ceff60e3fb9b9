using System;

namespace VALTABEX.Project.Extensions.BACnetConnect.Logic.Engine {
  /// <summary>
  /// Flags combine. For example, 7 means UseDeviceName, UseObjectName and UseHyphenatedPropertyName
  /// together.
  /// </summary>
  [Flags]
  public enum BACnetTagAddressingSchemes : int {
    Default = 0,
    UseDeviceName = 1,
    UseObjectName = 2,
    UseHyphenatedPropertyName = 4,
    AppendObjectIdentifier = 8,
    /// <summary>
    /// Device name, object name and hyphenated property name (7).
    /// </summary>
    NiagaraN4 = UseDeviceName | UseObjectName | UseHyphenatedPropertyName
  }
}
