/*
 * Keys for IPaintProperties.GetPalette; VisualNode uses CustomArea to blend 8-bit indexed
 * custom-area pictures.
 */
namespace SoltaNor.Ext.Visual {
  public enum ThemePalette {
    Workspace,
    Node,
    CustomArea,
    Shaddow
  }
}
