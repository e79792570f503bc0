/*
 * Generates a 256-entry byte lookup table that maps an input range onto an output range with a
 * linear or cosine ramp. It publishes the table as a Vector<byte> and draws it in a 64-pixel
 * square. Work rebuilds the table in place from the current port values and sends the same trans
 * vector each time, and PaintCustomArea samples that vector.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using PortOrientation = SoltaNor.Ext.Visual.PortOrientation;

namespace SoltaNor.Lib.Imaging.Levels {
    [ResourceNodeInfo("Imaging_Levels")]
    public class NSLookupTable8Bit : VisualNode {
        private const byte IN_MIN_DEF = 0;
        private const byte IN_MAX_DEF = 255;
        private const byte OUT_MIN_DEF = 0;
        private const byte OUT_MAX_DEF = 255;
        private const SFunctionTyp TYP_DEF = SFunctionTyp.Linear;

        private readonly InPort inMinIP;
        private readonly InPort inMaxIP;
        private readonly InPort outMinIP;
        private readonly InPort outMaxIP;
        private readonly InPort typIP;
        
        private readonly OutPort transOP;

        byte inMin, inMax;
        byte outMin, outMax;
        SFunctionTyp typ;

        /// <summary>
        /// A single table instance is overwritten on every Work, so the value sent on the output is
        /// the same object each time.
        /// </summary>
        readonly Vector<byte> trans;

        public NSLookupTable8Bit() : base(true, false) {
            inMinIP = new InPort(this, "inMin", typeof (byte));
            inMaxIP = new InPort(this, "inMax", typeof (byte));
            outMinIP = new InPort(this, "outMin", typeof (byte));
            outMaxIP = new InPort(this, "outMax", typeof (byte));
            typIP = new InPort(this, "typ", typeof (SFunctionTyp));

            transOP = new OutPort(this, "function", typeof (Vector<byte>));

            AttachExtension(new InPortPersistenceExt());

            trans = new Vector<byte>(256);
        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            inMinIP.UpdateToken(new Token((object)IN_MIN_DEF));
            inMaxIP.UpdateToken(new Token(IN_MAX_DEF));
            outMinIP.UpdateToken(new Token((object)OUT_MIN_DEF));
            outMaxIP.UpdateToken(new Token(OUT_MAX_DEF));
            typIP.UpdateToken(new Token(TYP_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            nVis.ClientWidth = 64;
            nVis.ClientHeight = 64;
            nVis.ShowName = false;

            inMinIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            inMaxIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            typIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            outMinIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            outMaxIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));
            transOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
        }

        public override void Work(TokenSet ts) {
            TokenState state = ts.MinTokenState;

            if (state == TokenState.NotSet) {
                transOP.UpdateTokenNotSet();
                SafeRepaintCustomArea();
                return;
            }

            inMin = inMinIP.GetCurrentValue(IN_MIN_DEF);
            inMax = inMaxIP.GetCurrentValue(IN_MAX_DEF);
            outMin = outMinIP.GetCurrentValue(OUT_MIN_DEF);
            outMax = outMaxIP.GetCurrentValue(OUT_MAX_DEF);
            typ = typIP.GetCurrentValue(SFunctionTyp.Linear);

            byte newInMin = inMin;
            byte newInMax = inMax;
            byte newOutMin = outMin;
            byte newOutMax = outMax;

            // A reversed input range is normalized by swapping both ranges, which keeps the
            // mapping and yields a falling ramp. For example, inMin 200, inMax 50, outMin 0 and
            // outMax 255 become 50..200 mapped from 255 down to 0.
            if (inMin > inMax) {
                newInMin = inMax;
                newInMax = inMin;
                newOutMin = outMax;
                newOutMax = outMin;
            }

            byte[] t = trans;
            // Values below the range take newOutMin, and values from newInMax up to 255 take
            // newOutMax. When the two bounds are equal, no ramp is written and the table is a step
            // at that value.
            for (int i = 0; i < newInMin; i++) {
                t[i] = newOutMin;
            }
            for (int i = newInMax; i < 256; i++) {
                t[i] = newOutMax;
            }

            if (newInMin < newInMax) {
                double sz = newInMax - newInMin;
                double oz = newOutMax - newOutMin;

                // With range 64..192 mapped onto 0..255 linearly, i = 128 gives 0 + (64/128) * 255
                // = 127.5, which the byte cast truncates to 127. oz is negative for a falling
                // output range, and the ramp then decreases.
                for (int i = newInMin; i < newInMax; i++) {
                    t[i] = (byte)(newOutMin + SFunction((i - newInMin)/sz)*oz);
                }
            }

            transOP.UpdateToken(new Token(trans));

            SafeRepaintCustomArea();
        }

        /// <summary>
        /// Maps x in [0,1] to [0,1]. Cosinus gives an S curve with zero slope at both ends, (1 -
        /// cos(pi*x)) / 2, which is 0.5 at x = 0.5. Any other type is the identity.
        /// </summary>
        private double SFunction(double x) {
            if (typ == SFunctionTyp.Cosinus) {
                return (1 - Math.Cos(x*Math.PI)) / 2.0;
            }
            return x;
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
            SmoothingMode sm = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;

            // Samples every fourth entry (0, 4, ..., 252) across 64 columns and adds one point at
            // the right edge for entry 255. Two bottom corners close the polygon, and dividing by
            // 4 scales 0..255 to the 64-pixel height.
            PointF[] points = new PointF[64+3];
            for (int x = 0; x < 64; x++) {
                float y = trans.GetValue(x*4)/4f;
                points[x] = new PointF(area.Left + x, area.Bottom - y);
            }
            points[points.Length - 3] = new PointF(area.Right, area.Bottom - trans.GetValue(255)/4f);
            points[points.Length - 2] = new PointF(area.Right, area.Bottom);
            points[points.Length - 1] = new PointF(area.Left, area.Bottom);

            g.FillPolygon(pp.GetBrush(ThemeColor.CustomAreaForeground), points);

            g.SmoothingMode = sm;
        }
    }
}
