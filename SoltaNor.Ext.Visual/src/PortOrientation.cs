namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the relational position of the port.
  /// </summary>
  public enum PortOrientation {
    /// <summary>
    /// Side of the node a port sits on.
    /// </summary>
    TOP, BOTTOM, LEFT, RIGHT
  }
}
