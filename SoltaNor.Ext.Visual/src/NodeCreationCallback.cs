using SoltaNor.Core;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Represents the method which can be used at DoDrag-Drag'n'Drop-Operation
  /// to create a new node typed by the given node-provider with defined parameters.
  /// </summary>
  /// <param name="node">Node which operations should be operated.</param>
  /// <param name="dropInfo">The drop-information object, which correspond to the drop operation.</param>
  public delegate void NodeCreationCallback(INode node, object dropInfo);
}
