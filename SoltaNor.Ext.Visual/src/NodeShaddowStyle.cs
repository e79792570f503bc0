namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the available or possible shaddow styles.
  /// </summary>
  public enum NodeShaddowStyle {
    /// <summary>
    /// Indicates no shaddow.
    /// </summary>
    None,
    /// <summary>
    /// Indicates a linear shaddow.
    /// </summary>
    LinearGradient,
    /// <summary>
    /// Indicates a rounded linear shaddow, see <see cref="NodeShaddowStyle.LinearGradient"/>.
    /// </summary>
    LinearRounded,
    /// <summary>
    /// Indicates a perspecitive shaddow.
    /// </summary>
    CastLinear,
    /// <summary>
    /// Indicates a rounded perspecitive shaddow, see <see cref="NodeShaddowStyle.CastLinear"/>.
    /// </summary>
    CastLinearRounded
  }
}
