/*
 * Keys that IPaintProperties.GetFont takes to look up a theme's fonts.
 */
namespace SoltaNor.Ext.Visual {
  public enum ThemeFont {
    Workspace,
    NodeTitle,
    CustomArea,
    Info
  }
}
