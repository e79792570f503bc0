using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using SoltaNor.Core;

namespace SoltaNor.Ext.Visual {
  #region Visualizations-Steuerung / Zeichenfunktionalitaet
  /// <summary>
  /// Draws each graph element; colours and sizes come from PaintSettings.
  /// </summary>
  public interface ITheme {
    /// <summary>
    /// Gets or sets the <see cref="PaintSettings">Paintsettings</see> used by this theme.
    /// </summary>
    /// <exception cref="ArgumentNullException">value can not be null.</exception>
    PaintSettings PaintSettings { get; set; }

    void DrawBackground(Graphics g);
    void DrawNode(Graphics g, NodeVisualization nodeVis, bool selected, bool secondarySelected);
    void DrawNodeCustomArea(Graphics g, NodeVisualization nodeVis);
    void DrawPort(Graphics g, PortVisualization portVis, bool disabled);
    void DrawConnection(Graphics g, PortVisualization iPVis, PortVisualization oPVis, bool selected);
    void DrawConnection(Graphics g, PortVisualization pVis, float x, float y);
    void DrawPin(Graphics g, Pin pin, bool selected);
    void DrawSelectionRectangle(Graphics g, RectangleF rect);
  }

  /// <summary>
  /// Renders a GraphVisualization through the current Theme and owns animation steps and bitmap
  /// export.
  /// </summary>
  public interface IPainter {
    event EventHandler<GraphPaintEventArgs> PaintOverlay;

    /// <summary>
    /// Gets or sets the current <see cref="ITheme">Theme</see>.
    /// </summary>
    ITheme Theme { get; set; }

    /// <summary>
    /// Whether painting happens now or in the next animation step; see IGraphDocument.Repaint.
    /// </summary>
    void Paint(bool imidiate);
    void PaintNode(NodeVisualization nVis);
    void PaintNodeCustomArea(NodeVisualization nVis);
    void PaintConnection(IPort p, float x, float y);
    void PaintConnection(IPort p1, IPort p2);
    void PaintSelectionRectangle(RectangleF rect);

    /// <summary>
    /// Animation calls run in order: PrepareAnimation, then pairs of StartAnimationStep and
    /// EndAnimationStep, then EndAnimation.
    /// </summary>
    void PrepareAnimation();
    void StartAnimationStep();
    void EndAnimationStep();
    void EndAnimation();

    /// <summary>
    /// Gets or sets the current <see cref="GraphVisualization">GraphVisualization</see> container for this renderer.
    /// </summary>
    GraphVisualization GraphVisualization { get; set; }

    /// <summary>
    /// Handler signature so it can be attached directly to a control's Paint event.
    /// </summary>
    void OnPaint(object sender, PaintEventArgs e);

    /// <summary>
    /// Renders the graph off-screen at the given scale and margin.
    /// </summary>
    Bitmap CreateBitmap(float scale, float margin, bool paintBackground);
  }
  #endregion Visualizations-Steuerung / Zeichenfunktionalitaet

  #region Sonstiges
  /// <summary>
  /// Diese Schnittstelle wird vom TreeEditor verwendet, um eine unsabhaengige Ausgabe per Code realisieren zu können
  /// ohne von irgendeinem Renderer abhaengig zu sein.
  /// </summary>
  public interface IEditor {
    /// <summary>
    /// Via IGraphDocument is the editor able to control the SoltaNor-Assembly (Graph-Object).
    /// </summary>
    IGraphDocument GraphDocument { get; }

    /// <summary>
    /// Gets the current controll instance, which derives from Control (WinForms) and is derived from SoltaNor.Ext.Visual.EditorControl.
    /// </summary>
    EditorControl Control { get; }

    /// <summary>
    /// Via IPainter are the visual environment of the editor capsulated.
    /// </summary>
    IPainter Painter { get; }

    /// <summary>
    /// Gets or sets the current active tool.
    /// </summary>
    IEditorTool CurrentTool { get; set; }

    /// <summary>
    /// Register tools to the editor so that they can bee viewed on the default toolbox.
    /// </summary>
    /// <param name="tools">Array of tools which should be registered.</param>
    void RegisterTools(params IEditorTool[] tools);

    /// <summary>
    /// Gets the Node beneath of the given (X, Y)-coordinate.
    /// </summary>
    /// <remarks>Only top-level-Nodes are detectable.</remarks>
    /// <param name="x">X-coordinate of the search point.</param>
    /// <param name="y">Y-coordinate of the search point.</param>
    /// <param name="border">Determines whether also nodes whose borders impinge on the coordinate are detected or not.</param>
    INode GetNodeByMouse(int x, int y, bool border);

    /// <summary>
    /// Converts control pixels into graph workspace coordinates; the WorkspaceToPixel members go
    /// back the other way.
    /// </summary>
    float PixelToWorkspaceX(int x);
    float PixelToWorkspaceY(int y);
    PointF PixelToWorkspace(Point p);
    RectangleF PixelToWorkspace(Rectangle r);

    /// <summary>
    /// Returns int, so the result is rounded or truncated to whole pixels.
    /// </summary>
    int WorkspaceToPixelX(float x);
    int WorkspaceToPixelY(float y);
    Point WorkspaceToPixel(PointF p);
    Rectangle WorkspaceToPixel(RectangleF r);

    /// <summary>
    /// Resizes the editor view to encompass the graph view currently visible.
    /// </summary>
    void ResizeView();
  }
  #endregion
}
