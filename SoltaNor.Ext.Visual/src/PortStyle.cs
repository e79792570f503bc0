namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the graphical representation of the port.
  /// </summary>
  public enum PortStyle {
    /// <summary>
    /// Indicates a rectangular representation of the port.
    /// </summary>
    Square,
    /// <summary>
    /// Indicates a disk-shaped representation of the port.
    /// </summary>
    Disk,
    /// <summary>
    /// Indicates an rounded representation of the port, where sides are the square version and only the corners are arcs.
    /// </summary>
    Rounded,
  }
}
