/*
 * Builds a tone curve out of ten parameter ports and publishes it as a TransferFunction for other
 * nodes. The curve maps an input in [0,1] to a double, and the node also draws it as a filled
 * graph. Work reads the ports, builds five splines from the fixed position and flex tables below,
 * and composes a closure that applies gamma, intensity, brightness and contrast and then the
 * splines. The same closure is wrapped in a SpeedTransfer at the node's pixel size, which
 * PaintCustomArea samples. Until Work has produced one, nothing is drawn.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;
using PortOrientation = SoltaNor.Ext.Visual.PortOrientation;

namespace SoltaNor.Lib.Imaging.Levels {
    [ResourceNodeInfo("Imaging_Levels")]
    public class NPhotoTransferFunction : VisualNode {
        #region constant variables

        private const double GAMMA_DEF = 1;
        private const double INTENSITY_DEF = 0;
        private const double BRIGHTNESS_DEF = 0;
        private const double CONTRAST_DEF = 0;

        private const double BLACK_DEF = 0;
        private const double LOW_DEF = 0;
        private const double MID_DEF = 0;
        private const double HIGH_DEF = 0;
        private const double WHITE_DEF = 0;

        /// <summary>
        /// Each Pos array holds control point positions along the input axis. The matching Flex
        /// array holds how far each point moves for a port value of 1. Both arrays of a pair must
        /// have the same length, because CreateSpline walks them with one index.
        /// </summary>
        private static readonly float[] blackPos = new[] {0, .5f, 1f}; // relative value
        private static readonly float[] blackFlex = new[] {.2f, 0.05f, 0}; // value, no relative meaning

        /// <summary>
        /// lowFlex bumps in the shadows and highFlex mirrors it about 0.5 (0.055 at .08 and .92,
        /// 0.07 at .13 and .87), while midFlex is symmetric about 0.5. Zero flex at 0 and 1 keeps
        /// those end points fixed.
        /// </summary>
        private static readonly float[] lowPos = new[] {0, .08f, .13f, .28f, .39f, .5f, .75f, 1f}; // relative value
        private static readonly float[] lowFlex = new[] {0, 0.055f, 0.07f, 0.033f, 0.007f, 0, 0, 0}; // value, no relative

        // meaning
        private static readonly float[] midPos = new[] {0, .09f, .22f, .5f, .78f, .91f, 1f}; // relative value
        private static readonly float[] midFlex = new[] {0, 0.03f, 0.096f, 0.175f, 0.096f, 0.03f, 0}; // value, no relative

        // meaning
        private static readonly float[] highPos = new[] {0, .25f, .50f, .61f, .72f, .87f, .92f, 1}; // relative value
        private static readonly float[] highFlex = new[] {0, 0, 0, 0.007f, 0.033f, 0.07f, 0.055f, 0}; // value, no relative

        // meaning
        private static readonly float[] whitePos = new[] {0, .5f, 1}; // relative value
        private static readonly float[] whiteFlex = new[] {0, 0.05f, 0.2f}; // value, no relative

        // meaning

        private const Boolean INVERT_DEF = false;

        /// <summary>
        /// Width and height of the drawn graph in pixels, and also the sample count of the
        /// SpeedTransfer used for drawing.
        /// </summary>
        private const int VISUAL_SIZE = 96;

        #endregion

        #region Ports

        private readonly InPort gammaIP;
        private readonly InPort intensityIP;
        private readonly InPort brightnessIP;
        private readonly InPort contrastIP;

        private readonly InPort blackIP;

        private readonly InPort lowIP;
        private readonly InPort midIP;
        private readonly InPort highIP;

        private readonly InPort whiteIP;

        private readonly InPort invertIP;

        private readonly OutPort transOP;

        #endregion

        /// <summary>
        /// Latest composed curve and its sampled copy, replaced on each full Work. Both are left as
        /// they were when inputs become not set, so the repaint still shows the last curve.
        /// </summary>
        TransferFunction transfer;
        SpeedTransfer speedTransfer;

        PhotoTransferFunctionControl control;

        public NPhotoTransferFunction() : base(true, true) {
            gammaIP = new InPort(this, "gamma", typeof (Double));
            intensityIP = new InPort(this, "intensity", typeof (Double));
            brightnessIP = new InPort(this, "brightness", typeof (Double));
            contrastIP = new InPort(this, "contrast", typeof (Double));
            blackIP = new InPort(this, "black", typeof (Double));
            lowIP = new InPort(this, "low", typeof (Double));
            midIP = new InPort(this, "mid", typeof (Double));
            highIP = new InPort(this, "high", typeof (Double));
            whiteIP = new InPort(this, "white", typeof (Double));
            invertIP = new InPort(this, "invert", typeof (Boolean));

            transOP = new OutPort(this, "transferFunction", typeof (TransferFunction));
            
            AttachExtension(new InPortPersistenceExt());
        }


        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            gammaIP.UpdateToken(new Token(GAMMA_DEF));
            intensityIP.UpdateToken(new Token((object)INTENSITY_DEF));
            brightnessIP.UpdateToken(new Token((object)BRIGHTNESS_DEF));
            contrastIP.UpdateToken(new Token((object)CONTRAST_DEF));
            blackIP.UpdateToken(new Token((object)BLACK_DEF));
            lowIP.UpdateToken(new Token((object)LOW_DEF));
            midIP.UpdateToken(new Token((object)MID_DEF));
            highIP.UpdateToken(new Token((object)HIGH_DEF));
            whiteIP.UpdateToken(new Token((object)WHITE_DEF));
            invertIP.UpdateToken(new Token(INVERT_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            nVis.ClientWidth = VISUAL_SIZE;
            nVis.ClientHeight = VISUAL_SIZE;
            nVis.ShowName = false;

            gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            intensityIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            brightnessIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            contrastIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            blackIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));
            lowIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 5));
            midIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 6));
            highIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 7));
            whiteIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 8));
            invertIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 9));
            transOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
        }

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt) {
            control = new PhotoTransferFunctionControl();
            control.BindToNode(this);
            control.Dock = DockStyle.Fill;
            ctrlPanelExt.Control = control;
        }


        public override void Work(TokenSet ts) {
            TokenState state = ts.MinTokenState;

            // If any input token is not set, downstream nodes get a not-set output instead of a
            // curve.
            if (state == TokenState.NotSet) {
                transOP.UpdateTokenNotSet();
                SafeRepaintCustomArea();
                return;
            }

            double gamma = ts[gammaIP].GetValue(GAMMA_DEF);
            double intensity = ts[intensityIP].GetValue(INTENSITY_DEF);
            double brightness = ts[brightnessIP].GetValue(BRIGHTNESS_DEF);
            double contrast = ts[contrastIP].GetValue(CONTRAST_DEF);
            double blackF = ts[blackIP].GetValue(BLACK_DEF);
            double lowF = ts[lowIP].GetValue(LOW_DEF);
            double midF = ts[midIP].GetValue(MID_DEF);
            double highF = ts[highIP].GetValue(HIGH_DEF);
            double whiteF = ts[whiteIP].GetValue(WHITE_DEF);
            Boolean invert = ts[invertIP].GetValue(false);

            SplineTransfer blackSpline = CreateSpline(blackPos, blackFlex, (float) blackF);
            SplineTransfer lowSpline = CreateSpline(lowPos, lowFlex, (float) lowF);
            SplineTransfer midSpline = CreateSpline(midPos, midFlex, (float) midF);
            SplineTransfer highSpline = CreateSpline(highPos, highFlex, (float) highF);
            SplineTransfer whiteSpline = CreateSpline(whitePos, whiteFlex, (float) whiteF);

            // The closure captures this call's locals, so each Work produces an independent
            // function, and later port changes do not alter a curve already sent out. With the
            // defaults, gamma 1, intensity 0 (factor 10^0 = 1), brightness 0 and contrast 0
            // (factor 1) leave v unchanged. Contrast 1 turns 0.6 into (0.6 - 0.5) * 10 + 0.5 =
            // 1.5, which the clamp before the next spline reduces to 1.
            transfer = v => {
                v = Math.Pow(v, gamma);
                v *= Math.Pow(10, intensity);
                v += brightness;
                v = (v - .5)*Math.Pow(10, contrast) + .5;

                // The sign of black and white decides when their spline runs. Negative black and
                // positive white act before the low/mid/high splines, and positive black and
                // negative white act after them. A value of exactly 0 skips that spline, and each
                // spline input is clamped to [0,1].
                if (blackF < 0) {
                    v = blackSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                }
                if (whiteF > 0) {
                    v = whiteSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                }
                v = lowSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                v = midSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                v = highSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                if (blackF > 0) {
                    v = blackSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                }
                if (whiteF < 0) {
                    v = whiteSpline.GetValue(Math.Min(1, Math.Max(0, v)));
                }

                // Inversion is the last step, so it mirrors the finished curve.
                if (invert) {
                    v = 1 - v;
                }
                return v;
            };

            // Sampled copy at VISUAL_SIZE resolution, used only for painting; the output port
            // carries the exact closure.
            speedTransfer = new SpeedTransfer(transfer, VISUAL_SIZE) {
                ClipIn = true,
                ClipOut = true
            };

            transOP.UpdateToken(new Token(transfer));

            SafeRepaintCustomArea();
        }

        /// <summary>
        /// Each base position p becomes a control point (p - f, p + f) with f = flex * value, so
        /// the point slides along the anti-diagonal. A mid value of 1 moves 0.5 to (0.325, 0.675),
        /// raising midtones, and a value of 0 puts every point on the diagonal. BuildQubicParameter
        /// runs after all points are added.
        /// </summary>
        static SplineTransfer CreateSpline(IList<float> pos, IList<float> flex, float value) {
            SplineTransfer sT = new SplineTransfer();
            for (int i = 0; i < pos.Count; i++) {
                float p = pos[i];
                float f = flex[i]*value;
                sT.AddPoint(p - f, p + f);
            }
            sT.BuildQubicParameter();
            return sT;
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
            if (speedTransfer == null) {
                return;
            }

            SmoothingMode sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Holds one point per pixel column 0..VISUAL_SIZE (97 for 96), plus two bottom corners
            // that close the polygon under the curve.
            PointF[] points = new PointF[(VISUAL_SIZE + 1) + 2];
            for (int x = 0; x <= VISUAL_SIZE; x++) {
                // Curve output is scaled to pixels and measured up from the bottom edge, since
                // screen y grows downward.
                double y = speedTransfer.ApplyTo(x/(double) VISUAL_SIZE)*VISUAL_SIZE;
                points[x] = new PointF(area.Left + x, (float) (area.Bottom - y));
            }
            points[points.Length - 2] = new PointF(area.Right, area.Bottom);
            points[points.Length - 1] = new PointF(area.Left, area.Bottom);

            g.FillPolygon(pp.GetBrush(ThemeColor.CustomAreaForeground), points);

            // Restores the caller's smoothing mode so other painting on the same Graphics is
            // unaffected.
            g.SmoothingMode = sm;
        }
    }
}
