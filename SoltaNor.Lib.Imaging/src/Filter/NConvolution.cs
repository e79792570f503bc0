/*
 * Two graph nodes convolve 8-bit, 16-bit or 32-bit float matrices with a 2D kernel. Each node
 * reads its port tokens in Work and stores that run's settings in fields. It then hands the source
 * to an ImageFilterHelper, which calls back into the per-type method for the source's element
 * type; if a required input is missing, the source token is forwarded unchanged. NConvolution
 * applies one fixed kernel: it computes interior pixels in parallel columns and then border pixels
 * serially, using only the taps that fall inside the image. NDynamicConvolution picks a kernel per
 * pixel from a KernelPyramid, using a value read from a scale matrix, and copies pixels whose
 * scale value is not positive.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// Convolution with a kernel
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NConvolution : VisualNode
    {
        /// <summary>
        /// Used both to seed the optional ports in OnInitPortDefaults and as fallbacks when Work
        /// reads a token without a value.
        /// </summary>
        private const bool DEF_AUTONORM = true;
        private const bool DEF_ZEROSHIFT = false;

        private readonly InPort sourceIP;
        private readonly InPort kernelIP;
        private readonly InPort autoNormIP;
        private readonly InPort zeroShiftIP;
        private readonly OutPort resultOP;

        /// <summary>
        /// Holds the three per-type callbacks; its SupportedTypes also decides which element types
        /// the source port accepts.
        /// </summary>
        private readonly ImageFilterHelper filterHelper;
        /// <summary>
        /// Set by Work just before filterHelper.Process runs. The Calculate and CalcPixel methods
        /// read these fields instead of taking parameters, so they depend on Work having filled
        /// them first.
        /// </summary>
        private Matrix<float> kernel;
        private bool autoNorm;
        private bool zeroShift;

        /// <seealso cref="SoltaNor.Core.Node.Node"/>
        public NConvolution() : base(true, false)
        {
            // Built before the ports because sourceIP takes its accepted types from
            // filterHelper.SupportedTypes.
            filterHelper = new ImageFilterHelper
            {
                Filter8Bit = CalculateByteResult,
                Filter16Bit = CalculateUInt16Result,
                Filter32Bit = CalculateSingleResult,
            };
            
            kernelIP = new InPort(this, "kernel", typeof(Matrix<float>));
            sourceIP = new InPort(this, "source", filterHelper.SupportedTypes);
            
            autoNormIP = new InPort(this, "autoNorm", typeof(bool));
            // Optional, like zeroShift below; when unconnected, the default token set in
            // OnInitPortDefaults supplies the value.
            autoNormIP.IsMandatory = false;

            zeroShiftIP = new InPort(this, "zeroShift", typeof(bool));
            zeroShiftIP.IsMandatory = false;

            resultOP = new OutPort(this, "result", sourceIP);

            AttachExtension(new InPortPersistenceExt());
        }

        /// <see cref="SoltaNor.Core.Node.Node.InitVisualization()"/>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The four inputs are shown on the left side with indices 0 to 3, in the same order as
            // listed here.
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            kernelIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            autoNormIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            zeroShiftIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
        }

        /// <see cref="SoltaNor.Core.Node.Node.OnInitPortDefaults()"/>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // The defaults are wrapped as valid tokens, so the optional ports carry a value even
            // when nothing is connected.
            autoNormIP.UpdateToken(new Token(DEF_AUTONORM, TokenState.Valid));
            zeroShiftIP.UpdateToken(new Token(DEF_ZEROSHIFT, TokenState.Valid));
        }

        /// <see cref="SoltaNor.Core.Node.Node.Work(TokenSet)"/>
        public override void Work(TokenSet ts)
        {
            // Kept so it can be forwarded as it is when no kernel arrives.
            Token srcTok = ts[sourceIP];

            // These settings must be in fields before Process, because the per-type callbacks
            // receive only the source matrix.
            autoNorm = ts[autoNormIP].GetValue<bool>(DEF_AUTONORM);
            zeroShift = ts[zeroShiftIP].GetValue<bool>(DEF_ZEROSHIFT);
            kernel = ts[kernelIP].GetValue<Matrix<float>>(null);

            // A missing kernel makes the node pass the source through rather than produce an empty
            // result.
            if (kernel == null)
            {
                resultOP.UpdateToken(srcTok);
                return;
            }

            // Process dispatches to CalculateByteResult, CalculateUInt16Result or
            // CalculateSingleResult according to the source's element type.
            resultOP.UpdateToken(filterHelper.Process(ts, sourceIP));
        }

        /// <summary>
        /// Convolution with 8 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<byte> CalculateByteResult(Matrix<byte> source)
        {
            // Convolves an 8-bit image with the kernel field. The interior pass and the border
            // passes together write each pixel exactly once, including on images smaller than the
            // kernel.
            int srcW = source.Width;
            int srcH = source.Height;

            int krnW = kernel.Width;
            int krnH = kernel.Height;
            // Centre tap index. For width 5 it is 2, so taps span ix-2 to ix+2; for even width 4
            // it is also 2, so taps span ix-2 to ix+1.
            int krnXm = krnW / 2;
            int krnYm = krnH / 2;

            Matrix<byte> result = new Matrix<byte>(srcW, srcH);

            // Matrices are used as 2D arrays indexed [x, y]; the kernel is indexed [kx, ky], with
            // kx running across its width.
            byte[,] src = source;
            float[,] krn = kernel;

            // Normalize offset to avoid color overflow
            float value;
            // sum collects the positive weights and offset collects the magnitude of the negative
            // ones over the whole kernel. Every interior tap lies inside the image, so these fixed
            // totals apply there. For a 3x3 kernel with rows 1 2 1, 0 0 0 and -1 -2 -1, sum = 4
            // and offset = 4.
            float sum = 0f;
            float offset = 0f;
            for (int kx = 0; kx < krnW; kx++)
            {
                for (int ky = 0; ky < krnH; ky++)
                {
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            // With samples in 0..1 and no zeroShift, (colVal + offset) * scale maps the lowest
            // response, -offset, to 0 and the highest, sum, to 1. For sum = 4 and offset = 4, a
            // flat area gives (0 + 4) / 8 = 0.5. An all-zero kernel keeps scale at 1 to avoid
            // dividing by zero.
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            // With zeroShift, 127 is subtracted from each sample before weighting and 0.5 is added
            // to the final value. For a kernel whose weights add to zero, the input shift cancels
            // out of the sum.
            float inShift = zeroShift ? -127f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            // Center of image, excluding borders
            int minX = krnXm;
            // Exclusive upper bound of the interior columns, equal to srcW - krnW + krnXm + 1, the
            // same bound the border loops use. For srcW = 10 and krnW = 5 it is 8, so the interior
            // covers x = 2 to 7 and the rightmost tap reaches x = 9.
            int maxX = srcW - ((krnW - krnXm) - 1);
            int maxY = srcH - ((krnH - krnYm) - 1);

            // Handles all interior rows of one column. Each call writes only its own column, so
            // Parallel.For can run columns concurrently without two threads writing the same
            // pixel.
            Action<int> ip = (ix) =>
            {
                float colVal;
                for (int iy = krnYm; iy < maxY; iy++)
                {
                    colVal = 0f;
                    for (int ky = 0; ky < krnH; ky++)
                    {
                        for (int kx = 0; kx < krnW; kx++)
                        {
                            // No bounds checks are needed because the interior ranges keep every
                            // tap inside the source.
                            colVal += krn[kx, ky] * (src[ix + kx - krnXm, iy + ky - krnYm] + inShift);
                        }
                    }
                    // Brings the 8-bit weighted sum onto a 0..1 scale before the offset mapping
                    // and SetColorValue.
                    colVal /= 255f;
                    if (autoNorm)
                    {
                        colVal = (colVal + offset) * scale;
                    }
                    result.SetColorValue(ix, iy, colVal + outShift);
                }
            };
            // If the image is narrower than the kernel, maxX is not above minX and no iterations
            // run; the border loops then cover every pixel.
            Parallel.For(minX, maxX, ip);

            // Border
            for (int iy = 0; iy < srcH; iy++)
            {
                // Left border columns, for every row; the ix < srcW check covers images narrower
                // than krnXm.
                for (int ix = 0; ix < krnXm && ix < srcW; ix++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                // Right border columns start at maxX, raised to at least krnXm so that no column
                // is handled by both the left and the right loop on narrow images.
                for (int ix = Math.Max(krnXm, srcW - krnW + krnXm + 1); ix < srcW; ix++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }
            // Only interior columns here, for their top and bottom rows, since the loops above
            // already covered every row of the border columns.
            for (int ix = krnXm; ix < srcW - krnW + krnXm + 1; ix++)
            {
                for (int iy = 0; iy < krnYm && iy < srcH; iy++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                // Starting at max(krnYm, maxY) stops the bottom rows from repeating the top rows
                // when the image is shorter than the kernel.
                for (int iy = Math.Max(krnYm, srcH - krnH + krnYm + 1); iy < srcH; iy++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }

            return result;
        }
        /// <summary>
        /// Computes one border pixel from only the taps inside the image. sum and offset come from
        /// those same taps, so autoNorm adapts to the clipped kernel. A 3x3 kernel of all 1/9 at a
        /// corner keeps 4 taps, so sum = 4/9 and scale = 9/4, and the result is the mean of those 4
        /// pixels rather than 4/9 of it.
        /// </summary>
        private void CalcPixel(byte[,] src, Matrix<byte> result, float[,] krn, int srcW, int srcH, int krnW, int krnH, int krnXm, int krnYm, int px, int py)
        {
            float inShift = zeroShift ? -127f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            float sum = 0f;
            float offset = 0f;
            float colVal = 0f;
            for (int ky = 0; ky < krnH; ky++)
            {
                int krnPy = ky - krnYm + py;
                // Kernel rows that fall outside the image are skipped entirely rather than padded.
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    int krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    float krnValue = krn[kx, ky];
                    if (krnValue > 0)
                    {
                        sum += krnValue;
                    }
                    if (krnValue < 0)
                    {
                        offset -= krnValue;
                    }
                    colVal += krnValue * (src[krnPx, krnPy] + inShift);
                }
            }
            // Same division as the interior, so border and interior samples are weighted on the
            // same 0..1 scale.
            colVal /= 255f;
            if (autoNorm)
            {
                // Computed per pixel from the clipped taps; without autoNorm the shifted raw sum
                // is written.
                float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;
                colVal = (colVal + offset) * scale;
            }
            result.SetColorValue(px, py, colVal + outShift);
        }

        /// <summary>
        /// Convolution with 16 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<ushort> CalculateUInt16Result(Matrix<ushort> source)
        {
            // Same two-pass scheme as CalculateByteResult, but for 16-bit samples: zeroShift
            // subtracts 32767, and the weighted sum is divided by 65535.
            int srcW = source.Width;
            int srcH = source.Height;

            int krnW = kernel.Width;
            int krnH = kernel.Height;
            int krnXm = krnW / 2;
            int krnYm = krnH / 2;

            Matrix<ushort> result = new Matrix<ushort>(srcW, srcH);

            ushort[,] src = source;
            float[,] krn = kernel;

            // Normalize offset to avoid color overflow
            float value;
            // Positive and negative weight totals over the full kernel, used only by the interior
            // pass; border pixels recompute them from their clipped taps.
            float sum = 0f;
            float offset = 0f;
            for (int kx = 0; kx < krnW; kx++)
            {
                for (int ky = 0; ky < krnH; ky++)
                {
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            float inShift = zeroShift ? -32767f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            // Center of image, excluding borders
            int minX = krnXm;
            // Same exclusive bounds as the 8-bit path; for srcW = 6 and krnW = 3, interior x runs
            // from 1 to 4.
            int maxX = srcW - ((krnW - krnXm) - 1);
            int maxY = srcH - ((krnH - krnYm) - 1);

            Action<int> ip = (ix) =>
            {
                float colVal;
                for (int iy = krnYm; iy < maxY; iy++)
                {
                    colVal = 0f;
                    for (int ky = 0; ky < krnH; ky++)
                    {
                        for (int kx = 0; kx < krnW; kx++)
                        {
                            colVal += krn[kx, ky] * (src[ix + kx - krnXm, iy + ky - krnYm] + inShift);
                        }
                    }
                    // A full-white pixel under a single weight of 1 gives 65535 / 65535 = 1.
                    colVal /= 65535f;
                    if (autoNorm)
                    {
                        colVal = (colVal + offset) * scale;
                    }
                    result.SetColorValue(ix, iy, colVal + outShift);
                }
            };
            // Column-parallel interior; an empty range when the image is narrower than the kernel.
            Parallel.For(minX, maxX, ip);

            // Border
            for (int iy = 0; iy < srcH; iy++)
            {
                // The border loops match the 8-bit version, so every pixel is written once.
                for (int ix = 0; ix < krnXm && ix < srcW; ix++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                for (int ix = Math.Max(krnXm, srcW - krnW + krnXm + 1); ix < srcW; ix++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }
            for (int ix = krnXm; ix < srcW - krnW + krnXm + 1; ix++)
            {
                for (int iy = 0; iy < krnYm && iy < srcH; iy++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                for (int iy = Math.Max(krnYm, srcH - krnH + krnYm + 1); iy < srcH; iy++)
                {
                    CalcPixel(src, result, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }

            return result;
        }
        /// <summary>
        /// Border pixel for 16-bit images, with the same tap clipping and per-pixel normalisation
        /// as the 8-bit overload; the array type selects this overload.
        /// </summary>
        private void CalcPixel(ushort[,] src, Matrix<ushort> result, float[,] krn, int srcW, int srcH, int krnW, int krnH, int krnXm, int krnYm, int px, int py)
        {
            float inShift = zeroShift ? -32767f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            float sum = 0f;
            float offset = 0f;
            float colVal = 0f;
            for (int ky = 0; ky < krnH; ky++)
            {
                int krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    int krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    float krnValue = krn[kx, ky];
                    if (krnValue > 0)
                    {
                        sum += krnValue;
                    }
                    if (krnValue < 0)
                    {
                        offset -= krnValue;
                    }
                    colVal += krnValue * (src[krnPx, krnPy] + inShift);
                }
            }
            // Uses the 16-bit divisor, so the border agrees with the interior path.
            colVal /= 65535f;
            if (autoNorm)
            {
                float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;
                colVal = (colVal + offset) * scale;
            }
            result.SetColorValue(px, py, colVal + outShift);
        }

        /// <summary>
        /// Convolution with 32 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<float> CalculateSingleResult(Matrix<float> source)
        {
            // 32-bit variant: samples are weighted as they are with no divisor, zeroShift
            // subtracts 0.5, and values are stored straight into res instead of through
            // SetColorValue.
            int srcW = source.Width;
            int srcH = source.Height;

            int krnW = kernel.Width;
            int krnH = kernel.Height;
            int krnXm = krnW / 2;
            int krnYm = krnH / 2;

            Matrix<float> result = new Matrix<float>(srcW, srcH);

            float[,] src = source;
            float[,] res = result;
            float[,] krn = kernel;

            // Normalize offset to avoid color overflow
            float value;
            float sum = 0f;
            float offset = 0f;
            for (int kx = 0; kx < krnW; kx++)
            {
                for (int ky = 0; ky < krnH; ky++)
                {
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            // Same weight totals as the integer paths; with samples in 0..1, autoNorm maps the
            // output range onto 0..1 in the same way.
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            // For float samples, the shift of 0.5 is applied on the way in and added back on the
            // way out.
            float inShift = zeroShift ? -0.5f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            // Center of image, excluding borders
            int minX = krnXm;
            int maxX = srcW - ((krnW - krnXm) - 1);
            int maxY = srcH - ((krnH - krnYm) - 1);

            Action<int> ip = (ix) =>
            {
                float colVal;
                for (int iy = krnYm; iy < maxY; iy++)
                {
                    colVal = 0f;
                    for (int ky = 0; ky < krnH; ky++)
                    {
                        for (int kx = 0; kx < krnW; kx++)
                        {
                            colVal += krn[kx, ky] * (src[ix + kx - krnXm, iy + ky - krnYm] + inShift);
                        }
                    }
                    if (autoNorm)
                    {
                        colVal = (colVal + offset) * scale;
                    }
                    // The stored value is the plain float, with no range conversion.
                    res[ix, iy] = colVal + outShift;
                }
            };
            // Each column is written by one task only.
            Parallel.For(minX, maxX, ip);

            // Border
            for (int iy = 0; iy < srcH; iy++)
            {
                for (int ix = 0; ix < krnXm && ix < srcW; ix++)
                {
                    // Border pixels go through the float overload of CalcPixel, which writes into
                    // res.
                    CalcPixel(src, res, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                for (int ix = Math.Max(krnXm, srcW - krnW + krnXm + 1); ix < srcW; ix++)
                {
                    CalcPixel(src, res, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }
            for (int ix = krnXm; ix < srcW - krnW + krnXm + 1; ix++)
            {
                for (int iy = 0; iy < krnYm && iy < srcH; iy++)
                {
                    CalcPixel(src, res, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
                for (int iy = Math.Max(krnYm, srcH - krnH + krnYm + 1); iy < srcH; iy++)
                {
                    CalcPixel(src, res, krn, srcW, srcH, krnW, krnH, krnXm, krnYm, ix, iy);
                }
            }

            return result;
        }
        /// <summary>
        /// Float border pixel: taps are clipped to the image, and sum and offset are recomputed
        /// from the taps that remain.
        /// </summary>
        private void CalcPixel(float[,] src, float[,] res, float[,] krn, int srcW, int srcH, int krnW, int krnH, int krnXm, int krnYm, int px, int py)
        {
            float inShift = zeroShift ? -0.5f : 0f;
            float outShift = zeroShift ? 0.5f : 0f;

            float sum = 0f;
            float offset = 0f;
            float colVal = 0f;
            for (int ky = 0; ky < krnH; ky++)
            {
                int krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    int krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    float krnValue = krn[kx, ky];
                    if (krnValue > 0)
                    {
                        sum += krnValue;
                    }
                    if (krnValue < 0)
                    {
                        offset -= krnValue;
                    }
                    colVal += krnValue * (src[krnPx, krnPy] + inShift);
                }
            }
            // Without autoNorm, the clipped sum plus outShift is stored as it is.
            if (autoNorm)
            {
                float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;
                colVal = (colVal + offset) * scale;
            }
            res[px, py] = colVal + outShift;
        }
    }

    /// <summary>
    /// Dynamic Convolution
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NDynamicConvolution : VisualNode
    {
        /// <summary>
        /// Default KernelPyramid cache size; Work clamps negative port values to 0.
        /// </summary>
        private const int DEF_CACHESIZE = 257;

        private readonly InPort kernelIP;
        private readonly InPort scaleIP;
        private readonly InPort cacheSizeIP;
        private readonly InPort sourceIP;
        
        private readonly OutPort resultOP;

        private readonly ImageFilterHelper filterHelper;
        /// <summary>
        /// At most one of the three scale matrices is set per run, and scaleAccessor reads from
        /// that one.
        /// </summary>
        private Matrix<byte> scaleM8;
        private Matrix<ushort> scaleM16;
        private Matrix<float> scaleM32;
        private Func<int, int, float> scaleAccessor;
        /// <summary>
        /// Rebuilt on each Work call from the kernel and cache size. The CalcPixel overloads fetch
        /// per-pixel kernels from it, called from several Parallel.For tasks at once.
        /// </summary>
        private KernelPyramid pyramid;
        
        public NDynamicConvolution() : base(true, false)
        {
            filterHelper = new ImageFilterHelper
            {
                Filter8Bit = CalculateByteResult,
                Filter16Bit = CalculateUInt16Result,
                Filter32Bit = CalculateSingleResult,
            };

            // Accepts any of the three matrix types; Work checks both the type the port reports
            // and the actual token value.
            scaleIP = new InPort(this, "scale",
                typeof(Matrix<byte>),
                typeof(Matrix<ushort>), 
                typeof(Matrix<float>));
            kernelIP = new InPort(this, "kernel", typeof(Matrix<float>));
            cacheSizeIP = new InPort(this, "cacheSize", typeof(int));
            // Optional; when unconnected, the default token from OnInitPortDefaults applies.
            cacheSizeIP.IsMandatory = false;
            sourceIP = new InPort(this, "source", filterHelper.SupportedTypes);

            resultOP = new OutPort(this, "result", sourceIP);

            AttachExtension(new InPortPersistenceExt());
        }

        /// <see cref="SoltaNor.Core.Node.Node.OnInitPortDefaults()" />
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Seeds cacheSize with DEF_CACHESIZE, so the optional port has a value even when
            // unconnected.
            cacheSizeIP.UpdateToken(new Token(DEF_CACHESIZE));
        }

        /// <see cref="SoltaNor.Core.Node.Node.InitVisualization(NodeVisualization)" />
        protected override void InitVisualization(NodeVisualization nVis)
        {
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            kernelIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            scaleIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            cacheSizeIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
        }

        /// <see cref="SoltaNor.Core.Node.Node.Work(SoltaNor.Core.TokenSet)" />
        public override void Work(TokenSet ts)
        {
            Token srcTok = ts[sourceIP];

            Matrix<float> kernel = ts[kernelIP].GetValue<Matrix<float>>(null);
            // A negative cache size becomes 0 before it reaches KernelPyramid.
            int maxCache = Math.Max(0, ts[cacheSizeIP].GetValue<int>(DEF_CACHESIZE));

            Token scaleTok = ts[scaleIP];

            // Cleared first, so a scale matrix from an earlier run is never reused when this run's
            // token has another type or none.
            scaleM8 = null;
            scaleM16 = null;
            scaleM32 = null;
            scaleAccessor = null;

            // An accessor is chosen only when the port's SupportedDataType and the runtime type of
            // the value both match the same matrix type.
            if (scaleIP.SupportedDataType == typeof(Matrix<byte>) && scaleTok.Value is Matrix<byte>)
            {
                scaleM8 = (Matrix<byte>)scaleTok.Value;
                scaleAccessor = GetScaleValue8;
            }
            else if (scaleIP.SupportedDataType == typeof(Matrix<ushort>) && scaleTok.Value is Matrix<ushort>)
            {
                scaleM16 = (Matrix<ushort>)scaleTok.Value;
                scaleAccessor = GetScaleValue16;
            }
            else if (scaleIP.SupportedDataType == typeof(Matrix<float>) && scaleTok.Value is Matrix<float>)
            {
                scaleM32 = (Matrix<float>)scaleTok.Value;
                scaleAccessor = GetScaleValue32;
            }

            // With no kernel, or no usable scale matrix, the source token passes through
            // unchanged.
            if (kernel == null || scaleAccessor == null)
            {
                resultOP.UpdateToken(srcTok);
                return;
            }

            // A new pyramid each run, so changes to the kernel or the cache size take effect on
            // the next Work.
            pyramid = new KernelPyramid(kernel, maxCache);

            resultOP.UpdateToken(filterHelper.Process(ts, sourceIP));
        }

        /// <summary>
        /// Pixels outside the scale matrix read as 0, which the Calculate methods treat as copy the
        /// source sample. A smaller scale matrix therefore limits filtering to its own area. Only
        /// the upper bounds are checked, since the loops pass non-negative indices.
        /// </summary>
        private float GetScaleValue8(int x, int y)
        {
            return x < scaleM8.Width && y < scaleM8.Height ? scaleM8.GetColorValue(x, y) : 0;
        }
        /// <summary>
        /// 16-bit scale values go through GetColorValue, like the 8-bit ones.
        /// </summary>
        private float GetScaleValue16(int x, int y)
        {
            return x < scaleM16.Width && y < scaleM16.Height ? scaleM16.GetColorValue(x, y) : 0;
        }
        /// <summary>
        /// Float scale values are returned as stored, without GetColorValue.
        /// </summary>
        private float GetScaleValue32(int x, int y)
        {
            return x < scaleM32.Width && y < scaleM32.Height ? scaleM32[x, y] : 0;
        }
        
        /// <summary>
        /// Convolution with 8 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<byte> CalculateByteResult(Matrix<byte> source)
        {
            // For each pixel, a positive scale selects a pyramid kernel and the filtered value is
            // written through SetColorValue; zero or negative scale copies the raw source byte.
            // Columns run in parallel, and each writes only its own pixels.
            int srcW = source.Width;
            int srcH = source.Height;

            Matrix<byte> result = new Matrix<byte>(srcW, srcH);

            byte[,] src = source;
            byte[,] res = result;

            Parallel.For(0, srcW, (ix) =>
            {
                for (int iy = 0; iy < srcH; iy++)
                {
                    float scale = scaleAccessor.Invoke(ix, iy);
                    if (scale > 0f)
                    {
                        result.SetColorValue(ix, iy, CalcPixel(src, scale, srcW, srcH, ix, iy));
                    }
                    else
                    {
                        // The raw copy keeps the exact source byte and skips the float conversion.
                        res[ix, iy] = src[ix, iy];
                    }
                }
            }
            );
            
            return result;
        }
        /// <summary>
        /// Filters one pixel with the pyramid kernel for scale s. Unlike NConvolution, the offset
        /// mapping is always applied. A first pass totals the weights of the in-bounds taps and a
        /// second pass sums the weighted samples over the same taps.
        /// </summary>
        private float CalcPixel(byte[,] src, float s, int srcW, int srcH, int px, int py)
        {
            // Width and height are read from the returned array on every call, because the kernel
            // depends on s.
            float[,] krn = pyramid.GetKernel(s, KernelNormalization.None);

            int krnW = krn.GetLength(0);
            int krnXm = krnW / 2;
            int krnH = krn.GetLength(1);
            int krnYm = krnH / 2;

            // Normalize offset to avoid color overflow
            float sum = 0f;
            // Only taps inside the image count, so a kernel clipped at an edge is renormalised.
            // With nine taps of 1/9 and six inside at an edge pixel, scale = 9/6 and the result is
            // the mean of those six samples.
            float offset = 0f;
            float value;
            int krnPx, krnPy;
            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            // An all-zero kernel keeps scale at 1 to avoid dividing by zero.
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            float colVal = 0f;
            
            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    // Samples are brought to 0..1 before weighting, so the offset and scale act on
                    // the same range as in NConvolution.
                    colVal += src[krnPx, krnPy] / 255f * krn[kx, ky];
                }
            }

            // With sum = 4 and offset = 4, a flat area yields (0 + 4) / 8 = 0.5.
            return (colVal + offset) * scale;
        }

        /// <summary>
        /// Convolution with 16 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<ushort> CalculateUInt16Result(Matrix<ushort> source)
        {
            // The 16-bit counterpart of the byte version: pixels with positive scale are filtered
            // and the rest are copied raw.
            int srcW = source.Width;
            int srcH = source.Height;

            Matrix<ushort> result = new Matrix<ushort>(srcW, srcH);

            ushort[,] src = source;
            ushort[,] res = result;

            Parallel.For(0, srcW, (ix) =>
            {
                for (int iy = 0; iy < srcH; iy++)
                {
                    float scale = scaleAccessor.Invoke(ix, iy);
                    if (scale > 0f)
                    {
                        result.SetColorValue(ix, iy, CalcPixel(src, scale, srcW, srcH, ix, iy));
                    }
                    else
                    {
                        // The unfiltered ushort sample is copied without conversion.
                        res[ix, iy] = src[ix, iy];
                    }
                }
            }
            );

            return result;
        }
        /// <summary>
        /// Same two passes as the byte overload; only the sample divisor changes, to 65535.
        /// </summary>
        private float CalcPixel(ushort[,] src, float s, int srcW, int srcH, int px, int py)
        {
            float[,] krn = pyramid.GetKernel(s, KernelNormalization.None);

            int krnW = krn.GetLength(0);
            int krnXm = krnW / 2;
            int krnH = krn.GetLength(1);
            int krnYm = krnH / 2;

            // Normalize offset to avoid color overflow
            float sum = 0f;
            float offset = 0f;
            float value;
            int krnPx, krnPy;
            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            float colVal = 0f;

            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    // Each 16-bit sample is divided by 65535 before weighting, so a full-white
                    // sample counts as 1.
                    colVal += src[krnPx, krnPy] / 65535f * krn[kx, ky];
                }
            }

            return (colVal + offset) * scale;
        }

        /// <summary>
        /// Convolution with 32 Bit images
        /// </summary>
        /// <see cref="SoltaNor.Lib.Imaging.Filter.ImageFilterHelper.ImageFilter{TIn}" />
        private Matrix<float> CalculateSingleResult(Matrix<float> source)
        {
            // Float variant: values are stored directly in res, and CalcPixel is used only where
            // the scale is positive.
            int srcW = source.Width;
            int srcH = source.Height;
            
            Matrix<float> result = new Matrix<float>(srcW, srcH);
            
            float[,] src = source;
            float[,] res = result;
            
            Parallel.For(0, srcW, (ix) =>
                {
                    for (int iy = 0; iy < srcH; iy++)
                    {
                        float scale = scaleAccessor.Invoke(ix, iy);
                        // For a scale of 0 or below, the source sample is copied as it is.
                        res[ix, iy] = scale > 0f ? CalcPixel(src, scale, srcW, srcH, ix, iy) : src[ix, iy];
                    }
                }
            );
            
            return result;
        }
        /// <summary>
        /// Float overload: same weight totals and tap clipping, but samples are weighted without a
        /// divisor.
        /// </summary>
        private float CalcPixel(float[,] src, float s, int srcW, int srcH, int px, int py)
        {
            float[,] krn = pyramid.GetKernel(s, KernelNormalization.None);

            int krnW = krn.GetLength(0);
            int krnXm = krnW / 2;
            int krnH = krn.GetLength(1);
            int krnYm = krnH / 2;

            float sum = 0;
            float offset = 0f;
            float value;
            int krnPx, krnPy;
            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    value = krn[kx, ky];
                    if (value > 0)
                    {
                        sum += value;
                    }
                    if (value < 0)
                    {
                        offset -= value;
                    }
                }
            }
            float scale = (sum + offset) > 0 ? 1f / (sum + offset) : 1f;

            float colVal = 0f;
            for (int ky = 0; ky < krnH; ky++)
            {
                krnPy = ky - krnYm + py;
                if (krnPy < 0 || krnPy >= srcH)
                {
                    continue;
                }
                for (int kx = 0; kx < krnW; kx++)
                {
                    krnPx = kx - krnXm + px;
                    if (krnPx < 0 || krnPx >= srcW)
                    {
                        continue;
                    }
                    // Samples are used unscaled, so the output range follows the input range
                    // before the offset mapping.
                    colVal += src[krnPx, krnPy] * krn[kx, ky];
                }
            }

            // The same mapping as the integer overloads, returned as a float for direct storage.
            return (colVal + offset) * scale;
        }
    }
}
