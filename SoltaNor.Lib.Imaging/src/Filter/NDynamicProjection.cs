/*
 * Projects every source pixel onto a zero-filled result by adding a kernel around it, with the
 * kernel's size picked per pixel from a scale image. Work reads the kernel, cache size, exposure,
 * normalization and scale image. It picks the scale matrix and accessor that match the scale
 * port's data type, builds a KernelPyramid, and then calls filterHelper.Process. The helper's
 * filters for each pixel depth are the three Calculate*Result methods. Those callbacks read fields
 * that Work sets on every call, so Work must set the fields before Process runs. If the kernel is
 * missing or the scale image has no matching type, the source token is passed through unchanged.
 */
using System;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Tools.Mathematics;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Filter
{
    /// <summary>
    /// This node renders the source image onto the result image with respect to
    /// the kernel given and the scale that is taken from the scale image.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NDynamicProjection : VisualNode
    {
        #region Constants

        /// <summary>
        /// Used both as the port default and as the fallback in Work, where negative values are
        /// clamped to 0 before the pyramid is built.
        /// </summary>
        private const int DEF_CACHESIZE = 257;
        private const KernelNormalization DEF_NORM = KernelNormalization.Max;
        private const float DEF_EXPOSURE = 1;

        #endregion // Constants

        #region Ports

        /// <summary>
        /// The optional ports (cacheSize, norm, exposure) get their values from OnInitPortDefaults
        /// when nothing is connected.
        /// </summary>
        readonly InPort kernelIP, scaleIP, cacheSizeIP, normIP, sourceIP,
            exposureIP;
        /// <summary>
        /// Its type follows sourceIP, so the result has the same pixel depth as the source.
        /// </summary>
        readonly OutPort resultOP;

        #endregion // Ports

        #region Fields

        readonly ImageFilterHelper filterHelper;
        /// <summary>
        /// At most one of these three matrices is non-null after Work, and it is the one read by
        /// the delegate stored in scaleAccessor.
        /// </summary>
        Matrix<byte> scaleM8;
        Matrix<ushort> scaleM16;
        Matrix<float> scaleM32;
        Func<int, int, float> scaleAccessor;
        /// <summary>
        /// Exposure, pyramid and norm are per-call state set in Work and read by the Calculate and
        /// ProjectPixel methods during filterHelper.Process.
        /// </summary>
        float exposure;
        KernelPyramid pyramid;
        KernelNormalization norm;

        #endregion // Fields

        #region Constructor

        public NDynamicProjection()
            : base(true, false)
        {
            // Maps each supported pixel depth to its own Calculate*Result callback; sourceIP
            // accepts exactly the types this helper reports.
            filterHelper = new ImageFilterHelper
            {
                Filter8Bit = new ImageFilterHelper.ImageFilter<byte>(
                        CalculateByteResult),
                Filter16Bit = new ImageFilterHelper.ImageFilter<ushort>(
                        CalculateUInt16Result),
                Filter32Bit = new ImageFilterHelper.ImageFilter<float>(
                        CalculateSingleResult)
            };

            // All three depths are accepted here; Work chooses the accessor by comparing
            // SupportedDataType with the runtime value.
            scaleIP = new InPort(this, "scale",
                typeof(Matrix<byte>), typeof(Matrix<ushort>),
                typeof(Matrix<float>));
            kernelIP = new InPort(this, "kernel",
                typeof(Matrix<float>));
            cacheSizeIP = new InPort(this, "cacheSize", typeof(int))
            { IsMandatory = false };
            normIP = new InPort(this, "norm", typeof(KernelNormalization))
            { IsMandatory = false };
            exposureIP = new InPort(this, "exposure", typeof(float))
            { IsMandatory = false };
            sourceIP = new InPort(this, "source", filterHelper.SupportedTypes);
            resultOP = new OutPort(this, "result", sourceIP);

            AttachExtension(new InPortPersistenceExt());
        }

        #endregion // Constructor

        #region INode methods

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // Seeds the optional ports with the same constants that Work uses as fallbacks.
            cacheSizeIP.UpdateToken(new Token(DEF_CACHESIZE));
            normIP.UpdateToken(new Token(DEF_NORM));
            exposureIP.UpdateToken(new Token(DEF_EXPOSURE));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The second argument orders the ports on the left edge: source, kernel, scale,
            // cacheSize, norm, exposure.
            sourceIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 0));
            kernelIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 1));
            scaleIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 2));
            cacheSizeIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 3));
            normIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 4));
            exposureIP.AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, 5));
        }

        /// <summary>
        /// Projects the source image with the kernels scaled by the scale image.
        /// </summary>
        public override void Work(TokenSet ts)
        {
            // Kept so it can be forwarded unchanged when no projection is possible.
            var sToken = ts[sourceIP];

            // kernel that defines projection
            var kernelToken = ts[kernelIP];
            // A null fallback makes a missing kernel take the pass-through branch below.
            var kernel = kernelToken.GetValue<Matrix<float>>(null);

            // maximal number of kernels
            int cacheSize = Math.Max(0, ts[cacheSizeIP].GetValue(DEF_CACHESIZE));

            // exposure
            exposure = ts[exposureIP].GetValue(DEF_EXPOSURE);

            // norm of normalization
            norm = ts[normIP].GetValue(DEF_NORM);

            // scale value tokens
            var sToken2 = ts[scaleIP];
            // All scale state is cleared first, so a matrix left over from an earlier call is
            // never read when this call's scale has no matching type.
            scaleM8 = null;
            scaleM16 = null;
            scaleM32 = null;
            scaleAccessor = null;
            // Both the port's declared type and the value's runtime type must match. If no branch
            // matches, scaleAccessor stays null and the node passes the source through.
            if (scaleIP.SupportedDataType == typeof(Matrix<byte>) &&
                sToken2.Value is Matrix<byte>)
            {
                scaleM8 = (Matrix<byte>)sToken2.Value;
                scaleAccessor = GetScaleValue8;
            }
            else
            if (scaleIP.SupportedDataType == typeof(Matrix<ushort>) &&
                sToken2.Value is Matrix<ushort>)
            {
                scaleM16 = (Matrix<ushort>)sToken2.Value;
                scaleAccessor = GetScaleValue16;
            }
            else
            if (scaleIP.SupportedDataType == typeof(Matrix<float>) &&
                sToken2.Value is Matrix<float>)
            {
                scaleM32 = (Matrix<float>)sToken2.Value;
                scaleAccessor = GetScaleValue32;
            }

            // prepare output
            if (kernel == null || scaleAccessor == null)
            {
                // Pass-through: the result carries the source token itself, without exposure or
                // projection applied.
                resultOP.UpdateToken(sToken);
                return;
            }

            // calculate kernels
            pyramid = new KernelPyramid(kernel, cacheSize);

            // calculate resulting texture
            resultOP.UpdateToken(filterHelper.Process(ts, sourceIP));
        }

        #endregion // INode methods

        /// <summary>
        /// Coordinates beyond the scale image give 0, so those pixels are not projected. For
        /// example, with a 100x50 scale image and a 200x50 source, x = 150 returns 0. Callers only
        /// pass non-negative coordinates.
        /// </summary>
        float GetScaleValue8(int x, int y)
        {
            if (x >= scaleM8.Width || y >= scaleM8.Height)
                return 0;
            return scaleM8.GetColorValue(x, y);
        }

        float GetScaleValue16(int x, int y)
        {
            if (x >= scaleM16.Width || y >= scaleM16.Height)
                return 0;
            return scaleM16.GetColorValue(x, y);
        }

        float GetScaleValue32(int x, int y)
        {
            if (x >= scaleM32.Width || y >= scaleM32.Height)
                return 0;
            // Float scale values are read straight from the indexer, while the 8- and 16-bit
            // accessors go through GetColorValue.
            return scaleM32[x, y];
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        Matrix<byte> CalculateByteResult(Matrix<byte> source)
        {
            // get information
            int srcW = source.Width, srcH = source.Height;

            // create result
            var res = new Matrix<byte>(srcW, srcH, 0);

            // project
            for (int x = 0; x < srcW; x++)
                for (int y = 0; y < srcH; y++)
                {
                    // get color and apply exposure
                    float v = source.GetColorValue(x, y);
                    // Exposure scales each pixel's contribution before it is spread out. For
                    // example, v = 100 with exposure 1.5 adds 150 times the kernel weights.
                    v *= exposure;

                    // get scale (projection value from texture)
                    float s = scaleAccessor(x, y);

                    // apply projection if necessary
                    if (s > 0)
                        ProjectPixel(res, x, y, v, s, srcW, srcH);
                }

            // A pixel in the result gets a value only from kernels of nearby pixels with a
            // positive scale; otherwise it stays 0.
            return res;
        }

        /// <summary>
        /// Takes the kernel for scale s and the current norm from the pyramid and centres it on
        /// (px, py) at index (kw/2, kh/2). Kernel cells that fall outside the image are dropped one
        /// by one. For example, with kw = 5 and px = 0, kw2 = 2, so kx = 0 and 1 map to x = -2 and
        /// -1 and are skipped, and kx = 2 lands on x = 0. For an even width such as 4, the offsets
        /// run from -2 to 1.
        /// </summary>
        void ProjectPixel(Matrix<byte> res, int px, int py, float v, float s,
            int srcW, int srcH)
        {
            // project source pixel onto dest with a kernel given and relative
            // to the scale value in the scale matrix

            // calculate kernel
            var k = pyramid.GetKernel(s, norm);

            // get kernel info
            int kw = k.GetLength(0), kw2 = kw / 2;
            int kh = k.GetLength(1), kh2 = kh / 2;

            // Rows are clipped one at a time, so a kernel partly off the image still adds its
            // remaining rows.
            for (int ky = 0; ky < kh; ky++)
            {
                int y = ky - kh2 + py;
                if (y < 0 || y >= srcH) continue;
                for (int kx = 0; kx < kw; kx++)
                {
                    int x = kx - kw2 + px;
                    if (x < 0 || x >= srcW) continue;
                    float kv = k[kx, ky];

                    // Read-add-write: kernels from neighbouring source pixels that overlap add up
                    // at the same result pixel.
                    res.SetColorValue(x, y,
                        res.GetColorValue(x, y) + kv * v);
                }
            }
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        Matrix<ushort> CalculateUInt16Result(Matrix<ushort> source)
        {
            // get information
            int srcW = source.Width, srcH = source.Height;

            // create result
            var res = new Matrix<ushort>(srcW, srcH, 0);

            // project
            for (int x = 0; x < srcW; x++)
                for (int y = 0; y < srcH; y++)
                {
                    // get color and apply exposure
                    float v = source.GetColorValue(x, y);
                    // Same per-pixel scheme as the 8-bit path, on 16-bit values.
                    v *= exposure;

                    // get scale (projection value from texture)
                    float s = scaleAccessor(x, y);

                    // apply projection if necessary
                    if (s > 0)
                        ProjectPixel(res, x, y, v, s, srcW, srcH);
                }

            // Returned to filterHelper, which builds the output token from it.
            return res;
        }

        /// <summary>
        /// Same centring and clipping as the 8-bit overload, writing into a 16-bit result.
        /// </summary>
        void ProjectPixel(Matrix<ushort> res, int px, int py, float v, float s,
            int srcW, int srcH)
        {
            // project source pixel onto dest with a kernel given and relative
            // to the scale value in the scale matrix

            // calculate kernel
            var k = pyramid.GetKernel(s, norm);

            // get kernel info
            int kw = k.GetLength(0), kw2 = kw / 2;
            int kh = k.GetLength(1), kh2 = kh / 2;

            for (int ky = 0; ky < kh; ky++)
            {
                int y = ky - kh2 + py;
                if (y < 0 || y >= srcH) continue;
                for (int kx = 0; kx < kw; kx++)
                {
                    int x = kx - kw2 + px;
                    if (x < 0 || x >= srcW) continue;
                    float kv = k[kx, ky];

                    res.SetColorValue(x, y,
                        res.GetColorValue(x, y) + kv * v);
                }
            }
        }

        /// <summary>
        /// Applies the filter.
        /// </summary>
        Matrix<float> CalculateSingleResult(Matrix<float> source)
        {
            // get information
            int srcW = source.Width, srcH = source.Height;

            // create result
            var res = new Matrix<float>(srcW, srcH, 0);

            // project
            for (int x = 0; x < srcW; x++)
                for (int y = 0; y < srcH; y++)
                {
                    // get color and apply exposure
                    float v = source.GetColorValue(x, y);
                    // Same per-pixel scheme as the 8-bit path, on float values.
                    v *= exposure;

                    // get scale (projection value from texture)
                    float s = scaleAccessor(x, y);

                    // apply projection if necessary
                    if (s > 0)
                        ProjectPixel(res, x, y, v, s, srcW, srcH);
                }

            return res;
        }

        /// <summary>
        /// Same centring and clipping as the 8-bit overload, writing into a float result.
        /// </summary>
        void ProjectPixel(Matrix<float> res, int px, int py, float v, float s,
            int srcW, int srcH)
        {
            // project source pixel onto dest with a kernel given and relative
            // to the scale value in the scale matrix

            // calculate kernel
            var k = pyramid.GetKernel(s, norm);

            // get kernel info
            int kw = k.GetLength(0), kw2 = kw / 2;
            int kh = k.GetLength(1), kh2 = kh / 2;

            for (int ky = 0; ky < kh; ky++)
            {
                int y = ky - kh2 + py;
                if (y < 0 || y >= srcH) continue;
                for (int kx = 0; kx < kw; kx++)
                {
                    int x = kx - kw2 + px;
                    if (x < 0 || x >= srcW) continue;
                    float kv = k[kx, ky];

                    res.SetColorValue(x, y,
                        res.GetColorValue(x, y) + kv * v);
                }
            }
        }
    }
}
