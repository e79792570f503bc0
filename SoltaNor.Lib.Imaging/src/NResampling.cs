/*
 * Resizes a single-channel image held in a Matrix of byte, ushort or float to a width and height
 * taken from input ports, using one of four sampling methods. Work copies width, height and method
 * into fields and then hands the source token to filterHelper. The helper's three typed callbacks
 * read those fields, so the fields must be set before Process runs. Each callback allocates a
 * zero-filled result of the requested size and switches on method to a routine for its element
 * type. The bilinear and cubic routines share a per-row table of source positions and read
 * neighbours through SavePixel helpers that clamp coordinates to the image border.
 */
namespace SoltaNor.Lib.Imaging
{
    using System;

    using SoltaNor.Core;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Lib.Imaging.Filter;
    using SoltaNor.Model;
    using SoltaNor.Types.Base;

    [ResourceNodeInfo("Imaging")]
    public class NResampling : VisualNode
    {
        /// <summary>
        /// Pairs F, the integer part of a mapped source coordinate, with D, the offset of the
        /// coordinate from F. A negative F marks a row that mapped outside the source image.
        /// </summary>
        private struct KernelDescriptorPart
        {
            public int F;
            public float D;
        }
        /// <summary>
        /// Selects the routine that CalculateResult8Bit, 16Bit or 32Bit runs. Work passes
        /// NearestNeighbor as the fallback when the method port gives no value.
        /// </summary>
        public enum Method
        {
            /// <summary>
            /// Forward mapping: each source pixel is copied to the destination position it scales
            /// to, with no interpolation.
            /// </summary>
            Direct,
            NearestNeighbor,
            /// <summary>
            /// Blends the 2x2 source pixels around the point that the destination pixel maps back
            /// to.
            /// </summary>
            Bilinear,
            /// <summary>
            /// Blends the 4x4 source neighbourhood, using CubicConv first along x and then along y.
            /// </summary>
            Cubic
        }

        /// <summary>
        /// Used both as the port defaults and as the fallbacks that Work passes to GetValue.
        /// </summary>
        private const int DEF_WIDTH = 256;
        private const int DEF_HEIGHT = 256;
        private const Method DEF_METHOD = Method.NearestNeighbor;

        private readonly InPort widthIP;
        private readonly InPort heightIP;
        private readonly InPort methodIP;
        private readonly InPort sourceIP;

        private readonly OutPort resultOP;
        private readonly ImageFilterHelper filterHelper;

        /// <summary>
        /// Written by Work and read by the CalculateResult callbacks during the same Work call.
        /// They keep their values until the next Work call overwrites them.
        /// </summary>
        private int width;
        private int height;
        private Method method;

        public NResampling()
            : base(true, false)
        {
            // sourceIP below takes its accepted types from this helper, so the helper has to be
            // built before the ports are created.
            filterHelper = new ImageFilterHelper
                               {
                                   Filter8Bit = CalculateResult8Bit, 
                                   Filter16Bit = CalculateResult16Bit, 
                                   Filter32Bit = CalculateResult32Bit
                               };

            widthIP = new InPort(this, "width", typeof(int));
            heightIP = new InPort(this, "height", typeof(int));
            // The method port is optional, unlike width and height; Work supplies DEF_METHOD as
            // the fallback value when reading it.
            methodIP = new InPort(this, "method", typeof(Method)) { IsMandatory = false };
            sourceIP = new InPort(this, "source", filterHelper.SupportedTypes);
            resultOP = new OutPort(this, "result", sourceIP);
            
            this.AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Seeds the ports with the same values that Work uses as fallbacks.
            widthIP.UpdateToken(new Token(DEF_WIDTH));
            heightIP.UpdateToken(new Token(DEF_HEIGHT));
            methodIP.UpdateToken(new Token(DEF_METHOD));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            widthIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            heightIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
            methodIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 12));
        }

        public override void Work(TokenSet ts)
        {
            // These fields must be assigned before Process below, because the callbacks it invokes
            // read width, height and method from the fields instead of taking them as arguments.
            width = ts[widthIP].GetValue(DEF_WIDTH);
            height = ts[heightIP].GetValue(DEF_HEIGHT);
            method = ts[methodIP].GetValue(DEF_METHOD);

            // Process passes the source to the callback that matches its pixel type. The token it
            // returns becomes the content of the result port.
            resultOP.UpdateToken(filterHelper.Process(ts, sourceIP));
        }

        /// <summary>
        /// Cubic polynomial over the segment between f1 and f2, shaped by the outer samples f0 and
        /// f3, with d the offset into the segment. At d = 0 every term except f1 vanishes, and at d
        /// = 1 the coefficients sum to f2, so neighbouring segments meet. If all four samples are
        /// 50, the d^3, d^2 and d coefficients cancel and the result is 50 for any d. The result
        /// can leave the range of the samples, so the integer routines clamp it.
        /// </summary>
        private static float CubicConv(float d, float f0, float f1, float f2, float f3)
        {
            return (-f0 + f1 - f2 + f3) * (float)Math.Pow(d, 3) + 
                   (2 * f0 - 2 * f1 + f2 - f3) * (float)Math.Pow(d, 2) +
                   (-f0 + f2) * d + f1;
        }

        /// <summary>
        /// Reads src at (x, y) after clamping x into 0..w-1 and y into 0..h-1, so neighbours beyond
        /// the border repeat the edge pixel. For example, x = -1 reads column 0 and x = w reads
        /// column w-1. Both w and h must be at least 1.
        /// </summary>
        private static byte SavePixel8Bit(byte[,] src, int x, int y, int w, int h)
        {
            return src[Math.Min(Math.Max(0, x), w - 1), Math.Min(Math.Max(0, y), h - 1)];
        }

        private Matrix<byte> CalculateResult8Bit(Matrix<byte> source)
        {
            // A non-positive requested size yields null instead of a matrix.
            if ((width <= 0) || (height <= 0))
            {
                return null;
            }

            // The result starts at 0, so any destination pixel that a routine leaves unwritten
            // stays 0.
            Matrix<byte> result = new Matrix<byte>(width, height, 0);
            // A method value outside the four cases matches no branch, and the all-zero matrix is
            // returned.
            switch (method)
            {
                case Method.Direct:
                    CalculateDirect8Bit(source, result);
                    break;
                case Method.NearestNeighbor:
                    CalculateNearestNeighbor8Bit(source, result);
                    break;
                case Method.Bilinear:
                    CalculateBilinear8Bit(source, result);
                    break;
                case Method.Cubic:
                    CalculateCubic8Bit(source, result);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Maps forward: source pixel (x, y) is written to (floor(x*kx), floor(y*ky)). With sw = 4
        /// and dw = 8, kx = 2, so source columns 0..3 land on columns 0, 2, 4 and 6, and columns 1,
        /// 3, 5 and 7 keep the fill value 0. When shrinking, several source pixels hit the same
        /// destination pixel, and the one written last in the x-outer, y-inner loop order remains.
        /// </summary>
        private static void CalculateDirect8Bit(Matrix<byte> source, Matrix<byte> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            // Destination pixels per source pixel on each axis: a value above 1 enlarges and a
            // value below 1 shrinks.
            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            byte[,] src = (byte[,])source;
            byte[,] dst = (byte[,])result;

            // Holds the destination row for each source row, computed once rather than once per
            // column.
            int[] ys = new int[sh];
            for (int y = 0; y < sh; ++y)
            {
                ys[y] = (int)Math.Floor(y * ky);
            }

            for (int x = 0; x < sw; ++x)
            {
                // Computed once per source column and reused for every row of that column.
                int rx = (int)Math.Floor(x * kx);
                for (int y = 0; y < sh; ++y)
                {
                    dst[rx, ys[y]] = src[x, y];
                }
            }
        }

        /// <summary>
        /// Maps backward: destination pixel (x, y) reads source (floor(x/kx), floor(y/ky)), so
        /// every destination pixel is written. With sw = 4 and dw = 8, kx = 2, and destination
        /// columns 4 and 5 both read source column 2. With sw = 8 and dw = 4, kx = 0.5, and
        /// destination column 3 reads source column 6.
        /// </summary>
        private static void CalculateNearestNeighbor8Bit(Matrix<byte> source, Matrix<byte> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            byte[,] src = (byte[,])source;
            byte[,] dst = (byte[,])result;

            // Holds the source row for each destination row, moved out of the pixel loop. The
            // source column is still computed for every pixel.
            int[] ys = new int[dh];
            for (int y = 0; y < dh; ++y)
            {
                ys[y] = (int)Math.Floor(y / ky);
            }

            for (int y = 0; y < dh; ++y)
            {
                for (int x = 0; x < dw; ++x)
                {
                    int rx = (int)Math.Floor(x / kx);
                    dst[x, y] = src[rx, ys[y]];
                }
            }
        }

        /// <summary>
        /// Maps each destination pixel back to source coordinate (x/kx, y/ky) and blends the pixels
        /// at F and F+1 on each axis by the offsets D. It blends along x for two rows first, then
        /// blends those two results along y. Example: a source row of 10, 20 with sw = 2 and dw =
        /// 4. Destination x = 1 maps to 0.5, so F = 0 and D = 0.5, giving 15. Destination x = 3
        /// maps to 1.5, so F = 1, and the F+1 neighbour clamps back to column 1, giving 20.
        /// </summary>
        private static void CalculateBilinear8Bit(Matrix<byte> source, Matrix<byte> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            byte[,] src = (byte[,])source;
            byte[,] dst = (byte[,])result;

            // The row descriptors are built once and shared by every column.
            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                // A row whose source coordinate falls outside 0..sh-1 is marked with F = -1, and
                // the pixel loop skips it, leaving those pixels at 0. D is computed after the
                // mark, but skipped rows never use it.
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                // Example: with ky = 2, y = 3 gives p = 1.5, so F = 1 and D = 0.5.
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                // A column that maps outside the source is skipped entirely, so its pixels keep
                // the fill value.
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                // D lies in 0..1 here because F is the floor of p.
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    // k00 blends the upper row F and k10 blends the lower row F+1. The F+1 reads
                    // clamp at the right and bottom edges.
                    float k00 = (1 - xDescr.D) * SavePixel8Bit(src, xDescr.F, yf.F, sw, sh) + xDescr.D * SavePixel8Bit(src, xDescr.F + 1, yf.F, sw, sh);
                    float k10 = (1 - xDescr.D) * SavePixel8Bit(src, xDescr.F, yf.F + 1, sw, sh) + xDescr.D * SavePixel8Bit(src, xDescr.F + 1, yf.F + 1, sw, sh);
                    float k = (1 - yf.D) * k00 + yf.D * k10;
                    // k is a weighted average of byte values with weights that sum to 1, so it
                    // stays within 0..255. The cast only drops the fraction; for example, 15.7 is
                    // stored as 15.
                    dst[x, y] = (byte)k;
                }
            }
        }

        /// <summary>
        /// Uses the same backward mapping and row table as the bilinear routine, but each output
        /// pixel draws on the 4x4 neighbourhood from F-1 to F+2 on both axes. Four horizontal
        /// CubicConv passes over rows F-1 to F+2 give k00 to k30, and a vertical pass over those
        /// four values by the row offset gives the pixel. At the border SavePixel8Bit repeats the
        /// edge pixel: F-1 = -1 reads index 0, and an F+2 past the end reads the last index.
        /// </summary>
        private static void CalculateCubic8Bit(Matrix<byte> source, Matrix<byte> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            byte[,] src = (byte[,])source;
            byte[,] dst = (byte[,])result;

            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                // Out-of-range columns and marked rows are skipped exactly as in the bilinear
                // routine.
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    // Row F-1, interpolated across columns F-1 to F+2 by the column offset.
                    float k00 = CubicConv(xDescr.D, 
                        SavePixel8Bit(src, xDescr.F - 1, yf.F - 1, sw, sh), 
                        SavePixel8Bit(src, xDescr.F, yf.F - 1, sw, sh), 
                        SavePixel8Bit(src, xDescr.F + 1, yf.F - 1, sw, sh), 
                        SavePixel8Bit(src, xDescr.F + 2, yf.F - 1, sw, sh));
                    float k10 = CubicConv(xDescr.D,
                        SavePixel8Bit(src, xDescr.F - 1, yf.F, sw, sh),
                        SavePixel8Bit(src, xDescr.F, yf.F, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 1, yf.F, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 2, yf.F, sw, sh));
                    float k20 = CubicConv(xDescr.D,
                        SavePixel8Bit(src, xDescr.F - 1, yf.F + 1, sw, sh),
                        SavePixel8Bit(src, xDescr.F, yf.F + 1, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 1, yf.F + 1, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 2, yf.F + 1, sw, sh));
                    float k30 = CubicConv(xDescr.D,
                        SavePixel8Bit(src, xDescr.F - 1, yf.F + 2, sw, sh),
                        SavePixel8Bit(src, xDescr.F, yf.F + 2, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 1, yf.F + 2, sw, sh),
                        SavePixel8Bit(src, xDescr.F + 2, yf.F + 2, sw, sh));
                    // Vertical pass: interpolates the four horizontal results by the row offset.
                    float k = CubicConv(yf.D, k00, k10, k20, k30);
                    // The cubic can leave the sample range, so the value is clamped before the
                    // cast. For example, samples 255, 0, 0, 255 at d = 0.5 give -63.75, which is
                    // stored as 0.
                    dst[x, y] = (byte)Math.Min(255f, Math.Max(0f, k));
                }
            }
        }

        /// <summary>
        /// Same edge clamping as SavePixel8Bit, for ushort samples.
        /// </summary>
        private static ushort SavePixel16Bit(ushort[,] src, int x, int y, int w, int h)
        {
            return src[Math.Min(Math.Max(0, x), w - 1), Math.Min(Math.Max(0, y), h - 1)];
        }

        /// <summary>
        /// Mirrors CalculateResult8Bit for ushort pixels: null for a non-positive size, otherwise a
        /// zero-filled result that the selected routine fills.
        /// </summary>
        private Matrix<ushort> CalculateResult16Bit(Matrix<ushort> source)
        {
            if ((width <= 0) || (height <= 0))
            {
                return null;
            }

            Matrix<ushort> result = new Matrix<ushort>(width, height, 0);
            switch (method)
            {
                case Method.Direct:
                    CalculateDirect16Bit(source, result);
                    break;
                case Method.NearestNeighbor:
                    CalculateNearestNeighbor16Bit(source, result);
                    break;
                case Method.Bilinear:
                    CalculateBilinear16Bit(source, result);
                    break;
                case Method.Cubic:
                    CalculateCubic16Bit(source, result);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same forward mapping as CalculateDirect8Bit. Gaps stay 0 when enlarging, and later
        /// writes win when shrinking.
        /// </summary>
        private static void CalculateDirect16Bit(Matrix<ushort> source, Matrix<ushort> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            ushort[,] src = (ushort[,])source;
            ushort[,] dst = (ushort[,])result;

            int[] ys = new int[sh];
            for (int y = 0; y < sh; ++y)
            {
                ys[y] = (int)Math.Floor(y * ky);
            }

            for (int x = 0; x < sw; ++x)
            {
                int rx = (int)Math.Floor(x * kx);
                for (int y = 0; y < sh; ++y)
                {
                    dst[rx, ys[y]] = src[x, y];
                }
            }
        }

        /// <summary>
        /// Same backward mapping as CalculateNearestNeighbor8Bit, so every destination pixel is
        /// written.
        /// </summary>
        private static void CalculateNearestNeighbor16Bit(Matrix<ushort> source, Matrix<ushort> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            ushort[,] src = (ushort[,])source;
            ushort[,] dst = (ushort[,])result;

            int[] ys = new int[dh];
            for (int y = 0; y < dh; ++y)
            {
                ys[y] = (int)Math.Floor(y / ky);
            }

            for (int y = 0; y < dh; ++y)
            {
                for (int x = 0; x < dw; ++x)
                {
                    int rx = (int)Math.Floor(x / kx);
                    dst[x, y] = src[rx, ys[y]];
                }
            }
        }

        /// <summary>
        /// Same 2x2 blend, edge handling and skipped rows and columns as CalculateBilinear8Bit,
        /// applied to 16-bit samples.
        /// </summary>
        private static void CalculateBilinear16Bit(Matrix<ushort> source, Matrix<ushort> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            ushort[,] src = (ushort[,])source;
            ushort[,] dst = (ushort[,])result;

            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    float k00 = (1 - xDescr.D) * SavePixel16Bit(src, xDescr.F, yf.F, sw, sh) + xDescr.D * SavePixel16Bit(src, xDescr.F + 1, yf.F, sw, sh);
                    float k10 = (1 - xDescr.D) * SavePixel16Bit(src, xDescr.F, yf.F + 1, sw, sh) + xDescr.D * SavePixel16Bit(src, xDescr.F + 1, yf.F + 1, sw, sh);
                    float k = (1 - yf.D) * k00 + yf.D * k10;
                    // A weighted average of ushort values stays within 0..65535, so the cast needs
                    // no clamp and only drops the fraction.
                    dst[x, y] = (ushort)k;
                }
            }
        }

        /// <summary>
        /// Same 4x4 cubic scheme and border clamping as CalculateCubic8Bit, applied to 16-bit
        /// samples.
        /// </summary>
        private static void CalculateCubic16Bit(Matrix<ushort> source, Matrix<ushort> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            ushort[,] src = (ushort[,])source;
            ushort[,] dst = (ushort[,])result;

            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    float k00 = CubicConv(xDescr.D,
                        SavePixel16Bit(src, xDescr.F - 1, yf.F - 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F, yf.F - 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 1, yf.F - 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 2, yf.F - 1, sw, sh));
                    float k10 = CubicConv(xDescr.D,
                        SavePixel16Bit(src, xDescr.F - 1, yf.F, sw, sh),
                        SavePixel16Bit(src, xDescr.F, yf.F, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 1, yf.F, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 2, yf.F, sw, sh));
                    float k20 = CubicConv(xDescr.D,
                        SavePixel16Bit(src, xDescr.F - 1, yf.F + 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F, yf.F + 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 1, yf.F + 1, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 2, yf.F + 1, sw, sh));
                    float k30 = CubicConv(xDescr.D,
                        SavePixel16Bit(src, xDescr.F - 1, yf.F + 2, sw, sh),
                        SavePixel16Bit(src, xDescr.F, yf.F + 2, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 1, yf.F + 2, sw, sh),
                        SavePixel16Bit(src, xDescr.F + 2, yf.F + 2, sw, sh));
                    float k = CubicConv(yf.D, k00, k10, k20, k30);
                    // Clamped to the ushort range because the cubic can overshoot. For example,
                    // samples 0, 65535, 65535, 0 at d = 0.5 give 81918.75, which is stored as
                    // 65535.
                    dst[x, y] = (ushort)Math.Min(65535f, Math.Max(0f, k));
                }
            }
        }

        /// <summary>
        /// Float version of the edge-clamping reader; it returns the sample without conversion.
        /// </summary>
        private static float SavePixel32Bit(float[,] src, int x, int y, int w, int h)
        {
            return src[Math.Min(Math.Max(0, x), w - 1), Math.Min(Math.Max(0, y), h - 1)];
        }

        /// <summary>
        /// Float version of the dispatcher. The result starts at 0f, which unwritten pixels keep.
        /// </summary>
        private Matrix<float> CalculateResult32Bit(Matrix<float> source)
        {
            if ((width <= 0) || (height <= 0))
            {
                return null;
            }

            Matrix<float> result = new Matrix<float>(width, height, 0f);
            switch (method)
            {
                case Method.Direct:
                    CalculateDirect32Bit(source, result);
                    break;
                case Method.NearestNeighbor:
                    CalculateNearestNeighbor32Bit(source, result);
                    break;
                case Method.Bilinear:
                    CalculateBilinear32Bit(source, result);
                    break;
                case Method.Cubic:
                    CalculateCubic32Bit(source, result);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same forward mapping as CalculateDirect8Bit, applied to float pixels.
        /// </summary>
        private static void CalculateDirect32Bit(Matrix<float> source, Matrix<float> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            float[,] src = (float[,])source;
            float[,] dst = (float[,])result;

            int[] ys = new int[sh];
            for (int y = 0; y < sh; ++y)
            {
                ys[y] = (int)Math.Floor(y * ky);
            }

            for (int x = 0; x < sw; ++x)
            {
                int rx = (int)Math.Floor(x * kx);
                for (int y = 0; y < sh; ++y)
                {
                    dst[rx, ys[y]] = src[x, y];
                }
            }
        }

        /// <summary>
        /// Same backward mapping as CalculateNearestNeighbor8Bit, applied to float pixels.
        /// </summary>
        private static void CalculateNearestNeighbor32Bit(Matrix<float> source, Matrix<float> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            float[,] src = (float[,])source;
            float[,] dst = (float[,])result;

            int[] ys = new int[dh];
            for (int y = 0; y < dh; ++y)
            {
                ys[y] = (int)Math.Floor(y / ky);
            }

            for (int y = 0; y < dh; ++y)
            {
                for (int x = 0; x < dw; ++x)
                {
                    int rx = (int)Math.Floor(x / kx);
                    dst[x, y] = src[rx, ys[y]];
                }
            }
        }

        /// <summary>
        /// Same bilinear blend as CalculateBilinear8Bit, applied to float pixels.
        /// </summary>
        private static void CalculateBilinear32Bit(Matrix<float> source, Matrix<float> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            float[,] src = (float[,])source;
            float[,] dst = (float[,])result;

            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    float k00 = (1 - xDescr.D) * SavePixel32Bit(src, xDescr.F, yf.F, sw, sh) + xDescr.D * SavePixel32Bit(src, xDescr.F + 1, yf.F, sw, sh);
                    float k10 = (1 - xDescr.D) * SavePixel32Bit(src, xDescr.F, yf.F + 1, sw, sh) + xDescr.D * SavePixel32Bit(src, xDescr.F + 1, yf.F + 1, sw, sh);
                    float k = (1 - yf.D) * k00 + yf.D * k10;
                    // Stored without rounding or clamping, so the fractional part is kept.
                    dst[x, y] = k;
                }
            }
        }

        /// <summary>
        /// Same 4x4 cubic scheme as CalculateCubic8Bit, applied to float pixels.
        /// </summary>
        private static void CalculateCubic32Bit(Matrix<float> source, Matrix<float> result)
        {
            int sw = source.Width;
            int sh = source.Height;

            int dw = result.Width;
            int dh = result.Height;

            float kx = (float)dw / sw;
            float ky = (float)dh / sh;

            float[,] src = (float[,])source;
            float[,] dst = (float[,])result;

            KernelDescriptorPart[] yDescr = new KernelDescriptorPart[dh];
            float p;

            for (int y = 0; y < dh; ++y)
            {
                p = y / ky;
                yDescr[y].F = (int)Math.Floor(p);
                if ((yDescr[y].F < 0) || (yDescr[y].F >= sh))
                {
                    yDescr[y].F = -1;
                }
                yDescr[y].D = p - yDescr[y].F;
            }

            KernelDescriptorPart xDescr;

            for (int x = 0; x < dw; ++x)
            {
                p = x / kx;
                xDescr.F = (int)Math.Floor(p);
                if ((xDescr.F < 0) || (xDescr.F >= sw))
                {
                    continue;
                }
                xDescr.D = p - xDescr.F;
                for (int y = 0; y < dh; ++y)
                {
                    KernelDescriptorPart yf = yDescr[y];
                    if (yf.F < 0)
                    {
                        continue;
                    }
                    float k00 = CubicConv(xDescr.D,
                        SavePixel32Bit(src, xDescr.F - 1, yf.F - 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F, yf.F - 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 1, yf.F - 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 2, yf.F - 1, sw, sh));
                    float k10 = CubicConv(xDescr.D,
                        SavePixel32Bit(src, xDescr.F - 1, yf.F, sw, sh),
                        SavePixel32Bit(src, xDescr.F, yf.F, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 1, yf.F, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 2, yf.F, sw, sh));
                    float k20 = CubicConv(xDescr.D,
                        SavePixel32Bit(src, xDescr.F - 1, yf.F + 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F, yf.F + 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 1, yf.F + 1, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 2, yf.F + 1, sw, sh));
                    float k30 = CubicConv(xDescr.D,
                        SavePixel32Bit(src, xDescr.F - 1, yf.F + 2, sw, sh),
                        SavePixel32Bit(src, xDescr.F, yf.F + 2, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 1, yf.F + 2, sw, sh),
                        SavePixel32Bit(src, xDescr.F + 2, yf.F + 2, sw, sh));
                    float k = CubicConv(yf.D, k00, k10, k20, k30);
                    // Stored without clamping, so cubic overshoot remains in the float output;
                    // samples 255, 0, 0, 255 at d = 0.5 leave -63.75 here.
                    dst[x, y] = k;
                }
            }
        }
    }
}
