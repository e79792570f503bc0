/*
 * Node that splits an RGB image into three Y, U and V matrices. Their element type follows the
 * input's precision: byte for RGBImage, ushort for RGBImage16 and float for RGBImage32. Work
 * inspects the single input token and sends not-set tokens on all three outputs when it is empty.
 * Otherwise it dispatches on the concrete image type to the matching Transform overload. Each
 * Transform casts the channel matrices to 2D arrays and calls the matching ToYuv for every pixel,
 * working on columns in parallel. The integer ToYuv overloads normalize to 0..1, apply the luma
 * weights and chroma scales, clamp U and V, and rescale to the full integer range.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NRGB2YUV : VisualNode
    {
        private readonly InPort rgbIP;
        private readonly OutPort[] colorOPs;

        public NRGB2YUV()
            : base(true, false)
        {
            #region Port initialization

            rgbIP = new InPort(this, "RGB", typeof(RGBImage), typeof(RGBImage16), typeof(RGBImage32));

            // Pairs each accepted image type with the matrix type the Y, U and V outputs carry for
            // it.
            var opTypeMap = new Dictionary<Type, Type>()
                {
                    { typeof(RGBImage), typeof(Matrix<byte>) },
                    { typeof(RGBImage16), typeof(Matrix<ushort>) },
                    { typeof(RGBImage32), typeof(Matrix<float>) }
                };
            // All three outputs share one provider, so their data type follows whatever image type
            // is on the RGB input.
            var opTypeProvider = new MappingOutPortDataTypeProvider(rgbIP, opTypeMap);

            colorOPs = new OutPort[3];
            colorOPs[0] = new OutPort(this, "Y", opTypeProvider);
            colorOPs[1] = new OutPort(this, "U", opTypeProvider);
            colorOPs[2] = new OutPort(this, "V", opTypeProvider);

            #endregion
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NRGB2YUV;

            #region Port visualization

            rgbIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            for (int i = 0; i < colorOPs.Length; i++)
            {
                colorOPs[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
            }

            #endregion
        }

        public override void Work(TokenSet ts)
        {
            #region Short-circuiting

            Token rgbT = ts[rgbIP];

            // With only one input, the RGB token's own state, stream and index are the ones sent
            // on.
            TokenState minState = rgbT.State;
            Stream rgbStream = rgbT.Stream;
            long setIndex = rgbT.Index;

            // Either a not-set state or a null value sends not-set on all three outputs and stops
            // before any dispatch.
            if (minState == TokenState.NotSet || rgbT.Value == null)
            {
                foreach (OutPort colorOP in colorOPs)
                {
                    colorOP.UpdateTokenNotSet(rgbStream, setIndex);
                }
                return;
            }

            #endregion

            // A branch is taken only when both the port's resolved type and the runtime value
            // match. If no branch matches, no output is updated in this call.
            if (rgbIP.SupportedDataType == typeof(RGBImage) && rgbT.Value is RGBImage)
            {
                RGBImage rgb = rgbT.GetValue<RGBImage>();
                // Output size is taken from the R channel, and the three result matrices are
                // allocated at that size.
                int width = rgb.R.Width;
                int height = rgb.R.Height;

                Matrix<byte> resY = new Matrix<byte>(width, height, 0);
                Matrix<byte> resU = new Matrix<byte>(width, height, 0);
                Matrix<byte> resV = new Matrix<byte>(width, height, 0);
                // Transform fills the three preallocated matrices in place. They are sent only
                // after it returns.
                Transform(rgb, resY, resU, resV);

                colorOPs[0].UpdateToken(resY, minState, rgbStream, setIndex);
                colorOPs[1].UpdateToken(resU, minState, rgbStream, setIndex);
                colorOPs[2].UpdateToken(resV, minState, rgbStream, setIndex);
            }
            else if (rgbIP.SupportedDataType == typeof(RGBImage16) && rgbT.Value is RGBImage16)
            {
                RGBImage16 rgb = rgbT.GetValue<RGBImage16>();
                int width = rgb.R.Width;
                int height = rgb.R.Height;

                Matrix<ushort> resY = new Matrix<ushort>(width, height, 0);
                Matrix<ushort> resU = new Matrix<ushort>(width, height, 0);
                Matrix<ushort> resV = new Matrix<ushort>(width, height, 0);
                Transform(rgb, resY, resU, resV);

                colorOPs[0].UpdateToken(resY, minState, rgbStream, setIndex);
                colorOPs[1].UpdateToken(resU, minState, rgbStream, setIndex);
                colorOPs[2].UpdateToken(resV, minState, rgbStream, setIndex);
            }
            else if (rgbIP.SupportedDataType == typeof(RGBImage32) && rgbT.Value is RGBImage32)
            {
                RGBImage32 rgb = rgbT.GetValue<RGBImage32>();
                int width = rgb.R.Width;
                int height = rgb.R.Height;

                Matrix<float> resY = new Matrix<float>(width, height, 0f);
                Matrix<float> resU = new Matrix<float>(width, height, 0f);
                Matrix<float> resV = new Matrix<float>(width, height, 0f);
                Transform(rgb, resY, resU, resV);

                colorOPs[0].UpdateToken(resY, minState, rgbStream, setIndex);
                colorOPs[1].UpdateToken(resU, minState, rgbStream, setIndex);
                colorOPs[2].UpdateToken(resV, minState, rgbStream, setIndex);
            }
        }


        #region Logic Helper

        private static void Transform(RGBImage rgb, Matrix<byte> y, Matrix<byte> u, Matrix<byte> v)
        {
            // The loop bounds come from the Y matrix, which Work sized from the R channel.
            int width = y.Width;
            int height = y.Height;
            // The casts give direct 2D array access, so the inner loop indexes plain arrays.
            byte[,] rgbR = (byte[,])rgb.R;
            byte[,] rgbG = (byte[,])rgb.G;
            byte[,] rgbB = (byte[,])rgb.B;

            byte[,] yuvY = (byte[,])y;
            byte[,] yuvU = (byte[,])u;
            byte[,] yuvV = (byte[,])v;

            // Columns run in parallel. Every iteration writes only its own column in the three
            // result arrays.
            Parallel.For(0, width, delegate(int ix)
            {
                for (int iy = 0; iy < height; iy++)
                {
                    // The out arguments write straight into the result array cells.
                    ToYuv(rgbR[ix, iy], rgbG[ix, iy], rgbB[ix, iy],
                        out yuvY[ix, iy], out yuvU[ix, iy], out yuvV[ix, iy]);
                }
            });
        }

        /// <summary>
        /// Convert from RGB [0-255, 0-255, 0-255] to YUV [0-255, 0-255, 0-255]
        /// </summary>
        public static void ToYuv(byte r, byte g, byte b, out byte y, out byte u, out byte v)
        {
            // The bytes are normalized to 0..1 so the same weights serve all three precisions.
            float nr = r / 255.0f, ng = g / 255.0f, nb = b / 255.0f;

            // see: http://softimage.wiki.softimage.com/index.php/INFO:_RGB_to_YCbCr_matrix
            float Y = 0.299f * nr + 0.587f * ng + 0.114f * nb;
            // The luma weights sum to 1, so Y stays within 0..1 and needs no clamp. The cast
            // truncates, so for pure red (255,0,0), Y = 0.299 gives 76.
            y = (byte)(Y * 255);
            // Chroma is centered on 0.5 and clamped to 0..1 before scaling. For pure red, U = (0 -
            // 0.299) * 0.493 + 0.5 ≈ 0.353, giving 89.
            u = (byte)(Math.Max(0f, Math.Min(1f, ((nb - Y) * 0.493f + 0.5f))) * 255);
            // For pure red, V = (1 - 0.299) * 0.877 + 0.5 ≈ 1.115, which the clamp caps at 1,
            // giving 255.
            v = (byte)(Math.Max(0f, Math.Min(1f, ((nr - Y) * 0.877f + 0.5f))) * 255);
        }

        private static void Transform(RGBImage16 rgb, Matrix<ushort> y, Matrix<ushort> u, Matrix<ushort> v)
        {
            int width = y.Width;
            int height = y.Height;
            // This does the same as the byte overload, on ushort arrays.
            ushort[,] rgbR = (ushort[,])rgb.R;
            ushort[,] rgbG = (ushort[,])rgb.G;
            ushort[,] rgbB = (ushort[,])rgb.B;

            ushort[,] yuvY = (ushort[,])y;
            ushort[,] yuvU = (ushort[,])u;
            ushort[,] yuvV = (ushort[,])v;

            Parallel.For(0, width, delegate(int ix)
            {
                for (int iy = 0; iy < height; iy++)
                {
                    ToYuv(rgbR[ix, iy], rgbG[ix, iy], rgbB[ix, iy],
                        out yuvY[ix, iy], out yuvU[ix, iy], out yuvV[ix, iy]);
                }
            });
        }

        /// <summary>
        /// Convert from RGB [0-65535, 0-65535, 0-65535] to YUV [0-65535, 0-65535, 0-65535]
        /// </summary>
        public static void ToYuv(ushort r, ushort g, ushort b, out ushort y, out ushort u, out ushort v)
        {
            // Works like the byte overload, but normalizes by 65535 so the results span the full
            // 16-bit range.
            float nr = r / 65535.0f, ng = g / 65535.0f, nb = b / 65535.0f;

            // see: http://softimage.wiki.softimage.com/index.php/INFO:_RGB_to_YCbCr_matrix
            float Y = 0.299f * nr + 0.587f * ng + 0.114f * nb;
            // The cast truncates toward zero, just as in the byte overload.
            y = (ushort)(Y * 65535);
            u = (ushort)(Math.Max(0f, Math.Min(1f, ((nb - Y) * 0.493f + 0.5f))) * 65535);
            v = (ushort)(Math.Max(0f, Math.Min(1f, ((nr - Y) * 0.877f + 0.5f))) * 65535);
        }

        private static void Transform(RGBImage32 rgb, Matrix<float> y, Matrix<float> u, Matrix<float> v)
        {
            int width = y.Width;
            int height = y.Height;
            // This does the same as the other overloads, on float arrays. No normalization is
            // needed because values are already floats.
            float[,] rgbR = (float[,])rgb.R;
            float[,] rgbG = (float[,])rgb.G;
            float[,] rgbB = (float[,])rgb.B;

            float[,] yuvY = (float[,])y;
            float[,] yuvU = (float[,])u;
            float[,] yuvV = (float[,])v;

            Parallel.For(0, width, delegate(int ix)
            {
                for (int iy = 0; iy < height; iy++)
                {
                    ToYuv(rgbR[ix, iy], rgbG[ix, iy], rgbB[ix, iy],
                        out yuvY[ix, iy], out yuvU[ix, iy], out yuvV[ix, iy]);
                }
            });
        }

        /// <summary>
        /// Convert from RGB [0f-1f, 0f-1f, 0f-1f] to YUV [0f-1f, 0f-1f, 0f-1f]
        /// </summary>
        public static void ToYuv(float r, float g, float b, out float y, out float u, out float v)
        {
            // see: http://softimage.wiki.softimage.com/index.php/INFO:_RGB_to_YCbCr_matrix
            y = 0.299f * r + 0.587f * g + 0.114f * b;
            // Unlike the integer overloads, this one does no clamping or rescaling. The results
            // stay in the input's float scale.
            u = (b - y) * 0.493f + 0.5f;
            v = (r - y) * 0.877f + 0.5f;
        }

        #endregion
    }
}
