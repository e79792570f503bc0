using System.Drawing;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Use to overwrite chosen patterns for painting nodes.
  /// </summary>
  /// <param name="g">Graphics-object from form.</param>
  /// <param name="nVis">The corresponding NodeVisualization object which draws the current Node.</param>
  /// <param name="selected">Indicates whether the corresponding node is selected or not.</param>
  /// <param name="secondarySelected">Indicates whether the corresponding node is selected as secondary or not.</param>
  public delegate void NodePaintHandler(Graphics g, NodeVisualization nVis, bool selected, bool secondarySelected);
}
