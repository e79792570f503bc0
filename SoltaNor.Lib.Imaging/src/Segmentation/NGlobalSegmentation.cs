/*
 * Binarizes an 8-bit matrix against one global threshold: pixels at or above it become 255 and all
 * others become 0. The threshold comes from an optional byte port and falls back to 127. If the
 * token set is NotSet or the image is null, the node emits a NotSet token tagged with the source's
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
    public class NGlobalSegmentation : VisualNode {
        private readonly InPort sourceIP;
        private readonly InPort threshIP;
        private readonly OutPort resultOP;

        /// <summary>
        /// Used both to seed the threshold port and as the GetValue fallback.
        /// </summary>
        private const byte THRESHOLD_DEF = 127;

        /// <summary>
        /// Ctor, set ip/op/dependencies
        /// </summary>
        public NGlobalSegmentation()
            : base(true, false) {
            sourceIP = new InPort(this, "source", typeof(Matrix<byte>));
            threshIP = new InPort(this, "threshold", typeof(byte));
            threshIP.IsMandatory = false;
            resultOP = new OutPort(this, "result", typeof(Matrix<byte>));
            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            // Seeds the optional threshold port so only the source needs a connection.
            threshIP.UpdateToken(new Token(THRESHOLD_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            threshIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
        }

        public override void Work(TokenSet ts) {
            TokenState tState = ts.MinTokenState;

            Token sourceT = ts[sourceIP];

            if(tState == TokenState.NotSet) {
                resultOP.UpdateTokenNotSet(sourceT.Stream, sourceT.Index);
                return;
            }

            var src = sourceT.GetValue<Matrix<byte>>(null);


            if(src != null) {
                int w = src.Width, h = src.Height;
                // The threshold is read only once a non-null image is present.
                byte thresh = ts[threshIP].GetValue<byte>(THRESHOLD_DEF);
                Matrix<byte> resultMat = new Matrix<byte>(w, h, 0);
                byte[,] srcData = (byte[,])src;
                byte[,] resData = (byte[,])resultMat;
                // The outer loop runs over rows (i) and the inner loop over columns (j); both
                // arrays are indexed [x, y].
                for(int i = 0; i < h; i++) {
                    for(int j = 0; j < w; j++) {
                        // The comparison is >=, so with the default of 127 a pixel of 127 becomes
                        // 255 and 126 becomes 0; a threshold of 0 turns every pixel white.
                        resData[j, i] = (srcData[j, i] >= thresh) ? (byte)255 : (byte)0;
                    }
                }

                resultOP.UpdateToken(resultMat, tState, sourceT.Stream, sourceT.Index);
            } else {
                resultOP.UpdateTokenNotSet(sourceT.Stream, sourceT.Index);
            }
        }
    }
}
