/*
 * Computes a locally adaptive threshold map for an 8-bit matrix. Work splits the image into a grid
 * of tiles and derives one threshold per tile from that tile's histogram valleys. Each pixel then
 * takes its tile's threshold, or, in smooth mode, a bilinear blend of the four nearest tile
 * thresholds. Work fills the shared fields (grid size, tile size dx/dy, the tVals table and the
 * smooth flag) before calling CalcPixel, which reads them, so CalcPixel is only meaningful after
 * the table has been filled in the same call. The grid size defaults to 4 by 4 and is capped by
 * the image size. Unset inputs or a null image give a NotSet token.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

using SoltaNor.Types.Imaging;
using SoltaNor.Types.Base;
using System.Linq;
using System.Collections.Generic;

namespace SoltaNor.Lib.Imaging.Segmentation {
    [ResourceNodeInfo("Imaging_Segmentation")]
    public class NRasterHistoThreshold : VisualNode {
        private readonly InPort bitmapIP;
        private readonly InPort xRasterIP;
        private readonly InPort yRasterIP;
        private readonly InPort smoothIP;
        private readonly OutPort bitmapOP;

        private const int X_RASTER_DEF = 4;
        private const int Y_RASTER_DEF = 4;
        private const bool SMOOTH_DEF = false;

        /// <summary>
        /// Per-call state written by Work and read by CalcThresholdFor and CalcPixel.
        /// </summary>
        private int srcW;
        private int srcH;
        private int xRaster;
        private int yRaster;
        /// <summary>
        /// Tile thresholds indexed [row, column], the opposite order from the pixel arrays, which
        /// use [x, y].
        /// </summary>
        private byte[,] tVals;
        private int rW;
        private int rH;
        /// <summary>
        /// Tile width and height as floats, so the grid spans the whole image. CalcPixel declares
        /// locals with the same names and reaches these fields through this.
        /// </summary>
        private float dx;
        private float dy;
        private bool smooth;

        /// <summary>
        /// Ctor, set ip/op/dependencies
        /// </summary>
        public NRasterHistoThreshold()
            : base(true, false) {
            bitmapIP = new InPort(this, "image", typeof(Matrix<byte>));
            xRasterIP = new InPort(this, "xRaster", typeof(int));
            xRasterIP.IsMandatory = false;
            yRasterIP = new InPort(this, "yRaster", typeof(int));
            yRasterIP.IsMandatory = false;
            smoothIP = new InPort(this, "smooth", typeof(bool));
            smoothIP.IsMandatory = false;
            bitmapOP = new OutPort(this, "thresholds", typeof(Matrix<byte>));
            AttachExtension(new InPortPersistenceExt());

        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();
            xRasterIP.UpdateToken(new Token(X_RASTER_DEF));
            yRasterIP.UpdateToken(new Token(Y_RASTER_DEF));
            smoothIP.UpdateToken(new Token(SMOOTH_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            bitmapIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            xRasterIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            yRasterIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
            smoothIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 12));
        }

        public override void Work(TokenSet ts) {
            TokenState tState = ts.MinTokenState;
            Token inT = ts[bitmapIP];

            if(tState != TokenState.NotSet) {
                var src = inT.GetValue<Matrix<byte>>(null);
                var inData = (byte[,])src;

                xRaster = ts[xRasterIP].GetValue<int>(X_RASTER_DEF);
                yRaster = ts[yRasterIP].GetValue<int>(Y_RASTER_DEF);
                smooth = ts[smoothIP].GetValue<bool>(SMOOTH_DEF);

                if(src != null) {
                    srcW = src.Width;
                    srcH = src.Height;

                    // calculate the procedure-res
                    rW = xRaster;
                    rH = yRaster;

                    // Caps the tile grid so each tile is at least 8 pixels wide and high where the
                    // image allows, keeping at least one tile. For srcW = 20 the cap is 2, so a
                    // requested xRaster of 4 becomes 2.
                    if(rW > srcW / 8) rW = srcW / 8;
                    if(rH > srcH / 8) rH = srcH / 8;
                    // An image narrower than 8 pixels gives srcW / 8 = 0, and this floor restores
                    // a single tile that covers the full width.
                    if(rW < 1) rW = 1;
                    if(rH < 1) rH = 1;

                    // alloc the new threshold space
                    tVals = new byte[rH, rW];

                    // Example: srcW = 100 with rW = 4 gives dx = 25. For srcW = 50 the result is
                    // dx = 12.5, so the truncated tile rectangles start at 0, 12, 25 and 37, each
                    // 12 pixels wide.
                    dx = (float)srcW / (float)rW;
                    dy = (float)srcH / (float)rH;
                    // calc the thresholds
                    for(int i = 0; i < rH; i++) {
                        for(int j = 0; j < rW; j++) {
                            // The rectangle origin is (j * dx, i * dy), so x runs along columns,
                            // matching the [x, y] access in CalcHistogramm.
                            tVals[i, j] = CalcThresholdFor(inData, new Rectangle((int)(j * dx), (int)(i * dy), (int)dx, (int)dy));
                        }
                    }

                    Matrix<byte> resultMat = new Matrix<byte>(srcW, srcH, 0);
                    byte[,] resData = (byte[,])resultMat;

                    for(int i = 0; i < srcH; i++) {
                        for(int j = 0; j < srcW; j++) {
                            // Every output pixel gets a threshold from CalcPixel, including pixels
                            // that lie outside every truncated tile rectangle.
                            resData[j, i] = CalcPixel(j, i);
                        }
                    }

                    bitmapOP.UpdateToken(resultMat, tState, inT.Stream, inT.Index);
                } else {
                    bitmapOP.UpdateTokenNotSet(inT.Stream, inT.Index);
                }
            } else {
                bitmapOP.UpdateTokenNotSet(inT.Stream, inT.Index);
            }
        }

        /// <summary>
        /// Returns the middle valley of the tile's histogram. A bin counts as low when its count is
        /// no more than the smallest bin count plus 1% of the tile area. Each run of consecutive
        /// low bins is recorded by its midpoint.
        /// </summary>
        private byte CalcThresholdFor(byte[,] src, Rectangle r) {
            int[] histogramm = CalcHistogramm(src, r);
            // The 1% is integer division: a 10x10 tile adds 1, so with some empty bin present the
            // cutoff is 1.
            var min = histogramm.Min() + (r.Width * r.Height) / 100;

            List<byte> allMax = new List<byte>();

            int begin = -1;
            // The scan starts at bin 1, so bin 0 never opens or closes a run.
            for(int i = 1; i < 256; i++) {
                if(histogramm[i] <= min) {
                    if(begin == -1)
                        begin = i;
                } else {
                    if(begin != -1) {
                        // The midpoint of a run from begin to i - 1. Example: nonzero bins only at
                        // 50 and 200 produce runs 1..49, 51..199 and 201..255, with midpoints 25
                        // and 125.
                        allMax.Add((byte)(((i - begin) / 2) + begin));
                        begin = -1;
                    }
                }
            }
            // A run still open at 255 is closed as if it ended at 256, giving (256 - 201) / 2 +
            // 201 = 228 in the example.
            if(begin != -1) { allMax.Add((byte)(((256 - begin) / 2) + begin)); }

            // Picks the middle entry, or the upper one of the two middle entries when the count is
            // even. In the example, [25, 125, 228] returns 125.
            return allMax[allMax.Count / 2];
        }

        /// <summary>
        /// Counts pixel values inside the rectangle. Right and Bottom are exclusive bounds.
        /// </summary>
        private int[] CalcHistogramm(byte[,] src, Rectangle r) {
            int[] histo = new int[256];

            for(int y = r.Top; y < r.Bottom; y++) {
                for(int x = r.Left; x < r.Right; x++) {
                    histo[src[x, y]]++;
                }
            }

            return histo;
        }

        /// <summary>
        /// Looks up a pixel's threshold from tVals using the dx, dy, rW, rH and smooth fields that
        /// Work has set.
        /// </summary>
        private byte CalcPixel(int x, int y) {
            int xr, yr, xr1, yr1;
            float dx, dy, val;

            // The half-tile shift aligns tile centres with whole indices. Example with dx = 25: x
            // = 40 becomes 28, giving xr = 1 and a fraction of 0.12, so the result is 0.88 of tile
            // 1 plus 0.12 of tile 2.
            if(smooth) {
                x -= (int)(this.dx / 2.0f);
                y -= (int)(this.dy / 2.0f);
                xr = (int)(x / this.dx);
                yr = (int)(y / this.dy);
                // At the right or bottom edge the neighbour stays the last tile, so the blend
                // reuses the edge value. For x = 99 with rW = 4, both xr and xr1 are 3.
                xr1 = xr < rW - 1 ? xr + 1 : xr;
                yr1 = yr < rH - 1 ? yr + 1 : yr;

                if(xr < 0) xr = 0;
                if(xr >= rW) xr = rW - 1;
                if(yr < 0) yr = 0;
                if(yr >= rH) yr = rH - 1;

                // The fraction across the tile. Near the top-left edge, x goes negative (x = 0, dx
                // = 25 gives -12). The fraction is then held at 0, so the edge tile value is kept.
                dx = (x % this.dx) / this.dx;
                dy = (y % this.dy) / this.dy;
                if(dx < 0) dx = 0.0f;
                if(dy < 0) dy = 0.0f;

                // The four bilinear weights always sum to 1.
                val = tVals[yr, xr] * (1.0f - dx) * (1.0f - dy) +
                    tVals[yr, xr1] * dx * (1.0f - dy) +
                    tVals[yr1, xr] * (1.0f - dx) * dy +
                    tVals[yr1, xr1] * dx * dy;

                // Keeps the blend inside the byte range.
                if(val < 0) val = 0.0f;
                if(val > 255.0f) val = 255.0f;
                return (byte)val;
            } else {
                // Without smoothing, each pixel takes its own tile's threshold. The guards keep
                // the truncated index inside the table.
                xr = (int)(x / this.dx);
                if(xr >= rW) xr = rW - 1;
                if(xr < 0) xr = 0;

                yr = (int)(y / this.dy);
                if(yr >= rH) yr = rH - 1;
                if(yr < 0) yr = 0;

                return tVals[yr, xr];
            }
        }
    }
}
