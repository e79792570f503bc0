/*
 * Combines three single-channel matrices (Y, U and V inputs) into one RGB image and keeps their
 * element type: byte, ushort and float matrices become RGBImage, RGBImage16 and RGBImage32. Work
 * reads the token set and emits a not-set token when the minimum state of the set inputs is NotSet
 * or when no input carries a value. Otherwise it picks a typed branch from the first port that
 * holds a value. Each branch sizes the output with CalcMaxSize and calls the matching Transform
 * overload, which allocates the three output planes and runs the per-pixel ToRgb in parallel over
 * columns.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NYUV2RGB : VisualNode
    {

        #region IO

        /// <summary>
        /// There is one input per channel, in Y, U, V order; Work and the Transform overloads rely
        /// on indices 0, 1 and 2 being Y, U and V.
        /// </summary>
        private readonly InPort[] colorIPs;
        private readonly OutPort rgbOP;

        #endregion IO

        #region Ctor

        public NYUV2RGB()
            : base(true, false)
        {
            // All three inputs share one accepted-type group, so each may carry any of the three
            // matrix element types; Work picks its branch from the first valued port only.
            var isInPortDataTypeGroup = new InPortDataTypeGroup(typeof(Matrix<byte>), typeof(Matrix<ushort>), typeof(Matrix<float>));
            colorIPs = new InPort[3];
            colorIPs[0] = new InPort(this, "Y", isInPortDataTypeGroup);
            colorIPs[1] = new InPort(this, "U", isInPortDataTypeGroup);
            colorIPs[2] = new InPort(this, "V", isInPortDataTypeGroup);

            // The declared output type follows the type on the Y port alone. For example, a
            // Matrix<ushort> on Y declares RGBImage16; the U and V ports play no part in this
            // mapping.
            var rgbTypeProvider = new MappingOutPortDataTypeProvider(colorIPs[0], new System.Collections.Generic.Dictionary<Type, Type>
            {
                {typeof(Matrix<byte>), typeof(RGBImage)}, 
                {typeof(Matrix<ushort>), typeof(RGBImage16)}, 
                {typeof(Matrix<float>), typeof(RGBImage32)}
            });

            rgbOP = new OutPort(this, "RGB", rgbTypeProvider);

            // Starts without synchronization, but the user may switch the mode.
            IsSynchronizationModeChangeable = true;
            SynchronizationMode = SynchronizationMode.No;
        }

        #endregion Ctor

        #region Override Methods
        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Properties.Resources.NYUV2RGB;

            // Inputs are stacked on the left edge in Y, U, V order by their index, and the single
            // output sits at position 0 on the right.
            for (int i = 0; i < colorIPs.Length; i++)
            {
                colorIPs[i].AttachExtension(
                    new PortVisualization(PortOrientation.LEFT, i));
            }
            rgbOP.AttachExtension(
                new PortVisualization(PortOrientation.RIGHT, 0));
        }

        public override void Work(TokenSet ts)
        {
            // Snapshot of the three tokens in port order, which the typed branches below reuse.
            var channelTokens = (from cIP in colorIPs
                      select ts[cIP]).ToArray();

            // Set notset as exception, while calculating min, max tokenstate.
            var notsetIPs = from cIP in colorIPs
                            where ts[cIP].State == TokenState.NotSet
                            select cIP.Name;

            // This is the type of the first port, in Y, U, V order, whose token is past NotSet and
            // holds a non-null value. It is null when no port qualifies; then every branch is
            // skipped and the not-set update at the end runs.
            var iType = (from cIP in colorIPs
                         let t = ts[cIP]
                         where t.State > TokenState.NotSet && t.Value != null
                         select cIP.SupportedDataType).FirstOrDefault();
                             
            // The deferred NotSet query runs here. Excluding those ports means the minimum state
            // below is taken only over ports that were set.
            ts.ExcludeFromMinMaxCalculation(notsetIPs.ToArray());

            var minTS = ts.MinTokenState;

            // Emits a not-set output and returns before any conversion when the computed minimum
            // is still NotSet.
            if (minTS == TokenState.NotSet)
            {
                rgbOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }

            // Transform Matrixbyte2Rgb
            if (iType == typeof(Matrix<byte>))
            {
                // Fills the channel array in Y, U, V order; an entry stays null wherever GetValue
                // returns null.
                var channels = new Matrix<byte>[colorIPs.Length];

                // Stays true only when all three channels are null, in which case the branch falls
                // through to the not-set update at the end of Work.
                var noVValues = true;
                for (int i = 0; i < colorIPs.Length; i++)
                {
                    channels[i] = channelTokens[i].GetValue<Matrix<byte>>();
                    if (channels[i] != null)
                        noVValues = false;
                }

                if (!noVValues)
                {
                    int w, h;
                    // The output takes the largest width and height among the present channels.
                    // Outside a smaller channel's area the neutral mid value is used.
                    CalcMaxSize(channels, out w, out h);
                    var rgb = Transform(channels, w, h);

                    // The RGB token takes the minimum state of the set inputs, so a lower channel
                    // state carries over to the output.
                    rgbOP.UpdateToken(rgb, minTS, ts.StreamOfSet, ts.IndexOfSet);
                    return;
                }
            }
            // Transform Matrix16 2 Rgb16
            else if (iType == typeof(Matrix<ushort>))
            {
                // Same steps as the byte branch, with ushort planes producing an RGBImage16.
                var channels = new Matrix<ushort>[colorIPs.Length];

                var noVValues = true;
                for (int i = 0; i < colorIPs.Length; i++)
                {
                    channels[i] = channelTokens[i].GetValue<Matrix<ushort>>();
                    if (channels[i] != null)
                        noVValues = false;
                }

                if (!noVValues)
                {
                    int w, h;
                    CalcMaxSize(channels, out w, out h);
                    var rgb = Transform(channels, w, h);

                    rgbOP.UpdateToken(rgb, minTS, ts.StreamOfSet, ts.IndexOfSet);
                    return;
                }
            }
            // Transform Matrix32 to Rgb32
            else if (iType == typeof(Matrix<float>))
            {
                // Same steps again, with float planes producing an RGBImage32.
                var channels = new Matrix<float>[colorIPs.Length];

                var noVValues = true;
                for (int i = 0; i < colorIPs.Length; i++)
                {
                    channels[i] = channelTokens[i].GetValue<Matrix<float>>();
                    if (channels[i] != null)
                        noVValues = false;
                }

                if (!noVValues)
                {
                    int w, h;
                    CalcMaxSize(channels, out w, out h);
                    var rgb = Transform(channels, w, h);

                    rgbOP.UpdateToken(rgb, minTS, ts.StreamOfSet, ts.IndexOfSet);
                    return;
                }
            }

            // Reached when no branch matched iType, or when the matched branch found all three
            // channels null.
            rgbOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
        }

        /// <summary>
        /// Null entries are skipped, so all-null input leaves the size at 0 by 0. Example: Y
        /// 640×480, U 320×240 and V null give w 640 and h 480.
        /// </summary>
        private static void CalcMaxSize<T>(System.Collections.Generic.IEnumerable<Matrix<T>> channels, out int w, out int h)
        {
            w = 0; h = 0;

            foreach (var channel in channels.Where(b => b != null))
            {
                w = Math.Max(w, channel.Width);
                h = Math.Max(h, channel.Height);
            }
        }


        /// <summary>
        /// Builds three fresh output planes of w by h. A present input smaller than w by h reads as
        /// the missing-channel value outside its area.
        /// </summary>
        private static RGBImage Transform(Matrix<byte>[] channels, int w, int h)
        {
            // The output planes are new w×h matrices; this method only reads from the input
            // channels.
            var rgbChannels = new Matrix<byte>[3];
            for (int i = 0; i < rgbChannels.Length; i++)
            {
                rgbChannels[i] = new Matrix<byte>(w, h);
            }

            // The loops below index these arrays as [x, y], with x below w and y below h.
            var vY = (byte[,])channels[0];
            var vU = (byte[,])channels[1];
            var vV = (byte[,])channels[2];
            var mR = (byte[,])rgbChannels[0];
            var mG = (byte[,])rgbChannels[1];
            var mB = (byte[,])rgbChannels[2];

            // These flags are passed to ChannelValue with each array and its fallback, which here
            // is 127 because Byte.MaxValue / 2 is integer division.
            var okY = vY != null;
            var okU = vU != null;
            var okV = vV != null;
            // Columns run in parallel, and each iteration writes only column x of the three output
            // planes, so no two iterations touch the same element.
            Parallel.For(0, w, x =>
            {
                for (int y = 0; y < h; y++)
                {
                    ToRgb(ColorTools.ChannelValue(okY, vY, x, y, (byte)(Byte.MaxValue / 2)), ColorTools.ChannelValue(okU, vU, x, y, (byte)(Byte.MaxValue / 2)), ColorTools.ChannelValue(okV, vV, x, y, (byte)(Byte.MaxValue / 2)), out mR[x, y], out mG[x, y], out mB[x, y]);
                }
            });

            return new RGBImage(rgbChannels[0], rgbChannels[1], rgbChannels[2]);
        }

        /// <summary>
        /// Scales each byte to 0..1 and centers U and V on zero before the linear mix. fB, built
        /// from V, is written to red, and fR, built from U, is written to blue; this is the same
        /// pairing as r and b in the float overload.
        /// </summary>
        private static void ToRgb(byte y, byte u, byte v, out byte retR, out byte retG, out byte retB)
        {
            var fy = y / 255f;
            var fu = u / 255f - 0.5f;
            var fv = v / 255f - 0.5f;
            var fR = fy + (fu / 0.493f);
            var fB = fy + (fv / 0.877f);
            var fG = 1.7f * fy - 0.509f * fB - 0.194f * fR;
            
            // Each result is clamped to 0..1 and then truncated by the cast. For example, y 0 and
            // u 0 give fR of about -1.01, which clamps to 0; 0.999 × 255 = 254.7 becomes 254.
            retR = (byte)(Math.Max(0f, Math.Min(1f, fB)) * 255f);
            retG = (byte)(Math.Max(0f, Math.Min(1f, fG)) * 255f);
            retB = (byte)(Math.Max(0f, Math.Min(1f, fR)) * 255f);
        }

        /// <summary>
        /// Same structure as the byte overload; the fallback passed to ChannelValue here is 32767.
        /// </summary>
        private static RGBImage16 Transform(Matrix<ushort>[] channels, int w, int h)
        {
            var rgbChannels = new Matrix<ushort>[3];
            for (int i = 0; i < rgbChannels.Length; i++)
            {
                rgbChannels[i] = new Matrix<ushort>(w, h);
            }

            var vY = (ushort[,])channels[0];
            var vU = (ushort[,])channels[1];
            var vV = (ushort[,])channels[2];
            var mR = (ushort[,])rgbChannels[0];
            var mG = (ushort[,])rgbChannels[1];
            var mB = (ushort[,])rgbChannels[2];

            var okY = vY != null;
            var okU = vU != null;
            var okV = vV != null;
            Parallel.For(0, w, x =>
            {
                for (int y = 0; y < h; y++)
                {
                    ToRgb(ColorTools.ChannelValue(okY, vY, x, y, (ushort)(UInt16.MaxValue / 2)), ColorTools.ChannelValue(okU, vU, x, y, (ushort)(UInt16.MaxValue / 2)), ColorTools.ChannelValue(okV, vV, x, y, (ushort)(UInt16.MaxValue / 2)), out mR[x, y], out mG[x, y], out mB[x, y]);
                }
            });

            return new RGBImage16(rgbChannels[0], rgbChannels[1], rgbChannels[2]);
        }

        /// <summary>
        /// Same arithmetic as the byte overload with 65535 as full scale, clamped and truncated the
        /// same way.
        /// </summary>
        private static void ToRgb(ushort y, ushort u, ushort v, out ushort retR, out ushort retG, out ushort retB)
        {
            var fy = y / 65535f;
            var fu = u / 65535f - 0.5f;
            var fv = v / 65535f - 0.5f;
            var fR = fy + (fu / 0.493f);
            var fB = fy + (fv / 0.877f);
            var fG = 1.7f * fy - 0.509f * fB - 0.194f * fR;

            retR = (ushort)(Math.Max(0f, Math.Min(1f, fB)) * 65535f);
            retG = (ushort)(Math.Max(0f, Math.Min(1f, fG)) * 65535f);
            retB = (ushort)(Math.Max(0f, Math.Min(1f, fR)) * 65535f);
        }

        /// <summary>
        /// Passes 0.5 as the fallback, which the float ToRgb treats as neutral chroma because it
        /// subtracts 0.5 from u and v.
        /// </summary>
        private static RGBImage32 Transform(Matrix<float>[] channels, int w, int h)
        {
            var rgbChannels = new Matrix<float>[3];
            for (int i = 0; i < rgbChannels.Length; i++)
            {
                rgbChannels[i] = new Matrix<float>(w, h);
            }

            var vY = (float[,])channels[0];
            var vU = (float[,])channels[1];
            var vV = (float[,])channels[2];
            var mR = (float[,])rgbChannels[0];
            var mG = (float[,])rgbChannels[1];
            var mB = (float[,])rgbChannels[2];

            var okY = vY != null;
            var okU = vU != null;
            var okV = vV != null;
            Parallel.For(0, w, x =>
            {
                for (int y = 0; y < h; y++)
                {
                    ToRgb(ColorTools.ChannelValue(okY, vY, x, y, 0.5f), ColorTools.ChannelValue(okU, vU, x, y, 0.5f), ColorTools.ChannelValue(okV, vV, x, y, 0.5f), out mR[x, y], out mG[x, y], out mB[x, y]);
                }
            });

            return new RGBImage32(rgbChannels[0], rgbChannels[1], rgbChannels[2]);
        }

        /// <summary>
        /// Expects values already in 0..1 and neither clamps nor rescales, so results can fall
        /// below 0 or above 1. For example, y 0 and u 0 give b of about -1.01.
        /// </summary>
        private static void ToRgb(float y, float u, float v, out float r, out float g, out float b)
        {
            // http://en.wikipedia.org/wiki/YUV
            b = y + ((u - 0.5f) / 0.493f);
            r = y + ((v - 0.5f) / 0.877f);
            g = 1.7f * y - .509f * r - .194f * b;
        }

        #endregion override Methods
    }
}
