using System.Drawing;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Model;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace SoltaNor.Ext.Visual {
  /// <summary>
  /// Stellt die Grundfunktionalitaet eines VisualNode zur Verfuegung, von welcher jeder visualisierte Node erben muss.
  /// </summary>
  public abstract class VisualNode : StreamNode {
    /// <summary>
    /// Fixed at construction; decides whether BeforeUseExtension ever creates the visualization.
    /// </summary>
    private readonly bool useVisualization;
    private NodeVisualization nodeVisualization;
    private readonly bool useControlPanel;
    private NodeControlPanelExtension nodeControlPanelExtension;
    /// <summary>
    /// Drawn scaled into the custom area; when set before the visualization exists, it also sets
    /// the client size.
    /// </summary>
    private Bitmap customAreaPicture;

    /// <summary>
    /// Contructs a new VisualNode.
    /// </summary>
    /// <param name="useVisualization">Indicates whether this node have graphical visualization or not.</param>
    /// <param name="useControlPanel">Indicates whether this node have control panel or not.</param>
    public VisualNode(bool useVisualization, bool useControlPanel = false)
      : base() {
      this.useVisualization = useVisualization;
      this.useControlPanel = useControlPanel;
    }

    protected Bitmap CustomAreaPicture {
      get { return customAreaPicture; }
      set {
        if (customAreaPicture != value) {
          customAreaPicture = value;
          // Does nothing until the visualization exists.
          SafeRepaintCustomArea();
        }
      }
    }

    #region Konfigurationsmethoden

    /// <summary>
    /// Creates each visual extension lazily and at most once, on first use of its id.
    /// </summary>
    protected override void BeforeUseExtension(string id) {
      if (id == "DNVisual:VisualNode") {
        // ist die Visualisierung erwuenscht?
        if (useVisualization) {
          // wurde sie bereits erstellt?
          if (nodeVisualization == null) {
            // ist die VisualGraph-Extension verfuegbar?
            if (((IExtensible<IGraph>)Parent).IsExtensionLoaded("DNVisual:VisualGraph")) {
              // erstelle die Visualisierung
              GraphVisualization graphVis = ((IExtensible<IGraph>)Parent).GetLoadedExtension("DNVisual:VisualGraph") as GraphVisualization;

              // VisualNode-Extension verfuegbar?
              if (graphVis != null) {
                nodeVisualization = new NodeVisualization(graphVis);
                // Subclass setup runs before the picture size is applied, so a picture overrides
                // any client size set in InitVisualization.
                this.InitVisualization(nodeVisualization);
                if (CustomAreaPicture != null) {
                  nodeVisualization.ClientWidth = CustomAreaPicture.Width;
                  nodeVisualization.ClientHeight = CustomAreaPicture.Height;
                  // The picture takes the whole area, so the node name is not shown.
                  nodeVisualization.ShowName = false;
                }
                AttachExtension(nodeVisualization);
                // Subscribed after attaching, so custom-area paints raised during attach do not
                // reach OnPaintCustomArea.
                nodeVisualization.CustomAreaPaint += OnPaintCustomArea;
              }
            }
          }
        }
      }
      else if (id == "DNVisual:NodeControlPanel") {
        // ist ein Control-Panel erwuenscht?
        if (useControlPanel) {
          // wurde es bereits erstellt?
          if (nodeControlPanelExtension == null) {
            // erstelle das Control-Panel
            nodeControlPanelExtension = new NodeControlPanelExtension();

            this.InitControlPanel(nodeControlPanelExtension);
            AttachExtension(nodeControlPanelExtension);
          }
        }
      }
    }

    protected virtual void InitVisualization(NodeVisualization nVis) {
    }

    private void OnPaintCustomArea(object sender, PaintEventArgs e) {
      // Only subscribed once nodeVisualization exists, so it is not null here.
      PaintCustomArea(e.Graphics, e.ClipRectangle, nodeVisualization.GraphVisualization.PaintProperties);
    }

    protected virtual void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
      if (CustomAreaPicture != null) {
        Bitmap pic = CustomAreaPicture;
        // Indexed pictures are recoloured with the theme's custom-area palette; other formats are
        // drawn as they are.
        if (CustomAreaPicture.PixelFormat == PixelFormat.Format8bppIndexed) {
          pic = GraphVisualization.GetBlendetPaletteBitmap(pic, pp.GetPalette(ThemePalette.CustomArea));
        }

        InterpolationMode dimBack = g.InterpolationMode;
        g.InterpolationMode = InterpolationMode.HighQualityBicubic;
        g.DrawImage(pic, area);
        // Restored so later drawing on the shared Graphics keeps the caller's interpolation mode.
        g.InterpolationMode = dimBack;
      }
    }

    /// <summary>
    /// Ruft eine Neuzeichnung des CustumArea korrekt auf, egal ob dafuer die Visualisierung bereits verfuegbar ist.
    /// </summary>
    protected void SafeRepaintCustomArea() {
      if (nodeVisualization != null) {
        nodeVisualization.RepaintCustomArea();
      }
    }

    /// <summary>
    /// Ruft eine Neuzeichnung des Nodes korrekt auf, egal ob dafuer die Visualisierung bereits verfuegbar ist.
    /// </summary>
    protected void SafeRepaintNode() {
      if (nodeVisualization != null) {
        nodeVisualization.RepaintNode();
      }
    }

    /// <summary>
    /// Default panel only shows a hint label; subclasses override this to supply their own control.
    /// </summary>
    protected virtual void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
      Label label = new Label();
      label.Dock = DockStyle.Fill;
      label.Text = Properties.Resources.VisualNode_OverrideInitControlPanel;
      ctrlPanelExt.Control = label;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// Gets the visualization extension for this node.
    /// </summary>
    public NodeVisualization NodeVisualization {
      get { return nodeVisualization; }
    }

    /// <summary>
    /// Uses Graph and GetExtension, unlike BeforeUseExtension, which uses Parent and
    /// GetLoadedExtension.
    /// </summary>
    public GraphVisualization GraphVisualization {
      get {
        if (((IExtensible<IGraph>)Graph).IsExtensionLoaded("DNVisual:VisualGraph")) {
          // A direct cast, so a non-GraphVisualization extension under this id throws instead of
          // returning null.
          return (GraphVisualization)((IExtensible<IGraph>)Graph).GetExtension("DNVisual:VisualGraph");
        }
        else {
          return null;
        }
      }
    }

    /// <summary>
    /// Gets the control panel extension for this node.
    /// </summary>
    public NodeControlPanelExtension NodeControlPanelExtension {
      get { return nodeControlPanelExtension; }
    }
    #endregion
  }
}
