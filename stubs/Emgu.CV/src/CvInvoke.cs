// Stand-in for Emgu CV 2 (Emgu.CV.dll): the CvInvoke functions 017 calls. Each works on the images behind
// the pointers it is given, in managed code, with OpenCV's rules: values saturate to the destination depth,
// a mask (8-bit, one channel, IntPtr.Zero for none) limits which pixels are written, filters read borders
// as OpenCV does (reflected for derivatives and pyramids, replicated for cvSmooth), the DFT packs a real
// spectrum in CCS layout and the DCT is orthonormal.
using System;
using System.Collections.Generic;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        #region Helpers

        private delegate double PixelOp(int r, int c, int ch);
        private delegate long BitsOp(int r, int c, int ch);

        private static PixelArray Dst(IntPtr dst)
        {
            PixelArray d = PixelArray.Of(dst);
            if (d == null)
                throw new ArgumentNullException("dst");
            return d;
        }

        /// <summary>A source that must have the size and channel count of d.</summary>
        private static PixelArray Like(IntPtr src, PixelArray d)
        {
            PixelArray a = PixelArray.Of(src);
            if (a == null)
                throw new ArgumentNullException("src");
            if (!a.SameSize(d) || a.Channels != d.Channels)
                throw new ArgumentException("The sizes or channel counts of the input arguments do not match.");
            return a;
        }

        private static PixelArray Mask(IntPtr mask, PixelArray d)
        {
            PixelArray m = PixelArray.Of(mask);
            if (m != null && (!m.SameSize(d) || !m.IsByte || m.Channels != 1))
                throw new ArgumentException("The mask must be an 8-bit single-channel image of the destination's size.");
            return m;
        }

        /// <summary>A destination that must be an 8-bit single-channel mask of src's size.</summary>
        private static PixelArray MaskDst(IntPtr dst, PixelArray a)
        {
            PixelArray d = Dst(dst);
            if (!d.SameSize(a) || !d.IsByte || d.Channels != 1)
                throw new ArgumentException("The destination must be an 8-bit single-channel image of the source's size.");
            return d;
        }

        private static void Map(PixelArray d, PixelArray mask, PixelOp op)
        {
            for (int r = 0; r < d.Rows; r++)
                for (int c = 0; c < d.Cols; c++)
                {
                    if (mask != null && mask[r, c, 0] == 0)
                        continue;
                    for (int ch = 0; ch < d.Channels; ch++)
                        d[r, c, ch] = op(r, c, ch);
                }
        }

        private static void MapBits(PixelArray d, PixelArray mask, BitsOp op)
        {
            for (int r = 0; r < d.Rows; r++)
                for (int c = 0; c < d.Cols; c++)
                {
                    if (mask != null && mask[r, c, 0] == 0)
                        continue;
                    for (int ch = 0; ch < d.Channels; ch++)
                        d.SetBits(r, c, ch, op(r, c, ch));
                }
        }

        private static double[,,] Load(PixelArray a)
        {
            double[,,] b = new double[a.Rows, a.Cols, a.Channels];
            for (int r = 0; r < a.Rows; r++)
                for (int c = 0; c < a.Cols; c++)
                    for (int ch = 0; ch < a.Channels; ch++)
                        b[r, c, ch] = a[r, c, ch];
            return b;
        }

        private static void Store(double[,,] b, PixelArray d)
        {
            Map(d, null, (r, c, ch) => b[r, c, ch]);
        }

        /// <summary>Index i of a line of n values, read beyond its ends by replication or by reflection
        /// without repeating the edge (OpenCV's BORDER_REPLICATE and BORDER_REFLECT_101).</summary>
        private static int Border(int i, int n, bool replicate)
        {
            if (n == 1)
                return 0;
            if (replicate)
                return i < 0 ? 0 : i >= n ? n - 1 : i;
            while (i < 0 || i >= n)
                i = i < 0 ? -i : 2 * n - 2 - i;
            return i;
        }

        #endregion

        #region Arithmetic and logic

        public static void cvAdd(IntPtr src1, IntPtr src2, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            Map(d, Mask(mask, d), (r, c, ch) => a[r, c, ch] + b[r, c, ch]);
        }

        public static void cvSub(IntPtr src1, IntPtr src2, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            Map(d, Mask(mask, d), (r, c, ch) => a[r, c, ch] - b[r, c, ch]);
        }

        public static void cvAddS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, Mask(mask, d), (r, c, ch) => a[r, c, ch] + a.Cast(value[ch]));
        }

        public static void cvSubS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, Mask(mask, d), (r, c, ch) => a[r, c, ch] - a.Cast(value[ch]));
        }

        public static void cvSubRS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, Mask(mask, d), (r, c, ch) => a.Cast(value[ch]) - a[r, c, ch]);
        }

        public static void cvMul(IntPtr src1, IntPtr src2, IntPtr dst, double scale)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            Map(d, null, (r, c, ch) => scale * a[r, c, ch] * b[r, c, ch]);
        }

        public static void cvMax(IntPtr src1, IntPtr src2, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            Map(d, null, (r, c, ch) => Math.Max(a[r, c, ch], b[r, c, ch]));
        }

        public static void cvMin(IntPtr src1, IntPtr src2, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            Map(d, null, (r, c, ch) => Math.Min(a[r, c, ch], b[r, c, ch]));
        }

        public static void cvMaxS(IntPtr src, double value, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, null, (r, c, ch) => Math.Max(a[r, c, ch], a.Cast(value)));
        }

        public static void cvMinS(IntPtr src, double value, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, null, (r, c, ch) => Math.Min(a[r, c, ch], a.Cast(value)));
        }

        public static void cvAnd(IntPtr src1, IntPtr src2, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) & b.Bits(r, c, ch));
        }

        public static void cvOr(IntPtr src1, IntPtr src2, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) | b.Bits(r, c, ch));
        }

        public static void cvXor(IntPtr src1, IntPtr src2, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src1, d), b = Like(src2, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) ^ b.Bits(r, c, ch));
        }

        public static void cvAndS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) & a.ToBits(value[ch]));
        }

        public static void cvOrS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) | a.ToBits(value[ch]));
        }

        public static void cvXorS(IntPtr src, MCvScalar value, IntPtr dst, IntPtr mask)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            MapBits(d, Mask(mask, d), (r, c, ch) => a.Bits(r, c, ch) ^ a.ToBits(value[ch]));
        }

        public static void cvNot(IntPtr src, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            MapBits(d, null, (r, c, ch) => ~a.Bits(r, c, ch));
        }

        #endregion

        #region Comparison and threshold

        /// <summary>dst = 255 where src (one channel) compares to value as cmpOp says, else 0.</summary>
        public static void cvCmpS(IntPtr src, double value, IntPtr dst, CMP_TYPE cmpOp)
        {
            PixelArray a = PixelArray.Of(src), d = MaskDst(dst, a);
            if (a.Channels != 1)
                throw new ArgumentException("cvCmpS needs a single-channel source.");
            Map(d, null, (r, c, ch) =>
            {
                double v = a[r, c, 0];
                bool hit;
                switch (cmpOp)
                {
                    case CMP_TYPE.CV_CMP_EQ: hit = v == value; break;
                    case CMP_TYPE.CV_CMP_GT: hit = v > value; break;
                    case CMP_TYPE.CV_CMP_GE: hit = v >= value; break;
                    case CMP_TYPE.CV_CMP_LT: hit = v < value; break;
                    case CMP_TYPE.CV_CMP_LE: hit = v <= value; break;
                    case CMP_TYPE.CV_CMP_NE: hit = v != value; break;
                    default: throw new ArgumentException("Unknown comparison " + cmpOp);
                }
                return hit ? 255 : 0;
            });
        }

        /// <summary>dst = 255 where every channel of src lies within [lower, upper], else 0.</summary>
        public static void cvInRangeS(IntPtr src, MCvScalar lower, MCvScalar upper, IntPtr dst)
        {
            PixelArray a = PixelArray.Of(src), d = MaskDst(dst, a);
            Map(d, null, (r, c, unused) =>
            {
                for (int ch = 0; ch < a.Channels; ch++)
                {
                    double v = a[r, c, ch];
                    if (v < lower[ch] || v > upper[ch])
                        return 0;
                }
                return 255;
            });
        }

        /// <summary>Applies a fixed threshold to each value and returns the threshold used
        /// (with CV_THRESH_OTSU, the one computed from the histogram of an 8-bit image).</summary>
        public static double cvThreshold(IntPtr src, IntPtr dst, double threshold, double maxValue, THRESH thresholdType)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            if (((int)thresholdType & (int)THRESH.CV_THRESH_OTSU) != 0)
                threshold = Otsu(a);
            else if (a.IsInteger)
                threshold = Math.Floor(threshold);
            THRESH type = (THRESH)((int)thresholdType & 7);
            Map(d, null, (r, c, ch) =>
            {
                double v = a[r, c, ch];
                bool above = v > threshold;
                switch (type)
                {
                    case THRESH.CV_THRESH_BINARY: return above ? maxValue : 0;
                    case THRESH.CV_THRESH_BINARY_INV: return above ? 0 : maxValue;
                    case THRESH.CV_THRESH_TRUNC: return above ? threshold : v;
                    case THRESH.CV_THRESH_TOZERO: return above ? v : 0;
                    case THRESH.CV_THRESH_TOZERO_INV: return above ? 0 : v;
                    default: throw new ArgumentException("Unknown threshold type " + thresholdType);
                }
            });
            return threshold;
        }

        /// <summary>The threshold t of an 8-bit single-channel image that maximises the between-class
        /// variance of the classes v &lt;= t and v &gt; t.</summary>
        private static double Otsu(PixelArray a)
        {
            if (!a.IsByte || a.Channels != 1)
                throw new ArgumentException("Otsu's method needs an 8-bit single-channel image.");
            double[] hist = new double[256];
            for (int r = 0; r < a.Rows; r++)
                for (int c = 0; c < a.Cols; c++)
                    hist[(int)a[r, c, 0]]++;
            double total = a.Rows * a.Cols, sumAll = 0;
            for (int i = 0; i < 256; i++)
                sumAll += i * hist[i];
            double w0 = 0, sum0 = 0, best = -1, bestT = 0;
            for (int t = 0; t < 256; t++)
            {
                w0 += hist[t];
                sum0 += t * hist[t];
                double w1 = total - w0;
                if (w0 == 0 || w1 == 0)
                    continue;
                double m0 = sum0 / w0, m1 = (sumAll - sum0) / w1;
                double between = w0 * w1 * (m0 - m1) * (m0 - m1);
                if (between > best)
                {
                    best = between;
                    bestT = t;
                }
            }
            return bestT;
        }

        #endregion

        #region Per-value functions

        /// <summary>dst = src * scale + shift.</summary>
        public static void cvConvertScale(IntPtr src, IntPtr dst, double scale, double shift)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, null, (r, c, ch) => a[r, c, ch] * scale + shift);
        }

        /// <summary>dst = src^power; for a power that is no integer, |src|^power.</summary>
        public static void cvPow(IntPtr src, IntPtr dst, double power)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            bool integer = power == Math.Floor(power);
            Map(d, null, (r, c, ch) => Math.Pow(integer ? a[r, c, ch] : Math.Abs(a[r, c, ch]), power));
        }

        public static void cvExp(IntPtr src, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Map(d, null, (r, c, ch) => Math.Exp(a[r, c, ch]));
        }

        /// <summary>dst = ln |src|.</summary>
        public static void cvLog(IntPtr src, IntPtr dst)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            // For a zero value OpenCV documents a large negative number, about -700, as the
            // result; this stub gives Math.Log(0), which is negative infinity.
            Map(d, null, (r, c, ch) => Math.Log(Math.Abs(a[r, c, ch])));
        }

        #endregion

        #region DFT and DCT

        /// <summary>Discrete Fourier transform of a real single-channel image. The forward transform
        /// writes the spectrum packed in CCS layout (as OpenCV does); the inverse reads that layout back
        /// to a real image. CV_DXT_INV_SCALE divides by the number of pixels. nonzeroRows is a speed
        /// hint that this implementation does not need.</summary>
        public static void cvDFT(IntPtr src, IntPtr dst, CV_DXT flags, int nonzeroRows)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            // OpenCV's cvDFT also transforms two-channel complex arrays and can write a complex
            // spectrum; this stub throws NotSupportedException for anything but one channel.
            if (a.Channels != 1)
                throw new NotSupportedException("cvDFT is implemented for single-channel (real) images.");
            bool inverse = ((int)flags & 1) != 0, scale = ((int)flags & 2) != 0;
            double[,] b = Plane(a);
            int rows = a.Rows, cols = a.Cols;
            if (!inverse)
                for (int r = 0; r < rows; r++)
                    SetRow(b, r, PackReal(Row(b, r)));
            for (int c = 0; c < cols; c++)
            {
                if (c == 0 || (cols % 2 == 0 && c == cols - 1))
                {
                    double[] col = Col(b, c);
                    SetCol(b, c, inverse ? UnpackReal(col) : PackReal(col));
                }
                else
                {
                    double[] re = Col(b, c), im = Col(b, c + 1);
                    Dft(re, im, inverse);
                    SetCol(b, c, re);
                    SetCol(b, c + 1, im);
                    c++;
                }
            }
            if (inverse)
                for (int r = 0; r < rows; r++)
                    SetRow(b, r, UnpackReal(Row(b, r)));
            double f = scale ? 1.0 / (rows * cols) : 1.0;
            Map(d, null, (r, c, ch) => b[r, c] * f);
        }

        /// <summary>Orthonormal 2-D discrete cosine transform (DCT-II) of a single-channel image, or its
        /// inverse (DCT-III) with CV_DXT_INVERSE.</summary>
        public static void cvDCT(IntPtr src, IntPtr dst, CV_DCT_TYPE flags)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            if (a.Channels != 1)
                throw new NotSupportedException("cvDCT is implemented for single-channel images.");
            bool inverse = ((int)flags & 1) != 0;
            // OpenCV's DCT supports only even sizes and raises an error for odd ones; this stub
            // transforms rows and columns of any length.
            double[,] b = Plane(a);
            for (int r = 0; r < a.Rows; r++)
                SetRow(b, r, Dct(Row(b, r), inverse));
            for (int c = 0; c < a.Cols; c++)
                SetCol(b, c, Dct(Col(b, c), inverse));
            Map(d, null, (r, c, ch) => b[r, c]);
        }

        private static double[,] Plane(PixelArray a)
        {
            double[,] b = new double[a.Rows, a.Cols];
            for (int r = 0; r < a.Rows; r++)
                for (int c = 0; c < a.Cols; c++)
                    b[r, c] = a[r, c, 0];
            return b;
        }

        private static double[] Row(double[,] b, int r)
        {
            double[] x = new double[b.GetLength(1)];
            for (int i = 0; i < x.Length; i++) x[i] = b[r, i];
            return x;
        }

        private static void SetRow(double[,] b, int r, double[] x)
        {
            for (int i = 0; i < x.Length; i++) b[r, i] = x[i];
        }

        private static double[] Col(double[,] b, int c)
        {
            double[] x = new double[b.GetLength(0)];
            for (int i = 0; i < x.Length; i++) x[i] = b[i, c];
            return x;
        }

        private static void SetCol(double[,] b, int c, double[] x)
        {
            for (int i = 0; i < x.Length; i++) b[i, c] = x[i];
        }

        /// <summary>In-place complex DFT, unscaled; the inverse uses the positive exponent.</summary>
        private static void Dft(double[] re, double[] im, bool inverse)
        {
            int n = re.Length;
            if (n < 2)
                return;
            double[] cos = new double[n], sin = new double[n];
            for (int m = 0; m < n; m++)
            {
                cos[m] = Math.Cos(2 * Math.PI * m / n);
                sin[m] = (inverse ? 1 : -1) * Math.Sin(2 * Math.PI * m / n);
            }
            double[] outRe = new double[n], outIm = new double[n];
            // Each output value is a direct sum over all n inputs, so one line costs n squared
            // multiply-adds where OpenCV uses fast transforms; results agree up to rounding, but
            // large images take far longer here.
            for (int k = 0; k < n; k++)
            {
                double sr = 0, si = 0;
                for (int j = 0; j < n; j++)
                {
                    int m = (int)((long)k * j % n);
                    sr += re[j] * cos[m] - im[j] * sin[m];
                    si += re[j] * sin[m] + im[j] * cos[m];
                }
                outRe[k] = sr;
                outIm[k] = si;
            }
            Array.Copy(outRe, re, n);
            Array.Copy(outIm, im, n);
        }

        /// <summary>DFT of a real line, packed: Re0, Re1, Im1, Re2, Im2, ... (and Re(n/2) last for even n).</summary>
        private static double[] PackReal(double[] x)
        {
            int n = x.Length;
            double[] re = (double[])x.Clone(), im = new double[n], p = new double[n];
            Dft(re, im, false);
            p[0] = re[0];
            for (int k = 1; 2 * k < n; k++)
            {
                p[2 * k - 1] = re[k];
                p[2 * k] = im[k];
            }
            if (n % 2 == 0 && n > 1)
                p[n - 1] = re[n / 2];
            return p;
        }

        /// <summary>Inverse of PackReal without scaling: the real line whose packed spectrum is p.</summary>
        private static double[] UnpackReal(double[] p)
        {
            int n = p.Length;
            double[] re = new double[n], im = new double[n];
            re[0] = p[0];
            for (int k = 1; 2 * k < n; k++)
            {
                re[k] = re[n - k] = p[2 * k - 1];
                im[k] = p[2 * k];
                im[n - k] = -p[2 * k];
            }
            if (n % 2 == 0 && n > 1)
                re[n / 2] = p[n - 1];
            Dft(re, im, true);
            return re;
        }

        private static double[] Dct(double[] x, bool inverse)
        {
            int n = x.Length;
            double[] cos = new double[4 * n], y = new double[n];
            for (int m = 0; m < 4 * n; m++)
                cos[m] = Math.Cos(Math.PI * m / (2 * n));
            for (int k = 0; k < n; k++)
                for (int j = 0; j < n; j++)
                {
                    // Forward: y[k] = C(k) sum_j x[j] cos(pi (2j+1) k / 2n); inverse: y[j] = sum_k C(k) x[k] cos(...).
                    int kk = inverse ? j : k, jj = inverse ? k : j;
                    double ck = kk == 0 ? Math.Sqrt(1.0 / n) : Math.Sqrt(2.0 / n);
                    y[k] += ck * x[j] * cos[(2 * jj + 1) * kk % (4 * n)];
                }
            return y;
        }

        #endregion

        #region Filters

        /// <summary>Dilation with the 3x3 rectangle (element IntPtr.Zero), repeated iterations times.</summary>
        public static void cvDilate(IntPtr src, IntPtr dst, IntPtr element, int iterations)
        {
            Morph(src, dst, element, iterations, true);
        }

        /// <summary>Erosion with the 3x3 rectangle (element IntPtr.Zero), repeated iterations times.</summary>
        public static void cvErode(IntPtr src, IntPtr dst, IntPtr element, int iterations)
        {
            Morph(src, dst, element, iterations, false);
        }

        private static void Morph(IntPtr src, IntPtr dst, IntPtr element, int iterations, bool dilate)
        {
            // OpenCV accepts any structuring element built with cvCreateStructuringElementEx; this
            // stub throws NotSupportedException unless element is IntPtr.Zero, the default 3x3
            // rectangle.
            if (element != IntPtr.Zero)
                throw new NotSupportedException("Only the default 3x3 structuring element is implemented.");
            PixelArray d = Dst(dst), a = Like(src, d);
            double[,,] b = Load(a);
            for (int it = 0; it < iterations; it++)
            {
                double[,,] o = new double[a.Rows, a.Cols, a.Channels];
                for (int r = 0; r < a.Rows; r++)
                    for (int c = 0; c < a.Cols; c++)
                        for (int ch = 0; ch < a.Channels; ch++)
                        {
                            double v = b[r, c, ch];
                            for (int y = Math.Max(0, r - 1); y <= Math.Min(a.Rows - 1, r + 1); y++)
                                for (int x = Math.Max(0, c - 1); x <= Math.Min(a.Cols - 1, c + 1); x++)
                                    v = dilate ? Math.Max(v, b[y, x, ch]) : Math.Min(v, b[y, x, ch]);
                            o[r, c, ch] = v;
                        }
                b = o;
            }
            Store(b, d);
        }

        /// <summary>Correlates every channel with the kernel kx along rows and ky along columns
        /// (anchor at the kernel centre).</summary>
        private static double[,,] Separable(double[,,] s, double[] kx, double[] ky, bool replicate)
        {
            int rows = s.GetLength(0), cols = s.GetLength(1), chs = s.GetLength(2);
            double[,,] t = new double[rows, cols, chs], o = new double[rows, cols, chs];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    for (int ch = 0; ch < chs; ch++)
                    {
                        double sum = 0;
                        for (int i = 0; i < kx.Length; i++)
                            sum += kx[i] * s[r, Border(c + i - kx.Length / 2, cols, replicate), ch];
                        t[r, c, ch] = sum;
                    }
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    for (int ch = 0; ch < chs; ch++)
                    {
                        double sum = 0;
                        for (int i = 0; i < ky.Length; i++)
                            sum += ky[i] * t[Border(r + i - ky.Length / 2, rows, replicate), c, ch];
                        o[r, c, ch] = sum;
                    }
            return o;
        }

        /// <summary>The 1-D Sobel kernel of a derivative order and aperture: binomial smoothing
        /// differenced order times; aperture 1 means 3 for a derivative, -1 means Scharr's kernel.</summary>
        private static double[] DerivKernel(int order, int aperture)
        {
            if (aperture == -1)
                return order == 0 ? new double[] { 3, 10, 3 } : new double[] { -1, 0, 1 };
            if (aperture == 1 && order > 0)
                aperture = 3;
            if (aperture <= order || aperture % 2 == 0 || aperture > 31)
                throw new ArgumentException("Invalid aperture " + aperture + " for derivative order " + order);
            double[] k = { 1 };
            for (int i = 1; i < aperture - order; i++)
                k = Convolve(k, new double[] { 1, 1 });
            for (int i = 0; i < order; i++)
                k = Convolve(k, new double[] { -1, 1 });
            return k;
        }

        private static double[] Convolve(double[] a, double[] h)
        {
            double[] o = new double[a.Length + h.Length - 1];
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < h.Length; j++)
                    o[i + j] += a[i] * h[j];
            return o;
        }

        public static void cvSobel(IntPtr src, IntPtr dst, int xorder, int yorder, int apertureSize)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            Store(Separable(Load(a), DerivKernel(xorder, apertureSize), DerivKernel(yorder, apertureSize), false), d);
        }

        /// <summary>Sum of the second derivatives in x and y; aperture 1 is the 3x3 kernel
        /// [0 1 0; 1 -4 1; 0 1 0].</summary>
        public static void cvLaplace(IntPtr src, IntPtr dst, int apertureSize)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            double[,,] s = Load(a);
            double[] d2 = DerivKernel(2, apertureSize), d0 = DerivKernel(0, apertureSize);
            double[,,] x = Separable(s, d2, d0, false), y = Separable(s, d0, d2, false);
            Map(d, null, (r, c, ch) => x[r, c, ch] + y[r, c, ch]);
        }

        /// <summary>cvSmooth: CV_BLUR_NO_SCALE and CV_BLUR sum or average a param1 x param2 box,
        /// CV_GAUSSIAN blurs with a param1 x param2 Gaussian of sigmas param3, param4 (0: from the size;
        /// a size of 0: from the sigma), CV_MEDIAN takes the median of a param1 x param1 square,
        /// CV_BILATERAL weights a param1-wide neighbourhood by colour sigma param3 and space sigma param4.
        /// A param2 of 0 means param1.</summary>
        public static void cvSmooth(IntPtr src, IntPtr dst, SMOOTH_TYPE type, int param1, int param2, double param3, double param4)
        {
            PixelArray d = Dst(dst), a = Like(src, d);
            double[,,] s = Load(a);
            if (param2 == 0)
                param2 = param1;
            switch (type)
            {
                case SMOOTH_TYPE.CV_BLUR_NO_SCALE:
                case SMOOTH_TYPE.CV_BLUR:
                    {
                        double[] kx = new double[param1], ky = new double[param2];
                        double w = type == SMOOTH_TYPE.CV_BLUR ? 1.0 / (param1 * param2) : 1.0;
                        for (int i = 0; i < kx.Length; i++) kx[i] = w;
                        for (int i = 0; i < ky.Length; i++) ky[i] = 1;
                        Store(Separable(s, kx, ky, true), d);
                        break;
                    }
                case SMOOTH_TYPE.CV_GAUSSIAN:
                    {
                        double sx = param3, sy = param4 > 0 ? param4 : param3;
                        int nx = param1, ny = param2;
                        int factor = a.IsByte ? 3 : 4;
                        if (nx <= 0 && sx > 0) nx = (int)Math.Round(sx * factor * 2 + 1) | 1;
                        if (ny <= 0 && sy > 0) ny = (int)Math.Round(sy * factor * 2 + 1) | 1;
                        if (nx <= 0 || ny <= 0 || nx % 2 == 0 || ny % 2 == 0)
                            throw new ArgumentException("The Gaussian kernel size must be odd and positive.");
                        Store(Separable(s, Gaussian(nx, sx), Gaussian(ny, sy), true), d);
                        break;
                    }
                case SMOOTH_TYPE.CV_MEDIAN:
                    Store(Median(s, param1), d);
                    break;
                case SMOOTH_TYPE.CV_BILATERAL:
                    Store(Bilateral(s, param1, param3, param4), d);
                    break;
                default:
                    throw new ArgumentException("Unknown smoothing type " + type);
            }
        }

        /// <summary>OpenCV's fixed Gaussians of 1, 3, 5 and 7 taps, used when no sigma is given.</summary>
        private static readonly double[][] SmallGaussians =
        {
            new double[] { 1 },
            new double[] { 0.25, 0.5, 0.25 },
            new double[] { 0.0625, 0.25, 0.375, 0.25, 0.0625 },
            new double[] { 0.03125, 0.109375, 0.21875, 0.28125, 0.21875, 0.109375, 0.03125 }
        };

        /// <summary>A normalised Gaussian of n taps; sigma 0 or less is 0.3 ((n - 1) / 2 - 1) + 0.8
        /// (or, up to 7 taps, the fixed kernel).</summary>
        private static double[] Gaussian(int n, double sigma)
        {
            if (sigma <= 0 && n <= 7)
                return SmallGaussians[n / 2];
            if (sigma <= 0)
                sigma = ((n - 1) * 0.5 - 1) * 0.3 + 0.8;
            double[] k = new double[n];
            double sum = 0;
            for (int i = 0; i < n; i++)
            {
                double x = i - (n - 1) * 0.5;
                k[i] = Math.Exp(-x * x / (2 * sigma * sigma));
                sum += k[i];
            }
            for (int i = 0; i < n; i++)
                k[i] /= sum;
            return k;
        }

        private static double[,,] Median(double[,,] s, int size)
        {
            // OpenCV's median blur requires an odd size and fails otherwise; this stub also takes
            // even sizes, so size 4 gives h = 2 and the same 5x5 window as size 5.
            int rows = s.GetLength(0), cols = s.GetLength(1), chs = s.GetLength(2), h = size / 2;
            double[,,] o = new double[rows, cols, chs];
            double[] win = new double[(2 * h + 1) * (2 * h + 1)];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    for (int ch = 0; ch < chs; ch++)
                    {
                        int n = 0;
                        for (int y = -h; y <= h; y++)
                            for (int x = -h; x <= h; x++)
                                win[n++] = s[Border(r + y, rows, true), Border(c + x, cols, true), ch];
                        Array.Sort(win, 0, n);
                        o[r, c, ch] = win[n / 2];
                    }
            return o;
        }

        private static double[,,] Bilateral(double[,,] s, int diameter, double sigmaColor, double sigmaSpace)
        {
            int rows = s.GetLength(0), cols = s.GetLength(1), chs = s.GetLength(2);
            if (sigmaColor <= 0) sigmaColor = 1;
            if (sigmaSpace <= 0) sigmaSpace = 1;
            int radius = diameter <= 0 ? (int)Math.Round(sigmaSpace * 1.5) : diameter / 2;
            radius = Math.Max(radius, 1);
            double[,,] o = new double[rows, cols, chs];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                {
                    double[] sum = new double[chs];
                    double wsum = 0;
                    for (int y = -radius; y <= radius; y++)
                        for (int x = -radius; x <= radius; x++)
                        {
                            if (x * x + y * y > radius * radius)
                                continue;
                            int yy = Border(r + y, rows, true), xx = Border(c + x, cols, true);
                            double dc = 0;
                            for (int ch = 0; ch < chs; ch++)
                                dc += Math.Abs(s[yy, xx, ch] - s[r, c, ch]);
                            double w = Math.Exp(-(x * x + y * y) / (2 * sigmaSpace * sigmaSpace))
                                       * Math.Exp(-dc * dc / (2 * sigmaColor * sigmaColor));
                            for (int ch = 0; ch < chs; ch++)
                                sum[ch] += w * s[yy, xx, ch];
                            wsum += w;
                        }
                    for (int ch = 0; ch < chs; ch++)
                        o[r, c, ch] = sum[ch] / wsum;
                }
            return o;
        }

        #endregion

        #region Geometry

        private struct Tap
        {
            public int I;
            public double W;
            public Tap(int i, double w) { I = i; W = w; }
        }

        /// <summary>dst(r, c) = sum over the taps ty[r] and tx[c] of wy * wx * src(iy, ix).</summary>
        private static void Resample(PixelArray a, PixelArray d, List<Tap>[] ty, List<Tap>[] tx)
        {
            if (a.Channels != d.Channels)
                throw new ArgumentException("The channel counts of the input arguments do not match.");
            double[,,] t = new double[a.Rows, d.Cols, a.Channels];
            for (int r = 0; r < a.Rows; r++)
                for (int c = 0; c < d.Cols; c++)
                    for (int ch = 0; ch < a.Channels; ch++)
                        foreach (Tap p in tx[c])
                            t[r, c, ch] += p.W * a[r, p.I, ch];
            Map(d, null, (r, c, ch) =>
            {
                double sum = 0;
                foreach (Tap p in ty[r])
                    sum += p.W * t[p.I, c, ch];
                return sum;
            });
        }

        /// <summary>The source taps of each destination index along one axis for cvResize.</summary>
        private static List<Tap>[] ResizeTaps(int n, int m, INTER interpolation)
        {
            double scale = (double)n / m;
            List<Tap>[] taps = new List<Tap>[m];
            for (int j = 0; j < m; j++)
            {
                List<Tap> t = taps[j] = new List<Tap>();
                double fx = (j + 0.5) * scale - 0.5;
                int sx = (int)Math.Floor(fx);
                double f = fx - sx;
                switch (interpolation)
                {
                    case INTER.CV_INTER_NN:
                        t.Add(new Tap(Math.Min((int)Math.Floor(j * scale), n - 1), 1));
                        break;
                    case INTER.CV_INTER_AREA when scale > 1:
                        {
                            double lo = j * scale, hi = (j + 1) * scale;
                            for (int i = (int)Math.Floor(lo); i < Math.Min(n, (int)Math.Ceiling(hi)); i++)
                                t.Add(new Tap(i, (Math.Min(hi, i + 1) - Math.Max(lo, i)) / scale));
                            break;
                        }
                    case INTER.CV_INTER_AREA:
                    case INTER.CV_INTER_LINEAR:
                        if (sx < 0) { sx = 0; f = 0; }
                        if (sx >= n - 1) { sx = n - 1; f = 0; }
                        t.Add(new Tap(sx, 1 - f));
                        if (f > 0) t.Add(new Tap(sx + 1, f));
                        break;
                    case INTER.CV_INTER_CUBIC:
                        {
                            const double A = -0.75;
                            for (int i = -1; i <= 2; i++)
                            {
                                double x = Math.Abs(i - f);
                                double w = x <= 1 ? ((A + 2) * x - (A + 3)) * x * x + 1
                                                  : ((A * x - 5 * A) * x + 8 * A) * x - 4 * A;
                                t.Add(new Tap(Border(sx + i, n, true), w));
                            }
                            break;
                        }
                    default:
                        throw new ArgumentException("Unknown interpolation " + interpolation);
                }
            }
            return taps;
        }

        /// <summary>Resizes src to the size of dst.</summary>
        public static void cvResize(IntPtr src, IntPtr dst, INTER interpolation)
        {
            // OpenCV's resize requires src and dst of the same type; this stub checks only the
            // channel count in Resample and accepts a destination of another depth.
            PixelArray a = PixelArray.Of(src), d = Dst(dst);
            Resample(a, d, ResizeTaps(a.Rows, d.Rows, interpolation), ResizeTaps(a.Cols, d.Cols, interpolation));
        }

        /// <summary>Gaussian pyramid step down: blur with [1 4 6 4 1]/16 in both directions, keep even rows and columns.</summary>
        public static void cvPyrDown(IntPtr src, IntPtr dst, FILTER_TYPE filter)
        {
            // OpenCV requires dst to be half the source, each side within about one pixel, and
            // fails otherwise. This stub takes any destination size: destination index j reads
            // source indices 2j - 2 to 2j + 2, reflected at the borders.
            PixelArray a = PixelArray.Of(src), d = Dst(dst);
            Resample(a, d, DownTaps(a.Rows, d.Rows), DownTaps(a.Cols, d.Cols));
        }

        /// <summary>Gaussian pyramid step up: insert zero rows and columns, blur with [1 4 6 4 1]/16 times 4.</summary>
        public static void cvPyrUp(IntPtr src, IntPtr dst, FILTER_TYPE filter)
        {
            // OpenCV requires dst to be about twice the source and fails otherwise; this stub
            // takes any destination size, mapping destination index j to source index (j + k - 2)
            // / 2 for each even j + k - 2.
            PixelArray a = PixelArray.Of(src), d = Dst(dst);
            Resample(a, d, UpTaps(a.Rows, d.Rows), UpTaps(a.Cols, d.Cols));
        }

        private static readonly double[] Pyr = { 1 / 16.0, 4 / 16.0, 6 / 16.0, 4 / 16.0, 1 / 16.0 };

        private static List<Tap>[] DownTaps(int n, int m)
        {
            List<Tap>[] taps = new List<Tap>[m];
            for (int j = 0; j < m; j++)
            {
                taps[j] = new List<Tap>();
                for (int k = 0; k < 5; k++)
                    taps[j].Add(new Tap(Border(2 * j + k - 2, n, false), Pyr[k]));
            }
            return taps;
        }

        private static List<Tap>[] UpTaps(int n, int m)
        {
            List<Tap>[] taps = new List<Tap>[m];
            for (int j = 0; j < m; j++)
            {
                // Of the zero-filled line only every second value (index 2i) is nonzero.
                taps[j] = new List<Tap>();
                for (int k = 0; k < 5; k++)
                    if ((j + k - 2) % 2 == 0)
                        taps[j].Add(new Tap(Border((j + k - 2) / 2, n, false), 2 * Pyr[k]));
            }
            return taps;
        }

        #endregion
    }
}
