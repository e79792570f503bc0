/*
 * Blends two images pixel by pixel, with a per-pixel weight read from a third relation matrix. The
 * constructor hands the three Calc*BitMix methods to an ImageOperatorHelper, and Process calls the
 * one that matches the source element type. Work has to pick the relation matrix and accessor
 * first, because the Calc methods read them through the relationAccessor field and not through
 * parameters. Each output pixel is B*r + A*(1-r), computed over the area where both sources
 * overlap.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Operators
{
    [ResourceNodeInfo("Imaging_Operators")]
    public class NDynamicMix : VisualNode
    {
        private readonly InPort src1IP;
        private readonly InPort src2IP;
        private readonly InPort relIP;
        private readonly OutPort resOP;

        /// <summary>
        /// During a Work call, at most the relation matrix whose element type matches the current
        /// token is non-null, and Work clears all three at its start.
        /// </summary>
        private Matrix<byte> relM8;
        private Matrix<ushort> relM16;
        private Matrix<float> relM32;
        /// <summary>
        /// Returns the weight r for pixel (x, y). Work sets it before calling Process, and every
        /// Calc*BitMix call reads it.
        /// </summary>
        private Func<int, int, float> relationAccessor;

        private readonly ImageOperatorHelper operatorHelper;

        public NDynamicMix() : base(true)
        {
            operatorHelper = new ImageOperatorHelper
            {
                Operator8Bit = Calc8BitMix,
                Operator16Bit = Calc16BitMix,
                Operator32Bit = Calc32BitMix
            };

            var srcGroup = new InPortDataTypeGroup(operatorHelper.SupportedTypes);
            AttachExtension(srcGroup);

            // The relation port is not in the shared source type group, so its element type can
            // differ from the sources', for example a byte relation with float images.
            relIP = new InPort(this, "relation", typeof (Matrix<byte>), typeof (Matrix<ushort>), typeof (Matrix<float>));
            src1IP = new InPort(this, "source1", srcGroup);
            src2IP = new InPort(this, "source2", srcGroup);
            resOP = new OutPort(this, "result", srcGroup);

            AttachExtension(new InPortPersistenceExt());
            IsSynchronizationModeChangeable = true;
            // Only the two sources are registered as stream inputs, and the relation is a plain
            // input.
            RegisterStreamInPorts(src1IP, src2IP);
            SynchronizationMode = SynchronizationMode.IndexGroup;
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            src1IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            src2IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            relIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }

        public override void Work(TokenSet ts)
        {
            ts.ExcludeFromMinMaxCalculation(relIP.Name);

            var relToken = ts[relIP];
            // Clearing all relation state first stops a matrix from an earlier token from being
            // read when this token carries a different type.
            relM8 = null;
            relM16 = null;
            relM32 = null;
            relationAccessor = null;

            // A branch is taken only when the port's current type and the token's runtime type
            // both match. Otherwise the fixed weight in the last branch is used.
            if ((relIP.SupportedDataType == typeof (Matrix<byte>)) && (relToken.Value is Matrix<byte>))
            {
                relM8 = (Matrix<byte>) relToken.Value;
                relationAccessor = GetRelationValue8;
            }
            else if ((relIP.SupportedDataType == typeof (Matrix<ushort>)) && (relToken.Value is Matrix<ushort>))
            {
                relM16 = (Matrix<ushort>) relToken.Value;
                relationAccessor = GetRelationValue16;
            }
            else if ((relIP.SupportedDataType == typeof (Matrix<float>)) && (relToken.Value is Matrix<float>))
            {
                relM32 = (Matrix<float>) relToken.Value;
                relationAccessor = GetRelationValue32;
            }
            else
            {
                // Between 0 and 1
                relationAccessor = (x, y) => 0.5f;
            }

            if (relationAccessor == null)
            {
                resOP.UpdateToken(null, TokenState.NotSet, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                // Process dispatches to one of the Calc*BitMix methods, which read the accessor
                // chosen above. With the fixed 0.5 weight, A=100 and B=200 give 150.
                resOP.UpdateToken(operatorHelper.Process(ts, src1IP, src2IP));
            }
        }

        /// <summary>
        /// Pixels outside the relation matrix get weight 0, so the output there is source A
        /// unchanged. For example, a 10x10 relation with 20x20 sources leaves every pixel with
        /// x&gt;=10 or y&gt;=10 as source A. Only upper bounds are checked, since the Calc loops
        /// start at 0.
        /// </summary>
        private float GetRelationValue8(int x, int y)
        {
            if (x >= relM8.Width || y >= relM8.Height)
            {
                return 0;
            }
            return relM8.GetColorValue(x, y);
        }

        private float GetRelationValue16(int x, int y)
        {
            if (x >= relM16.Width || y >= relM16.Height)
            {
                return 0;
            }
            return relM16.GetColorValue(x, y);
        }

        private float GetRelationValue32(int x, int y)
        {
            if (x >= relM32.Width || y >= relM32.Height)
            {
                return 0;
            }
            // The float relation is returned as stored, while the 8- and 16-bit paths go through
            // GetColorValue.
            return relM32[x, y];
        }

        private Matrix<byte> Calc8BitMix(Matrix<byte> srcA, Matrix<byte> srcB)
        {
            // Output image
            var res = new Matrix<byte>(Math.Min(srcA.Width, srcB.Width), Math.Min(srcA.Height, srcB.Height), 0);
            // The result covers only the overlap of both sources, so 640x480 and 320x600 give
            // 320x480.
            int resWidth = res.Width;
            int resHeight = res.Height;

            // Input images
            byte[,] vsrcA = srcA;
            byte[,] vsrcB = srcB;
            byte[,] vres = res;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    // The weight is fetched per pixel: r=0 yields A and r=1 yields B. For example,
                    // A=100, B=200 and r=0.25 give 200*0.25+100*0.75=125.
                    float r = relationAccessor(x, y);
                    var val = vsrcB[x, y]*r + vsrcA[x, y]*(1 - r);
                    // The clamp to 0..255 matters when r lies outside 0..1, and the cast then
                    // drops the fraction, so 124.9 becomes 124.
                    vres[x, y] = (byte) Math.Min(255, Math.Max(0, val));
                }
            }

            return res;
        }

        private Matrix<ushort> Calc16BitMix(Matrix<ushort> srcA, Matrix<ushort> srcB)
        {
            // Output image
            var res = new Matrix<ushort>(Math.Min(srcA.Width, srcB.Width), Math.Min(srcA.Height, srcB.Height), 0);
            int resWidth = res.Width;
            int resHeight = res.Height;

            // Input images
            ushort[,] vsrcA = srcA;
            ushort[,] vsrcB = srcB;
            ushort[,] vres = res;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    float r = relationAccessor(x, y);
                    var val = vsrcB[x, y]*r + vsrcA[x, y]*(1 - r);
                    // The clamp is the same as in the 8-bit path but uses the ushort range
                    // 0..65535.
                    vres[x, y] = (ushort) Math.Min(65535, Math.Max(0, val));
                }
            }

            return res;
        }

        private Matrix<float> Calc32BitMix(Matrix<float> srcA, Matrix<float> srcB)
        {
            // Output image
            var res = new Matrix<float>(Math.Min(srcA.Width, srcB.Width), Math.Min(srcA.Height, srcB.Height), 0);
            int resWidth = res.Width;
            int resHeight = res.Height;

            // Input images
            float[,] vsrcA = srcA;
            float[,] vsrcB = srcB;
            float[,] vres = res;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    float r = relationAccessor(x, y);
                    // Float results are neither clamped nor rounded, so weights outside 0..1 can
                    // give values beyond either source.
                    vres[x, y] = vsrcB[x, y]*r + vsrcA[x, y]*(1 - r);
                }
            }

            return res;
        }
    }
}
