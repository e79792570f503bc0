namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Invokes a certain background style of the workspace.
  /// </summary>
  public enum WorkspaceBackgroundStyle {
    /// <summary>
    /// The workspace-background is painted at the given color/size proportions with all
    /// available methods (Gradient, Solid, ...)
    /// </summary>
    Plain,
    /// <summary>
    /// The workspace-background is painted with a dotted layout (like dot-paper) at the given color/size proportions
    /// with all available methods (Gradient, Solid, ...)
    /// </summary>
    Dots
  }
}
