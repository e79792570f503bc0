using SoltaNor.Core;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the positions of pins.
  /// </summary>
  public enum PinPositionMode {
    /// <summary>
    /// Indicates that the pin is placed on absolute coordinates.
    /// </summary>
    ABSOLUTE,

    /// <summary>
    /// Indicates that the pin is placed relative to an referenced port which are IInPort implementations.
    /// </summary>
    INPORT,

    /// <summary>
    /// Indicates that the pin is placed relative to an referenced port which are IOutPort implementations.
    /// </summary>
    OUTPORT
  }
}
