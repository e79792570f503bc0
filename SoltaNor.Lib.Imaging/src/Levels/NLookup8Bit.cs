/*
 * Applies a caller-supplied byte lookup table to every pixel of an 8-bit image. Work reads the
 * table port, turns it into the shared transfer array via BuildTransfer, then hands the source to
 * the filter helper, which calls CalculateResult with the image matrix. CalculateResult reads
 * transfer, so BuildTransfer must run first in each Work call. If no table arrives, the result is
 * marked not set for that stream and index.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Levels {
    [ResourceNodeInfo("Imaging_Levels")]
    public class NLookup8Bit : VisualNode {
        readonly InPort srcIP;
        readonly InPort tableIP;
        readonly OutPort resOP;

        readonly ImageFilterHelper filterHelper;
        /// <summary>
        /// Lookup array read by CalculateResult. After BuildTransfer it always has at least 256
        /// entries, so any byte pixel value is a valid index.
        /// </summary>
        private byte[] transfer;

        public NLookup8Bit() : base(true, false) {
            filterHelper = new ImageFilterHelper() {
                Filter8Bit = new ImageFilterHelper.ImageFilter<Byte>(CalculateResult)
            };
            tableIP = new InPort(this, "table", typeof(Vector<byte>));
            srcIP = new InPort(this, "source", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "result", srcIP);
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            tableIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
        }

        public override void Work(TokenSet ts) {
            Vector<byte> inTrans = ts[tableIP].GetValue<Vector<byte>>(null);
            if (inTrans == null) {
                resOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }
            BuildTransfer(inTrans);

            resOP.UpdateToken(filterHelper.Process(ts, srcIP));
        }

        private void BuildTransfer(Vector<byte> func) {
            // Tables with 256 or more entries are used as they are, and only the first 256 entries
            // are ever indexed.
            if (func.Length >= 256) {
                transfer = func;
                return;
            }

            // Shorter tables are padded: a 100-entry table fills indices 0..99 and the remaining
            // entries stay zero, so pixel values of 100 and above map to 0.
            byte[] trans = new byte[256];
            byte[] f = func;
            for (int i = 0; i < 255; i++) {
                if (i < func.Length) {
                    trans[i] = f[i];
                } else {
                    trans[i] = 0;
                }
            }
            transfer = trans;
        }

        Matrix<byte> CalculateResult(Matrix<byte> source) {
            int w = source.Width;
            int h = source.Height;

            Matrix<byte> res = new Matrix<byte>(source.Width, source.Height);

            byte[,] s = source;
            byte[,] r = res;
            for (int j = 0; j < h; j++) {
                for (int i = 0; i < w; i++) {
                    // Each output pixel is the table entry at the source pixel's value, so a
                    // source value of 37 becomes transfer[37].
                    r[i, j] = transfer[s[i, j]];
                }
            }

            return res;
        }
    }
}
