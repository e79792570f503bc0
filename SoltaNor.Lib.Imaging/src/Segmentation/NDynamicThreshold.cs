/*
 * Builds a per-pixel threshold map from an 8-bit matrix. Each output value is the local mean or
 * median that NumericTools computes at that pixel with the given radius; it is then shifted by the
 * offset r, scaled by (1 - r/128) and clamped to 0..255. Work reads the image and the optional
 * radius, r and median ports, falling back to the constants below when a value is absent. If the
 * token set is NotSet or the image is null, Work emits a NotSet token that carries the source's
 * stream and index.
 */
using System;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

using SoltaNor.Types.Imaging;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Segmentation {
    [ResourceNodeInfo("Imaging_Segmentation")]
    public class NDynamicThreshold : VisualNode {
        /// <summary>
        /// Fallbacks used both to seed the optional ports and as GetValue defaults when a token
        /// holds no value.
        /// </summary>
        private const int RADIUS_DEF = 1;
        private const float R_DEF = 40f;
        private const bool USE_MED_DEF = false;

        private readonly InPort sourceIP;
        private readonly InPort radiusIP;
        private readonly InPort rIP;
        private readonly InPort medIP;
        private readonly OutPort resultOP;

        /// <summary>
        /// Ctor, set ip/op/dependencies
        /// </summary>
        public NDynamicThreshold()
            : base(true, false) {
            sourceIP = new InPort(this, "image", typeof(Matrix<byte>));
            radiusIP = new InPort(this, "radius", typeof(int));
            radiusIP.IsMandatory = false;
            rIP = new InPort(this, "r", typeof(float));
            rIP.IsMandatory = false;
            medIP = new InPort(this, "median", typeof(bool));
            medIP.IsMandatory = false;
            resultOP = new OutPort(this, "threshold", typeof(Matrix<byte>));
            AttachExtension(new InPortPersistenceExt());

        }

        /// <summary>
        /// Seeds the three optional ports so the node can run when only the image is connected.
        /// </summary>
        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            radiusIP.UpdateToken(new Token(RADIUS_DEF));
            rIP.UpdateToken(new Token(R_DEF));
            medIP.UpdateToken(new Token(USE_MED_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            radiusIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            rIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
            medIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 12));
        }

        /// <summary>
        /// Working values are overwritten at the start of every Work call with a valid image;
        /// nothing else reads them.
        /// </summary>
        private int radius;
        private float r;
        private bool useMedian;

        public override void Work(TokenSet ts) {
            // The minimum token state across the inputs is checked against NotSet before any value
            // is read, and it is passed on with the result.
            TokenState tState = ts.MinTokenState;

            Token sourceT = ts[sourceIP];

            if(tState == TokenState.NotSet) {
                resultOP.UpdateTokenNotSet(sourceT.Stream, sourceT.Index);
                return;
            }

            var src = sourceT.GetValue<Matrix<byte>>(null);
            radius = ts[radiusIP].GetValue<int>(RADIUS_DEF);
            r = ts[rIP].GetValue<float>(R_DEF);
            useMedian = ts[medIP].GetValue<bool>(USE_MED_DEF);


            if(src != null) {
                int w = src.Width, h = src.Height;
                Matrix<byte> result = new Matrix<byte>(w, h, 0);
                // The result's pixel data is indexed as [x, y], column first, matching how the
                // loops write it.
                byte[,] resData = (byte[,])result;
                for(int y = 0; y < h; y++) {
                    for(int x = 0; x < w; x++) {
                        float cenValue = useMedian ? NumericTools.Median<byte>(src, radius, x, y) : NumericTools.Mean(src, radius, x, y);
                        // Worked example with the default r = 40: a local value of 100 gives 40 +
                        // 0.6875 * 100 = 108.75, and 255 gives 215.3, so the map is compressed
                        // toward the middle.
                        cenValue = r + (1f - r / 128f) * cenValue;
                        // The clamps matter for other offsets: r = -20 with a local value of 0
                        // gives -20, which becomes 0.
                        if(cenValue < 0) { cenValue = 0f; }
                        if(cenValue > 255) { cenValue = 255f; }
                        // The cast truncates, so 108.75 is stored as 108.
                        resData[x, y] = (byte)(cenValue);
                    }

                }

                resultOP.UpdateToken(result, tState, sourceT.Stream, sourceT.Index);
            } else {
                resultOP.UpdateTokenNotSet(sourceT.Stream, sourceT.Index);
            }
        }
    }
}
