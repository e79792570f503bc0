/*
 * Blurs an image matrix of byte, ushort or float pixels by running a separable box filter several
 * times, which approaches a gaussian. Work copies the iteration count and kernel half width from
 * their ports into fields. The filter helper then hands the source matrix to the CalculateResult
 * wrapper for its pixel type, which reads those fields. Each pass averages every row into an
 * intermediate matrix and then every column of that into the result; later passes run on the
 * result again and reuse both buffers. Samples beyond the border are taken as copies of the
 * nearest edge pixel, and the source matrix is only read.
 */
using System;
using System.Drawing.Imaging;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// Approximates a gaussian blur by repeatedly applying a horizontal and a vertical mean filter.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NPseudoGaussianBlur : VisualNode
    {
        #region Ports

        /// <summary>
        /// Number of horizontal-plus-vertical passes. Any value of 1 or less still yields a single
        /// pass, because CalculateResult runs once before it checks the count.
        /// </summary>
        private readonly InPort iterationsIP;
        /// <summary>
        /// Half the box width k. Each output averages 2k+1 samples per axis, so 0 leaves pixel
        /// values unchanged and 1 averages three neighbours.
        /// </summary>
        private readonly InPort kernelHalfWidthIP;

        private readonly InPort sourceIP;

        private readonly OutPort resultOP;

        #endregion

        /// <summary>
        /// Dispatches by pixel type to the three wrappers assigned below. Its SupportedTypes also
        /// set which types the source port accepts.
        /// </summary>
        private readonly ImageFilterHelper filterHelper;

        #region constructor and helpers

        public NPseudoGaussianBlur()
            : base(true, false)
        {
            this.filterHelper = new ImageFilterHelper()
                {
                    Filter8Bit = CalculateResult8Bit,
                    Filter16Bit = CalculateResult16Bit,
                    Filter32Bit = CalculateResult32Bit,
                };

            this.iterationsIP = new InPort(this, "iterations", typeof(int));
            this.kernelHalfWidthIP = new InPort(this, "kernelHalfWidth", typeof(int));

            this.sourceIP = new InPort(this, "source", this.filterHelper.SupportedTypes);
            this.resultOP = new OutPort(this, "result", (IOutPortDataTypeProvider)this.sourceIP);

            this.AttachExtension(new InPortPersistenceExt());
        }

        #region Visualization

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            // The second argument orders the inputs on the left edge: source, then iterations,
            // then kernel half width.
            this.sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            this.iterationsIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            this.kernelHalfWidthIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }
        #endregion

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Seeds the parameter ports so that an unset node runs three passes of a 3-wide box.
            this.iterationsIP.UpdateToken(new Token(DEF_ITERATIONS));
            this.kernelHalfWidthIP.UpdateToken(new Token(DEF_KERNELHALFWIDTH));
        }

        #region properties

        private const int DEF_ITERATIONS = 3;
        private const int DEF_KERNELHALFWIDTH = 1;

        /// <summary>
        /// Set from the ports at the start of each Work call and read by the per-type wrappers
        /// during Process, so they must be set before Process runs.
        /// </summary>
        private int iterations;
        private int kernelHalfWidth;

        #endregion

        #endregion
        
        #region working

        public override void Work(TokenSet ts)
        {
            this.iterations = ts[this.iterationsIP].GetValue(DEF_ITERATIONS);
            this.kernelHalfWidth = ts[this.kernelHalfWidthIP].GetValue(DEF_KERNELHALFWIDTH);

            // Must come after the two fields are assigned, because the wrapper chosen here reads
            // them instead of taking arguments.
            this.resultOP.UpdateToken(this.filterHelper.Process(ts, this.sourceIP));
        }

        #region 8 bit

        /// <summary>
        /// Passes null for both buffers so that CalculateResult allocates them; the ref parameter
        /// hands the allocated result back out.
        /// </summary>
        private Matrix<byte> CalculateResult8Bit(Matrix<byte> src)
        {
            Matrix<byte> result = null;
            CalculateResult(src, null, ref result, this.iterations, this.kernelHalfWidth);
            return result;
        }

        /// <summary>
        /// Runs one horizontal and then one vertical pass, and recurses once for each remaining
        /// iteration. Recursive calls pass the previous result as the source and keep the same
        /// inter and result buffers, so only two matrices are allocated whatever the count. This
        /// reuse works because the horizontal pass finishes reading result before the vertical pass
        /// overwrites it.
        /// </summary>
        private static void CalculateResult(Matrix<byte> source, Matrix<byte> inter, ref Matrix<byte> result, int iterations, int kernelHalfWidth)
        {

            // Allocated only on the first call; recursive calls receive the existing buffers,
            // which are both sized like the source.
            inter = inter ?? new Matrix<byte>(source.Width, source.Height);
            result = result ?? new Matrix<byte>(source.Width, source.Height);

            // Order matters: the vertical pass reads the intermediate that the horizontal pass has
            // just filled.
            CalculateHorizontalMean(source, inter, kernelHalfWidth);
            CalculateVerticalMean(inter, result, kernelHalfWidth);

            // Recursion depth equals the iteration count, so each pass adds one stack frame.
            if (iterations > 1)
            {
                CalculateResult(result, inter, ref result, iterations - 1, kernelHalfWidth);
            }

        }

        /// <summary>
        /// Writes to each target pixel the mean of the 2k+1 source pixels centred on it in its row.
        /// A running sum means each pixel costs one subtraction and one addition regardless of k.
        /// Source and target must be different matrices, since the sum reads source pixels to the
        /// left that writes into the same row would otherwise have replaced.
        /// </summary>
        private static void CalculateHorizontalMean(Matrix<byte> source, Matrix<byte> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            // Window size. The row must hold at least this many pixels, because the start-up loop
            // below reads up to index 2k; otherwise an ArgumentException is thrown.
            var thrs = kernelHalfWidth * 2 + 1;
            if (width < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            // First column whose window would run past the right edge; from here on the incoming
            // sample is clamped to the last pixel. For example, width 5 with k 1 gives 3.
            var width_step = width - step - 1;

            // Arrays are indexed [x, y], so the first index is the column.
            var dataS = (byte[,])source;
            var dataT = (byte[,])target;
            // Each delegate call handles one row and writes only that row of the target, so the
            // parallel calls do not overlap.
            System.Threading.Tasks.Parallel.For(
                0,
                height,
                delegate(int iy)
                {
                    // Window for column 0 with the left border replicated: pixel 0 counted k+1
                    // times plus pixels 1..k. For the row 10,20,30,40,50 with k 1, the sum is
                    // 10*2+20=40, so column 0 gets 40/3=13. The sum is an int, so byte values
                    // cannot overflow it.
                    var sum = dataS[0, iy] * (step + 1);
                    for (var i = 1; i <= step; i++)
                    {
                        sum += dataS[i, iy];
                    }
                    // Left border: the sample leaving the window lies before column 0 and is the
                    // replicated pixel 0, so pixel 0 is subtracted. After this loop the sum covers
                    // exactly pixels 0..2k.
                    for (var x = 0; x < step; x++)
                    {
                        // Integer division truncates, so each pass rounds down, and repeated
                        // passes can lower values slightly.
                        dataT[x, iy] = (byte)(sum / thrs);
                        sum = sum - dataS[0, iy] + dataS[x + step + 1, iy];
                    }
                    // Interior: the window lies fully inside the row. In the example, column 1
                    // yields 60/3=20, and column 2 yields 90/3=30.
                    for (var x = step; x < width_step; x++)
                    {
                        dataT[x, iy] = (byte)(sum / thrs);
                        sum = sum - dataS[x - step, iy] + dataS[x + step + 1, iy];
                    }
                    // Right border: the incoming sample is clamped to the last column. In the
                    // example, column 3 yields 120/3=40 and column 4 yields 140/3=46 from the
                    // window 40,50,50. The sum update after the final column is never used.
                    for (var x = width_step; x < width; x++)
                    {
                        dataT[x, iy] = (byte)(sum / thrs);
                        sum = sum - dataS[x - step, iy] + dataS[width - 1, iy];
                    }
                });

        }

        /// <summary>
        /// The same running-sum mean as the horizontal pass, but down each column, with columns
        /// processed in parallel. The height must be at least 2k+1, and source and target must
        /// differ.
        /// </summary>
        private static void CalculateVerticalMean(Matrix<byte> source, Matrix<byte> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            var thrs = kernelHalfWidth * 2 + 1;
            if (height < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            // First row whose window would pass the bottom edge; from there the incoming sample is
            // clamped to the last row.
            var height_step = height - step - 1;

            var dataS = (byte[,])source;
            var dataT = (byte[,])target;
            System.Threading.Tasks.Parallel.For(
                  0,
                  width,
                  delegate(int ix)
                  {
                      var sum = dataS[ix, 0] * (step + 1);
                      for (var i = 1; i <= step; i++)
                      {
                          sum += dataS[ix, i];
                      }
                      for (var y = 0; y < step; y++)
                      {
                          dataT[ix, y] = (byte)(sum / thrs);
                          sum = sum - dataS[ix, 0] + dataS[ix, y + step + 1];
                      }
                      for (var y = step; y < height_step; y++)
                      {
                          dataT[ix, y] = (byte)(sum / thrs);
                          sum = sum - dataS[ix, y - step] + dataS[ix, y + step + 1];
                      }
                      for (var y = height_step; y < height; y++)
                      {
                          dataT[ix, y] = (byte)(sum / thrs);
                          sum = sum - dataS[ix, y - step] + dataS[ix, height - 1];
                      }
                  });

        }

        #endregion

        #region 16 bit

        /// <summary>
        /// The same wrapper pattern as the byte version, applied to 16-bit pixels.
        /// </summary>
        private Matrix<ushort> CalculateResult16Bit(Matrix<ushort> src)
        {
            Matrix<ushort> result = null;
            CalculateResult(src, null, ref result, this.iterations, this.kernelHalfWidth);
            return result;
        }

        /// <summary>
        /// Identical to the byte overload apart from the element type, including the buffer reuse
        /// across recursive calls.
        /// </summary>
        private static void CalculateResult(Matrix<ushort> source, Matrix<ushort> inter, ref Matrix<ushort> result, int iterations, int kernelHalfWidth)
        {

            inter = inter ?? new Matrix<ushort>(source.Width, source.Height);
            result = result ?? new Matrix<ushort>(source.Width, source.Height);

            CalculateHorizontalMean(source, inter, kernelHalfWidth);
            CalculateVerticalMean(inter, result, kernelHalfWidth);

            if (iterations > 1)
            {
                CalculateResult(result, inter, ref result, iterations - 1, kernelHalfWidth);
            }

        }

        /// <summary>
        /// The same clamped running-sum row mean as the byte horizontal pass.
        /// </summary>
        private static void CalculateHorizontalMean(Matrix<ushort> source, Matrix<ushort> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            var thrs = kernelHalfWidth * 2 + 1;
            if (width < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            var width_step = width - step - 1;

            var dataS = (ushort[,])source;
            var dataT = (ushort[,])target;
            System.Threading.Tasks.Parallel.For(
                  0,
                  height,
                  delegate(int iy)
                  {
                      // Declared long so that the running total is kept in 64 bits. The initial
                      // product of a ushort and an int is still computed as an int before it is
                      // widened.
                      long sum = dataS[0, iy] * (step + 1);
                      for (var i = 1; i <= step; i++)
                      {
                          sum += dataS[i, iy];
                      }
                      for (var x = 0; x < step; x++)
                      {
                          // The cast back to ushort cannot overflow, because the quotient is a
                          // mean of ushort values; truncation rounds down as in the byte pass.
                          dataT[x, iy] = (ushort)(sum / thrs);
                          sum = sum - dataS[0, iy] + dataS[x + step + 1, iy];
                      }
                      for (var x = step; x < width_step; x++)
                      {
                          dataT[x, iy] = (ushort)(sum / thrs);
                          sum = sum - dataS[x - step, iy] + dataS[x + step + 1, iy];
                      }
                      for (var x = width_step; x < width; x++)
                      {
                          dataT[x, iy] = (ushort)(sum / thrs);
                          sum = sum - dataS[x - step, iy] + dataS[width - 1, iy];
                      }
                  });

        }

        /// <summary>
        /// The column-wise counterpart of the 16-bit horizontal pass, with the same height check
        /// and bottom-edge clamping.
        /// </summary>
        private static void CalculateVerticalMean(Matrix<ushort> source, Matrix<ushort> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            var thrs = kernelHalfWidth * 2 + 1;
            if (height < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            var height_step = height - step - 1;

            var dataS = (ushort[,])source;
            var dataT = (ushort[,])target;
            System.Threading.Tasks.Parallel.For(
                    0,
                    width,
                    delegate(int ix)
                    {
                        // Long accumulator, as in the 16-bit horizontal pass.
                        long sum = dataS[ix, 0] * (step + 1);
                        for (var i = 1; i <= step; i++)
                        {
                            sum += dataS[ix, i];
                        }
                        for (var y = 0; y < step; y++)
                        {
                            dataT[ix, y] = (ushort)(sum / thrs);
                            sum = sum - dataS[ix, 0] + dataS[ix, y + step + 1];
                        }
                        for (var y = step; y < height_step; y++)
                        {
                            dataT[ix, y] = (ushort)(sum / thrs);
                            sum = sum - dataS[ix, y - step] + dataS[ix, y + step + 1];
                        }
                        for (var y = height_step; y < height; y++)
                        {
                            dataT[ix, y] = (ushort)(sum / thrs);
                            sum = sum - dataS[ix, y - step] + dataS[ix, height - 1];
                        }
                    });

        }

        #endregion

        #region 32 bit

        /// <summary>
        /// Float wrapper: no rounding to integers happens, so results keep fractional means.
        /// </summary>
        private Matrix<float> CalculateResult32Bit(Matrix<float> src)
        {
            Matrix<float> result = null;
            CalculateResult(src, null, ref result, this.iterations, this.kernelHalfWidth);
            return result;
        }

        /// <summary>
        /// Same two-buffer recursion as the integer overloads, on float matrices.
        /// </summary>
        private static void CalculateResult(Matrix<float> source, Matrix<float> inter, ref Matrix<float> result, int iterations, int kernelHalfWidth)
        {

            inter = inter ?? new Matrix<float>(source.Width, source.Height);
            result = result ?? new Matrix<float>(source.Width, source.Height);

            CalculateHorizontalMean(source, inter, kernelHalfWidth);
            CalculateVerticalMean(inter, result, kernelHalfWidth);

            if (iterations > 1)
            {
                CalculateResult(result, inter, ref result, iterations - 1, kernelHalfWidth);
            }

        }

        /// <summary>
        /// The same clamped running-sum row mean, carried out in float arithmetic.
        /// </summary>
        private static void CalculateHorizontalMean(Matrix<float> source, Matrix<float> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            var thrs = kernelHalfWidth * 2 + 1;
            if (width < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            var width_step = width - step - 1;

            var dataS = (float[,])source;
            var dataT = (float[,])target;
            System.Threading.Tasks.Parallel.For(
                0,
                height,
                delegate(int iy)
                {
                    // Here the sum is a float, so the division gives fractional means. The
                    // repeated subtract-and-add can accumulate float rounding error along long
                    // rows.
                    var sum = dataS[0, iy] * (step + 1);
                    for (var i = 1; i <= step; i++)
                    {
                        sum += dataS[i, iy];
                    }
                    for (var x = 0; x < step; x++)
                    {
                        dataT[x, iy] = sum/thrs;
                        sum = sum - dataS[0, iy] + dataS[x + step + 1, iy];
                    }
                    for (var x = step; x < width_step; x++)
                    {
                        dataT[x, iy] = sum / thrs;
                        sum = sum - dataS[x - step, iy] + dataS[x + step + 1, iy];
                    }
                    for (var x = width_step; x < width; x++)
                    {
                        dataT[x, iy] = sum / thrs;
                        sum = sum - dataS[x - step, iy] + dataS[width - 1, iy];
                    }
                });

        }

        /// <summary>
        /// The column-wise float pass, mirroring the byte vertical pass with the same height
        /// requirement.
        /// </summary>
        private static void CalculateVerticalMean(Matrix<float> source, Matrix<float> target, int kernelHalfWidth)
        {
            var width = source.Width;
            var height = source.Height;
            var thrs = kernelHalfWidth * 2 + 1;
            if (height < thrs)
            {
                throw new ArgumentException("Die angegebene Kernelgröße ist zu groß für das Bild.");
            }
            var step = kernelHalfWidth;
            var height_step = height - step - 1;

            var dataS = (float[,])source;
            var dataT = (float[,])target;
            System.Threading.Tasks.Parallel.For(
                  0,
                  width,
                  delegate(int ix)
                  {
                      // The float running sum for column ix starts with the top pixel counted k+1
                      // times, replicating the top border.
                      var sum = dataS[ix, 0] * (step + 1);
                      for (var i = 1; i <= step; i++)
                      {
                          sum += dataS[ix, i];
                      }
                      for (var y = 0; y < step; y++)
                      {
                          dataT[ix, y] = sum / thrs;
                          sum = sum - dataS[ix, 0] + dataS[ix, y + step + 1];
                      }
                      for (var y = step; y < height_step; y++)
                      {
                          dataT[ix, y] = sum / thrs;
                          sum = sum - dataS[ix, y - step] + dataS[ix, y + step + 1];
                      }
                      for (var y = height_step; y < height; y++)
                      {
                          dataT[ix, y] = sum / thrs;
                          sum = sum - dataS[ix, y - step] + dataS[ix, height - 1];
                      }
                  });

        }

        #endregion
        #endregion
    }
}
