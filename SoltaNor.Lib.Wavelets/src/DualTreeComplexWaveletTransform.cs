/*
 * Computes a one-level 2D dual-tree complex wavelet transform and its inverse on float images,
 * with either a biorthogonal filter set or Q-shift filters. Forward: the image is padded to even
 * size and filtered along dimension 1 by a low-pass and a high-pass filter. Each result is then
 * filtered along dimension 0, giving one low image and three mixed bands. Q2C turns each mixed
 * band's 2×2 sample blocks into two complex sub-bands, stored as magnitude and phase, which makes
 * 12 high images. The inverse runs the same path backwards: C2Q rebuilds each mixed band,
 * synthesis filters run per dimension, and AddMatrix sums the branches, with every helper using
 * mirrored edge padding from BuildReflectedIndices.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Numerics;

namespace SoltaNor.Lib.Wavelets
{
    /// <summary>
    /// Dual-tree Complex Wavelet Transform
    /// See: http://easylab.inf.uth.gr/wiki/inf/index.php/Dual-Tree_Complex_Wavelets
    /// </summary>
    /// <remarks>
    /// Most codes were gotten from the "shiftcNd.cpp/conj_filt_dtwavexfm2b.cpp" codes of "lwsi dtkit" http://taco.poly.edu/WaveletSoftware/ 
    /// </remarks>
    public static class DualTreeComplexWaveletTransform
    {
        #region 2D

        #region Forward

        /// <summary>
        /// Computes the DT-CWT of a 2D array using biorthogonal wavelet
        /// </summary>
        public static void Transform2(float[,] img, BiorthonormalWavelet wavelet, out float[,] low, out float[][,] high)
        {
            // make the image to be even. ref: rosta4/deb2d.cpp
            img = MakeEvenSize(img);

            // 1st level

            float[,]? lo = null, hi = null;
            // Both branches read only img, so they can run at the same time. Parallel.Invoke
            // returns only after both finish, and the next stage depends on that because it reads
            // lo and hi.
            Parallel.Invoke(
                // Apply H0 columnwise
                () => lo = ColumnFilter(img, wavelet.H0),
                // Apply H1 columnwise
                () => hi = ColumnFilter(img, wavelet.H1));

            // the coordinates are corrected.
            float[,]? lolo = null;
            Tuple<float[,], float[,], float[,], float[,]>? hilo = null, lohi = null, hihi = null;
            // RowFilter does not decimate, so for a padded 2m×2n image lolo stays 2m×2n. Q2C
            // halves each mixed band, so every high image is m×n.
            Parallel.Invoke(
                // Apply H0 rowwise
                () => lolo = RowFilter(lo!, wavelet.H0),
                // Apply H0 rowwise
                () => hilo = Q2C(RowFilter(hi!, wavelet.H0)),
                // Apply H1 rowwise
                () => lohi = Q2C(RowFilter(lo!, wavelet.H1)),
                // Apply H1 rowwise
                () => hihi = Q2C(RowFilter(hi!, wavelet.H1)));
            low = lolo!;
            // Twelve entries in magnitude/phase pairs, and Reconstruct2 relies on this order.
            // Entries 0, 1, 10 and 11 come from hilo, entries 2, 3, 8 and 9 from hihi, and entries
            // 4 to 7 from lohi.
            high = new float[][,] { 
                hilo!.Item1,hilo.Item2, // N-45 +,+ deg, and -,- deg
                hihi!.Item1,hihi.Item2, // N-135 -,+ deg, and +,- deg
                lohi!.Item1,lohi.Item2, // Evenly high 0,+ deg, and 0,- deg
                lohi.Item3,lohi.Item4,  // Evenly high -,0 deg, and +,0 deg
                hihi.Item3,hihi.Item4,  // E-45 +,- deg, and -,+ deg
                hilo.Item3,hilo.Item4,  // E-135 +,+ deg, and -,- deg
            };
        }

        /// <summary>
        /// Computes the DT-CWT of a 2D array using Q-shift orthogonal wavelet
        /// </summary>
        /// <remarks>The filter should be 10-tap (5 taps + 2 delays = 10 taps). i.e. Q-shift 1+3 or more.</remarks>
        public static void Transform2(float[,] img, QShiftWavelet wavelet, out float[,] low, out float[][,] high)
        {
            // make the image to be even. ref: rosta4/deb2d.cpp
            img = MakeEvenSize(img);

            // 1st level

            float[,]? lo = null, hi = null;
            // The B taps are passed as the first filter argument and the A taps as the second. So
            // within each output pair, the B filter's result is written at offset s1 of the
            // helper.
            Parallel.Invoke(
                // Apply H0 (Type A) columnwise
                () => lo = QShiftColumnFilterA(img, wavelet.H0B, wavelet.H0A),
                // Apply H1 (Type A) columnwise
                () => hi = QShiftColumnFilterA(img, wavelet.H1B, wavelet.H1A));

            // the coordinates are corrected.
            float[,]? lolo = null;
            Tuple<float[,], float[,], float[,], float[,]>? hilo = null, lohi = null, hihi = null;
            // Each Q-shift stage halves one dimension. For example, an 8×8 padded image gives 8×4
            // for lo and hi, 4×4 after this stage, and 2×2 for each high image after Q2C.
            Parallel.Invoke(
                // Apply H0 (Type A) rowwise
                () => lolo = QShiftRowFilterA(lo!, wavelet.H0B, wavelet.H0A),
                // Apply H0 (Type A) rowwise
                () => hilo = Q2C(QShiftRowFilterA(hi!, wavelet.H0B, wavelet.H0A)),
                // Apply H1 (Type A) rowwise
                () => lohi = Q2C(QShiftRowFilterA(lo!, wavelet.H1B, wavelet.H1A)),
                // Apply H1 (Type A) rowwise
                () => hihi = Q2C(QShiftRowFilterA(hi!, wavelet.H1B, wavelet.H1A)));

            low = lolo!;
            // Same band order as the biorthogonal overload, so both Reconstruct2 overloads index
            // it the same way.
            high = new float[][,] { 
                hilo!.Item1,hilo.Item2, // N-45 +,+ deg, and -,- deg
                hihi!.Item1,hihi.Item2, // N-135 -,+ deg, and +,- deg
                lohi!.Item1,lohi.Item2, // Evenly high 0,+ deg, and 0,- deg
                lohi.Item3,lohi.Item4,  // Evenly high -,0 deg, and +,0 deg
                hihi.Item3,hihi.Item4,  // E-45 +,- deg, and -,+ deg
                hilo.Item3,hilo.Item4,  // E-135 +,+ deg, and -,- deg
            };
        }

        #endregion

        #region Inverse

        /// <summary>
        /// Computes the inverse DT-CWT of a 2D array using biorthogonal wavelet
        /// </summary>
        public static float[,] Reconstruct2(BiorthonormalWavelet wavelet, float[,] low, float[][,] high)
        {
            // Only low and high are checked, not wavelet. high must hold exactly the 12 images in
            // the order Transform2 writes them.
            if (low is null) throw new ArgumentNullException(nameof(low));
            if (high is null) throw new ArgumentNullException(nameof(high));
            if (high.Length != 6 * 2) throw new ArgumentException("The number of high sub-band images needs to be 12 (6x magnitude, 6x phase).", nameof(high));
            if (high.Any(h => h is null)) throw new ArgumentException("The high sub-band images must not be null.");

            float[,]? lolo = null, hilo = null, lohi = null, hihi = null;
            // Each branch undoes one forward band. high 0, 1, 10 and 11 rebuild the band that was
            // high-passed along dimension 1 and low-passed along dimension 0, so it gets G1 here
            // and joins lolo in the G0 pass below. high 4 to 7 (low, then high) get G0, and high
            // 2, 3, 8 and 9 (high, high) get G1; these two are then summed and go through G1.
            Parallel.Invoke(
                // Apply H0 columnwise
                () => lolo = ColumnFilter(low, wavelet.G0),
                // Apply H1 columnwise
                () => lohi = ColumnFilter(C2Q(high[0], high[1], high[10], high[11]), wavelet.G1),
                // Apply H0 columnwise
                () => hilo = ColumnFilter(C2Q(high[4], high[5], high[6], high[7]), wavelet.G0),
                // Apply H1 columnwise
                () => hihi = ColumnFilter(C2Q(high[2], high[3], high[8], high[9]), wavelet.G1));

            float[,]? lo = null, hi = null;
            // Branches that shared the same dimension-0 filter in the forward pass are summed
            // before the dimension-0 synthesis. AddMatrix trims to the common size in case C2Q's
            // doubled size differs from low's.
            Parallel.Invoke(
                // Apply H0 rowwise
                () => lo = RowFilter(AddMatrix(lolo!, lohi!), wavelet.G0),
                // Apply H1 rowwise
                () => hi = RowFilter(AddMatrix(hilo!, hihi!), wavelet.G1));
            // The result has the size of the padded image that went into Transform2.
            return AddMatrix(lo!, hi!);
        }

        /// <summary>
        /// Computes the inverse DT-CWT of a 2D array using Q-shift orthogonal wavelet
        /// </summary>
        public static float[,] Reconstruct2(QShiftWavelet wavelet, float[,] low, float[][,] high)
        {
            if (low is null) throw new ArgumentNullException(nameof(low));
            if (high is null) throw new ArgumentNullException(nameof(high));
            if (high.Length != 6 * 2) throw new ArgumentException("The number of high sub-band images needs to be 12 (6x magnitude, 6x phase).", nameof(high));
            if (high.Any(h => h is null)) throw new ArgumentException("The high sub-band images must not be null.");

            // Each B filter doubles its dimension. For a 4×4 low image and 2×2 high images, C2Q
            // gives 4×4, the column pass gives 4×8, and the row pass below gives 8×8.
            float[,]? lolo = null, lohi = null, hilo = null, hihi = null;
            Parallel.Invoke(
                // Apply H0 (Type A) columnwise
                () => lolo = QShiftColumnFilterB(low, wavelet.G0B, wavelet.G0A),
                // Apply H1 (Type A) columnwise
                () => lohi = QShiftColumnFilterB(C2Q(high[0], high[1], high[10], high[11]), wavelet.G1B, wavelet.G1A),
                // Apply H0 (Type A) columnwise
                () => hilo = QShiftColumnFilterB(C2Q(high[4], high[5], high[6], high[7]), wavelet.G0B, wavelet.G0A),
                // Apply H1 (Type A) columnwise
                () => hihi = QShiftColumnFilterB(C2Q(high[2], high[3], high[8], high[9]), wavelet.G1B, wavelet.G1A));

            float[,]? lo = null, hi = null;
            // Same pairing as the biorthogonal overload: branches that shared a dimension-0 filter
            // are summed first.
            Parallel.Invoke(
                // Apply H0 (Type A) rowwise
                () => lo = QShiftRowFilterB(AddMatrix(lolo!, lohi!), wavelet.G0B, wavelet.G0A),
                // Apply H1 (Type A) rowwise
                () => hi = QShiftRowFilterB(AddMatrix(hilo!, hihi!), wavelet.G1B, wavelet.G1A));
            return AddMatrix(lo!, hi!);
        }

        #endregion

        /// <summary>
        /// Adds element by element over the overlapping region only. For example, a 4×6 and a 4×5
        /// input give a 4×5 result, and values outside the overlap are dropped.
        /// </summary>
        private static float[,] AddMatrix(float[,] a, float[,] b)
        {
            // length could be different
            int w = Math.Min(a.GetLength(0), b.GetLength(0));
            int h = Math.Min(a.GetLength(1), b.GetLength(1));
            var r = new float[w, h];
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    r[x, y] = a[x, y] + b[x, y];
                }
            }
            return r;
        }

        /// <summary>
        /// Pads each odd dimension by one by repeating its last row or column, and the corner when
        /// both are odd, so 3×5 becomes 4×6. An array that is already even is returned as the same
        /// instance, not a copy.
        /// </summary>
        private static float[,] MakeEvenSize(float[,] m)
        {
            int rs = m.GetLength(0);
            int cs = m.GetLength(1);
            if (rs % 2 > 0 && cs % 2 > 0)
            {
                // need to make even cols and rows.
                var mm1 = new float[rs + 1, cs + 1];
                for (int y = 0; y < rs; y++)
                {
                    for (int x = 0; x < cs; x++)
                    {
                        mm1[y, x] = m[y, x];
                    }
                    // repeat last x
                    mm1[y, cs] = m[y, cs - 1];
                }
                for (int x = 0; x < cs; x++)
                {
                    // repeat last y
                    mm1[rs, x] = m[rs - 1, x];
                }
                // last corner
                mm1[rs, cs] = m[rs - 1, cs - 1];
                return mm1;
            }
            else if (rs % 2 > 0)
            {
                // need to make even rows.
                var mm1 = new float[rs + 1, cs];
                for (int y = 0; y < rs; y++)
                {
                    for (int x = 0; x < cs; x++)
                    {
                        mm1[y, x] = m[y, x];
                    }
                }
                for (int x = 0; x < cs; x++)
                {
                    // repeat last y
                    mm1[rs, x] = m[rs - 1, x];
                }
                return mm1;
            }
            else if (cs % 2 > 0)
            {
                // need to make even cols.
                var mm1 = new float[rs, cs + 1];
                for (int y = 0; y < rs; y++)
                {
                    for (int x = 0; x < cs; x++)
                    {
                        mm1[y, x] = m[y, x];
                    }
                    // repeat last x
                    mm1[y, cs] = m[y, cs - 1];
                }
                return mm1;
            }
            else
            {
                return m;
            }
        }

        #region Others

        #region 1st stage

        /// <summary>
        /// Filters along dimension 1 without decimation, so the output has the input's size.
        /// Reversing the taps turns the inner sum into a convolution. Output y sums the window that
        /// starts at padded index y, which is original samples y−lHalf through y−lHalf+l−1, with
        /// the edges mirrored. Work is split over dimension 0, and each task writes only its own x
        /// slice.
        /// </summary>
        private static float[,] ColumnFilter(float[,] m, double[] filter)
        {
            int cols = m.GetLength(0);
            int rows = m.GetLength(1);

            int l = filter.Length, lHalf = l / 2;
            var f = (double[])filter.Clone();
            Array.Reverse(f);

            var rowIds = BuildReflectedIndices(rows, lHalf);

            var res = new float[cols, rows];
            Parallel.For(0, cols, x =>
            {
                for (int y = 0; y < rows; y++)
                {
                    double sum = 0;
                    for (int k = 0; k < l; k++)
                    {
                        sum += f[k] * m[x, rowIds[y + k]];
                    }
                    res[x, y] = (float)sum;
                }
            });
            return res;
        }

        /// <summary>
        /// Filters along dimension 0 with the same mirrored-window alignment as ColumnFilter, but
        /// the taps are applied in stored order (correlation). For a symmetric filter the two give
        /// the same result. Work is split over dimension 1.
        /// </summary>
        private static float[,] RowFilter(float[,] m, double[] filter)
        {
            int cols = m.GetLength(0);
            int rows = m.GetLength(1);

            int l = filter.Length, lHalf = l / 2;
            var colIds = BuildReflectedIndices(cols, lHalf);

            var res = new float[cols, rows];
            Parallel.For(0, rows, y =>
            {
                for (int x = 0; x < cols; x++)
                {
                    double sum = 0;
                    for (int k = 0; k < l; k++)
                    {
                        sum += filter[k] * m[colIds[x + k], y];
                    }
                    res[x, y] = (float)sum;
                }
            });
            return res;
        }

        #endregion

        #region 2nd stage with Q-Shift wavelets

        /// <summary>
        /// Decimates dimension 1 by two using both filters at once. Each step y0 makes one output
        /// from filterA and one from filterB, written to indices 2·y0+s1 and 2·y0+s2. s1 is 0 when
        /// the two filters' dot product is positive and 1 otherwise, which decides whose output
        /// comes first. The padding is l samples per side.
        /// </summary>
        private static float[,] QShiftColumnFilterA(float[,] m, double[] filterA, double[] filterB)
        {
            int cols = m.GetLength(0);
            int rows = m.GetLength(1);

            int rows4 = rows / 4;
            int rows2 = rows / 2;
            int l = filterA.Length, lHalf = l / 2;
            BuildHalfFilter(filterA, filterB, out var fAe, out var fAo, out var fBe, out var fBo);
            // This sets the phase of the first tap in the reflected input.
            int coff = 5;
            int s1 = FilterSum(filterA, filterB) > 0 ? 0 : 1;
            int s2 = 1 - s1;

            var ext = BuildReflectedIndices(rows, l);
            var res = new float[cols, rows2];
            Parallel.For(0, cols, x =>
            {
                for (int y0 = 0; y0 < rows4; y0++)
                {
                    int y = y0 * 2;
                    double sumA = 0, sumB = 0;
                    for (int k = 0; k < lHalf; k++)
                    {
                        // With coff 5, sumA reads padded positions 4(y0+k)+4 and 4(y0+k)+2, and
                        // sumB reads 4(y0+k)+5 and 4(y0+k)+3. So A sees only even padded samples
                        // and B only odd ones; for example, y0=0 and k=0 read 4 and 2 for A, and 5
                        // and 3 for B.
                        int hpos = coff + (y0 + k) * 4;

                        sumA += (m[x, ext[(hpos - 1)]] * fAo[k]) + (m[x, ext[(hpos - 3)]] * fAe[k]);
                        sumB += (m[x, ext[(hpos - 0)]] * fBo[k]) + (m[x, ext[(hpos - 2)]] * fBe[k]);
                    }
                    res[x, y + s1] = (float)sumA;
                    res[x, y + s2] = (float)sumB;
                }
            });
            // rows/2 is odd when rows is 2 more than a multiple of 4. For example, 6 gives rows4 1
            // and rows2 3, the loop fills only the first 2, and the last output copies its
            // neighbour.
            if (rows4 * 2 < rows2)
            {
                // need to repeat last y
                for (int x = 0; x < cols; x++)
                {
                    res[x, rows2 - 1] = res[x, rows2 - 2];
                }
            }
            return res;
        }

        /// <summary>
        /// Same as QShiftColumnFilterA but along dimension 0: it decimates that dimension by two
        /// and splits the work over dimension 1.
        /// </summary>
        private static float[,] QShiftRowFilterA(float[,] m, double[] filterA, double[] filterB)
        {
            int cols = m.GetLength(0);
            int cols4 = cols / 4;
            int cols2 = cols / 2;
            int rows = m.GetLength(1);

            int l = filterA.Length, lHalf = l / 2;
            BuildHalfFilter(filterA, filterB, out var fAe, out var fAo, out var fBe, out var fBo);
            int roff = 5;
            int s1 = FilterSum(filterA, filterB) > 0 ? 0 : 1;
            int s2 = 1 - s1;

            var colIds = BuildReflectedIndices(cols, l);
            var res = new float[cols2, rows];
            Parallel.For(0, rows, y =>
            {
                for (int x0 = 0; x0 < cols4; x0++)
                {
                    int x = x0 * 2;
                    double sumA = 0, sumB = 0;
                    for (int k = 0; k < lHalf; k++)
                    {
                        int hpos = roff + (x0 + k) * 4;

                        sumA += (m[colIds[(hpos - 1)], y] * fAo[k]) + (m[colIds[(hpos - 3)], y] * fAe[k]);
                        sumB += (m[colIds[(hpos - 0)], y] * fBo[k]) + (m[colIds[(hpos - 2)], y] * fBe[k]);
                    }
                    res[x + s1, y] = (float)sumA;
                    res[x + s2, y] = (float)sumB;
                }
            });
            // Same odd-half case as the column version: the second-last x slice is copied into the
            // last.
            if (cols4 * 2 < cols2)
            {
                // need to repeat last x
                for (int y = 0; y < rows; y++)
                {
                    res[cols2 - 1, y] = res[cols2 - 2, y];
                }
            }
            return res;
        }

        /// <summary>
        /// Upsamples dimension 1 by two. Each step y0 makes four outputs at 4·y0 to 4·y0+3:
        /// positions 0 and 2 from filterA and positions 1 and 3 from filterB, each from one half of
        /// its taps. For an even count along dimension 1, all 2·rows outputs are written.
        /// </summary>
        private static float[,] QShiftColumnFilterB(float[,] m, double[] filterA, double[] filterB)
        {
            int cols = m.GetLength(0);
            int rows = m.GetLength(1);

            int rows4 = rows / 2;
            int rows2 = rows * 2;
            int l = filterA.Length, lHalf = l / 2;
            BuildHalfFilter(filterA, filterB, out var fAe, out var fAo, out var fBe, out var fBo);
            int coff = lHalf % 2 == 0 ? 3 : 2;
            // With an even half-filter length the first two outputs of each group of four read two
            // samples earlier with the e taps, and the last two read with the o taps.
            int d = lHalf % 2 == 0 ? 2 : 0;
            if (d > 0) { (fAo, fAe) = (fAe, fAo); (fBo, fBe) = (fBe, fBo); }
            int s1 = FilterSum(filterA, filterB) > 0 ? 0 : 1;
            // off11 and off12 differ by one and swap places with s1, choosing which neighbouring
            // input feeds the A and B sums. For example, an even lHalf with s1 0 gives coff 3 and
            // offsets 3 and 2. At y0=0 and k=0 the four sums then read ext[0], ext[1], ext[2] and
            // ext[3]. An odd lHalf gives offsets 2 and 1 with d 0, reading ext[1], ext[2], ext[1]
            // and ext[2].
            int off11 = coff - s1, off12 = coff - (1 - s1);

            var ext = BuildReflectedIndices(rows, lHalf);
            var res = new float[cols, rows2];
            Parallel.For(0, cols, x =>
            {
                for (int y0 = 0; y0 < rows4; y0++)
                {
                    int y = y0 * 4;
                    double hi = 0, lo = 0;
                    double lo1 = 0, hi1 = 0;
                    for (int k = 0; k < lHalf; k++)
                    {
                        // Input positions advance by 2 per tap and per output group, so
                        // consecutive groups of four outputs shift by one input pair.
                        int l1 = off11 + ((y0 + k) * 2);
                        int l2 = off12 + ((y0 + k) * 2);

                        hi += m[x, ext[l2 - d]] * fAo[k];
                        lo += m[x, ext[l1 - d]] * fBo[k];
                        lo1 += m[x, ext[l2]] * fAe[k];
                        hi1 += m[x, ext[l1]] * fBe[k];
                    }
                    res[x, y] = (float)hi;
                    res[x, y + 1] = (float)lo;
                    res[x, y + 2] = (float)lo1;
                    res[x, y + 3] = (float)hi1;
                }
            });
            return res;
        }

        /// <summary>
        /// Same upsampling as QShiftColumnFilterB but along dimension 0, with the work split over
        /// dimension 1.
        /// </summary>
        private static float[,] QShiftRowFilterB(float[,] m, double[] filterA, double[] filterB)
        {
            int cols = m.GetLength(0);
            int cols4 = cols / 2;
            int cols2 = cols * 2;
            int rows = m.GetLength(1);

            int l = filterA.Length, lHalf = l / 2;
            BuildHalfFilter(filterA, filterB, out var fAe, out var fAo, out var fBe, out var fBo);
            int coff = lHalf % 2 == 0 ? 3 : 2;
            // With an even half-filter length the first two outputs of each group of four read two
            // samples earlier with the e taps, and the last two read with the o taps.
            int d = lHalf % 2 == 0 ? 2 : 0;
            if (d > 0) { (fAo, fAe) = (fAe, fAo); (fBo, fBe) = (fBe, fBo); }
            int s1 = FilterSum(filterA, filterB) > 0 ? 0 : 1;
            int off11 = coff - s1, off12 = coff - (1 - s1);

            var ext = BuildReflectedIndices(cols, lHalf);
            var res = new float[cols2, rows];
            Parallel.For(0, rows, y =>
            {
                for (int x0 = 0; x0 < cols4; x0++)
                {
                    int x = x0 * 4;
                    double hi = 0, lo = 0;
                    double lo1 = 0, hi1 = 0;
                    for (int k = 0; k < lHalf; k++)
                    {
                        int l1 = off11 + ((x0 + k) * 2);
                        int l2 = off12 + ((x0 + k) * 2);

                        hi += m[ext[l2 - d], y] * fAo[k];
                        lo += m[ext[l1 - d], y] * fBo[k];
                        lo1 += m[ext[l2], y] * fAe[k];
                        hi1 += m[ext[l1], y] * fBe[k];
                    }
                    res[x, y] = (float)hi;
                    res[x + 1, y] = (float)lo;
                    res[x + 2, y] = (float)lo1;
                    res[x + 3, y] = (float)hi1;
                }
            });
            return res;
        }

        #endregion

        #region Common functions

        /// <summary>
        /// Maps padded positions to source indices with mirrored padding that repeats the edge
        /// sample. For example, length 4 with ext 2 gives [1,0,0,1,2,3,3,2], and positions ext to
        /// ext+length−1 map to themselves. When ext is larger than length, padding entries the loop
        /// never reaches keep 0.
        /// </summary>
        private static int[] BuildReflectedIndices(int length, int ext)
        {
            // Build index for symmetric padding
            var idx = new int[length + (ext * 2)];
            for (int k = 0; k < length; k++)
            {
                if (k < ext) // low extension
                {
                    idx[ext - 1 - k] = k;
                }
                if (k >= length - ext) // high extension
                {
                    idx[ext + length + (length - 1 - k)] = k;
                }
                idx[ext + k] = k;
            }
            return idx;
        }

        /// <summary>
        /// Splits each filter into the taps at even indices (the o arrays) and at odd indices (the
        /// e arrays), each stored in reverse. For example, filterA [a0,a1,a2,a3] gives fAo [a2,a0]
        /// and fAe [a3,a1]. An odd-length filter's last tap is not used, and filterB is read using
        /// filterA's length.
        /// </summary>
        private static void BuildHalfFilter(double[] filterA, double[] filterB, out double[] fAe, out double[] fAo, out double[] fBe, out double[] fBo)
        {
            int l = filterA.Length, lHalf = l / 2;
            fAo = new double[lHalf];
            fAe = new double[lHalf];
            fBo = new double[lHalf];
            fBe = new double[lHalf];

            for (int k = 0; k < lHalf; k++)
            {
                int k0 = k * 2;
                int k1 = lHalf - 1 - k;
                fAo[k1] = filterA[k0];
                fAe[k1] = filterA[k0 + 1];
                fBo[k1] = filterB[k0];
                fBe[k1] = filterB[k0 + 1];
            }
        }

        /// <summary>
        /// Dot product of the two tap sequences, stopping at the shorter one. Callers use only its
        /// sign, to choose the interleave order s1.
        /// </summary>
        private static double FilterSum(System.Collections.Generic.IEnumerable<double> filterA, System.Collections.Generic.IEnumerable<double> filterB)
        {
            return filterA.Zip(filterB, (a, b) => a * b).Sum();
        }

        #endregion

        #endregion

        #endregion

        #region 1D

        #region Forward

        /// <summary>
        /// Splits each 2×2 block, with a at [x0,y0], b at [x0+1,y0], c at [x0,y0+1] and d at
        /// [x0+1,y0+1], into z1=(a+ib)/√2 and z2=(d−ic)/√2. It outputs z1−z2 and z1+z2 as magnitude
        /// and phase, with phase in radians from −π to π. The output is half size in each
        /// dimension, so an odd trailing row or column is dropped.
        /// </summary>
        private static Tuple<float[,], float[,], float[,], float[,]> Q2C(float[,] m)
        {
            int w = m.GetLength(0);
            int h = m.GetLength(1);
            int cc = w / 2;
            int r = h / 2;

            var sqrt12 = Complex.Sqrt(0.5);
            // Complex.Sqrt(-0.5) is i·√0.5, so multiplying by j moves a sample onto the imaginary
            // axis with the same 1/√2 scale as sqrt12.
            var j = Complex.Sqrt(-0.5);

            var mag1 = new float[cc, r];
            var phase1 = new float[cc, r];
            var mag2 = new float[cc, r];
            var phase2 = new float[cc, r];

            Parallel.For(0, cc, x =>
            {
                int x0 = x * 2;
                for (int y = 0; y < r; y++)
                {
                    int y0 = y * 2;
                    var z1 = (((Complex)m[x0 + 0, y0 + 0]) * sqrt12) + (((Complex)m[x0 + 1, y0 + 0]) * j);
                    var z2 = (((Complex)m[x0 + 1, y0 + 1]) * sqrt12) - (((Complex)m[x0 + 0, y0 + 1]) * j);

                    var z1m2 = z1 - z2; // LH band
                    mag1[x, y] = (float)z1m2.Magnitude;
                    phase1[x, y] = (float)z1m2.Phase;

                    var z1p2 = z1 + z2; // HL band
                    mag2[x, y] = (float)z1p2.Magnitude;
                    phase2[x, y] = (float)z1p2.Phase;
                }
            });
            return Tuple.Create(mag1, phase1, mag2, phase2);
        }

        #endregion

        #region Inverse

        /// <summary>
        /// Inverts Q2C up to float rounding. With p=z1−z2 and q=z1+z2 from Q2C, c1=(p+q)/√2 equals
        /// a+ib and c2=(p−q)/√2 equals −d+ic, so the four writes restore a, b, c and d. The output
        /// is twice the input size in each dimension. mag1 sets the sizes, so the other three
        /// inputs must be at least as large.
        /// </summary>
        private static float[,] C2Q(float[,] mag1, float[,] phase1, float[,] mag2, float[,] phase2)
        {
            int cc = mag1.GetLength(0);
            int r = mag1.GetLength(1);
            int w = cc * 2;
            int h = r * 2;

            var sqrt12 = Complex.Sqrt(0.5);

            var m = new float[w, h];
            Parallel.For(0, cc, x =>
            {
                int x0 = x * 2;
                for (int y = 0; y < r; y++)
                {
                    int y0 = y * 2;
                    var z1 = (Complex.FromPolarCoordinates(mag1[x, y], phase1[x, y])) * sqrt12; // LH band
                    var z2 = (Complex.FromPolarCoordinates(mag2[x, y], phase2[x, y])) * sqrt12; // HL band

                    var c1 = z1 + z2;
                    var c2 = z1 - z2;

                    m[x0 + 0, y0 + 0] = (float)c1.Real;
                    m[x0 + 1, y0 + 0] = (float)c1.Imaginary;
                    m[x0 + 0, y0 + 1] = (float)c2.Imaginary;
                    m[x0 + 1, y0 + 1] = (float)-c2.Real;
                }
            });
            return m;
        }

        #endregion

        #endregion
    }
}
