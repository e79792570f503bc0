using System;
using SoltaNor.Core;
using System.Windows.Forms;
using System.Drawing;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Implementations of this Interface could be used as tools and be viewed on the toolbox by registering
  /// the tool to the editor behind this toolbox.
  /// </summary>
  public interface IEditorTool {
    /// <summary>
    /// Invokes the activation process which may be assignments like makring (graphical selection) of the assigned editor.
    /// </summary>
    void Activate(IGraphDocument document);

    /// <summary>
    /// Invokes the deactivation process which may be cleanup operations like removing the marking (graphical selection) of the assigned editor.
    /// </summary>
    void Deactivate();

    /// <summary>
    /// Gets an icon for viewing this tool on the toolbox. Possibly this may be a 16x16 sized icon.
    /// </summary>
    Image Icon { get; }

    /// <summary>
    /// Gets the caption of the tool on the toolbox. Possibly this may be a short string (order of one word).
    /// </summary>
    string Caption { get; }

    /// <summary>
    /// Gets the description of the tool which may be shown in a tool-info (tooltip-box) area.
    /// Possibly this may be a multiline long string.
    /// </summary>
    string Description { get; }

    /// <summary>
    /// Gives a fresh tool, so each editor can keep its own tool state apart from the toolbox entry.
    /// </summary>
    IEditorTool GetNewInstance();

    /// <summary>
    /// Gets the cursor of the tool. If null is returned, the default cursor is still used.
    /// </summary>
    Cursor ToolCursor { get; }
    /// <summary>
    /// Raised when ToolCursor changes so the editor can update the cursor it shows.
    /// </summary>
    event EventHandler ToolCursorChanged;
  }
}
