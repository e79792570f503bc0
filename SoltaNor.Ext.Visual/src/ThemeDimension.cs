/*
 * Keys that IPaintProperties.GetDimension takes to look up a theme's widths and distances.
 */
namespace SoltaNor.Ext.Visual {
  public enum ThemeDimension {
    NodeBorderWidth,
    NodeSelectionWidth,
    CustomAreaBorderWidth,
    ConnectionWidth,
    PortDistance
  }
}
