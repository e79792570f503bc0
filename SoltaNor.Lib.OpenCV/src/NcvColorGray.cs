/*
 * Turns a numeric value into an Emgu Gray color token and shows that value as a 16×16 swatch. Work
 * emits the color and updates currentColor. PaintCustomArea then fills the node's client area with
 * currentColor. The value port starts with a valid default of 127.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
  using Grayscale = Gray;

  /// <summary>
  /// Erzeugt eine Gray-Farbe.
  /// </summary>
  [NodeInfo("cvColor_Gray", "OpenCV", "Erzeugt eine Gray-Farbe.")]
  public class NcvColorGray : VisualNode {
    #region Konstanten, Felder

    /// <summary>
    /// Serves as the default intensity and matches the initial swatch color (127, 127, 127), so a
    /// new node's swatch agrees with its default output.
    /// </summary>
    const double V_DEF = 127;

    private readonly InPort vIP;
    private readonly OutPort colorOP;

    private Color currentColor = Color.FromArgb(127, 127, 127);

    #endregion

    static NcvColorGray() {
      ImageConverter.Initialize();
    }

    public NcvColorGray() : base(true, false) {
      vIP = new InPort(this, "value", typeof(double));
      colorOP = new OutPort(this, "color", typeof(Grayscale));
      AttachExtension(new InPortPersistenceExt());
    }

    #region Methoden

    public override void OnInitPortDefaults() {
      base.OnInitPortDefaults();
      // Seeds the value port with a valid token, so Work has a value to emit without any upstream
      // input.
      vIP.UpdateToken(new Token(V_DEF, TokenState.Valid));
    }

    #endregion

    #region Visualisierung

    protected override void InitVisualization(NodeVisualization nVis) {
      base.InitVisualization(nVis);
      nVis.ShowName = false;
      nVis.ClientWidth = 16;
      nVis.ClientHeight = 16;
    }

    protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
      g.FillRectangle(new SolidBrush(currentColor), area);
    }

    #endregion

    #region Verarbeitung

    public override void Work(TokenSet ts) {
      TokenState tokenState = ts.MinTokenState;
      double v = ts[vIP].GetValue<double>(V_DEF);
      // The emitted Gray is built from the raw v, so 300 yields Gray(300). Only the swatch color
      // is clamped.
      if (tokenState != TokenState.NotSet) {
        colorOP.UpdateToken(new Grayscale(v), tokenState, ts.StreamOfSet, ts.IndexOfSet);
        UpdateCurrentColor(v);
      } else {
        colorOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
        UpdateCurrentColor(System.Drawing.Color.Black);
      }
    }

    /// <summary>
    /// Clamps to 0..255, then truncates toward zero, because Color.FromArgb throws for components
    /// outside that range. For example, 300 becomes 255, -5 becomes 0 and 127.9 becomes 127.
    /// </summary>
    private void UpdateCurrentColor(double v) {
      if (v < 0) v = 0;
      if (v > 255) v = 255;
      UpdateCurrentColor(System.Drawing.Color.FromArgb((int)v, (int)v, (int)v));
    }

    private void UpdateCurrentColor(System.Drawing.Color newColor) {
      // Repaints only on an actual change, so repeated tokens with the same value cause no redraw.
      if (!newColor.Equals(currentColor)) {
        currentColor = newColor;
        SafeRepaintCustomArea();
      }
    }
    #endregion
  }
}
