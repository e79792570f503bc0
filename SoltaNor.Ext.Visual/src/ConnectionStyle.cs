namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the available styles which could be chosen.
  /// </summary>
  public enum ConnectionStyle {
    /// <summary>
    /// Invokes a linear creation of the node connection for the specified style.
    /// </summary>
    Linear,
    /// <summary>
    /// Invokes a rectangular creation of the node connection for the specified style.
    /// </summary>
    Rectangular,
    /// <summary>
    /// Invokes a smoothed and in compassion to others, a very natural-looking curve of the node connection for the specified style.
    /// </summary>
    BezierCurve
  }
}
