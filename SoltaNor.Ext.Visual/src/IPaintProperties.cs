using System.Drawing;
using System.Drawing.Imaging;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Describes the PaintProperties of an GraphVisualization managed by a Theme implementation.
  /// </summary>
  public interface IPaintProperties {
    /// <summary>
    /// Gets the color object at the given theme’s key.
    /// </summary>
    /// <param name="color">Theme’s color key.</param>
    Color GetColor(ThemeColor color);

    /// <summary>
    /// Gets the brush object at the given theme’s key.
    /// </summary>
    /// <param name="color">Theme’s brush key.</param>
    Brush GetBrush(ThemeColor color);


    /// <summary>
    /// Gets the font object at the given theme’s key.
    /// </summary>
    /// <param name="font">Theme’s font key.</param>
    Font GetFont(ThemeFont font);

    /// <summary>
    /// Gets the dimension value at the given theme’s key.
    /// </summary>
    /// <param name="dimension">Theme’s dimension key.</param>
    float GetDimension(ThemeDimension dimension);

    /// <summary>
    /// Gets the current Z-ordering (ziel-folge) of ports. True for painting ports of each node on top
    /// of all nodes colored/painted, false painting ports after all nodes colored/painted,
    /// so that ports/inports, or pins, are at risk to be overlapped by nodes in the workspace.
    /// </summary>
    bool PortsOnTop { get; }

    /// <summary>
    /// Gets the palette at the given theme’s key.
    /// </summary>
    /// <param name="palette">Theme’s palette key.</param>
    ColorPalette GetPalette(ThemePalette palette);
  }
}
