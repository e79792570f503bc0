/*
 * Blends two images with a single weight taken from an optional numeric port, which defaults to
 * 0.5 when no value arrives. The three Calc*BitMix methods are registered with an
 * ImageOperatorHelper. Work stores the weight in the relation field before Process dispatches to
 * the method that matches the source element type. Each output pixel is B*r + A*(1-r), computed
 * over the overlap of the two sources.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Operators
{
    [ResourceNodeInfo("Imaging_Operators")]
    public class NMix : VisualNode
    {
        #region Constants

        private const double DEF_RELATION = 0.5;

        #endregion

        #region Fields

        private readonly InPort src1IP;
        private readonly InPort src2IP;
        private readonly InPort relIP;
        private readonly OutPort resOP;

        /// <summary>
        /// Work writes this for each token set, and the Calc*BitMix callbacks read it, so it has to
        /// be set before Process runs.
        /// </summary>
        private double relation;

        private readonly ImageOperatorHelper operatorHelper;

        #endregion

        #region Constructors

        public NMix() : base(true)
        {
            operatorHelper = new ImageOperatorHelper
            {
                Operator8Bit = Calc8BitMix,
                Operator16Bit = Calc16BitMix,
                Operator32Bit = Calc32BitMix
            };

            var srcGroup = new InPortDataTypeGroup(operatorHelper.SupportedTypes);
            AttachExtension(srcGroup);

            // The port is optional, so the node still works with only the two sources connected,
            // and GetValue then supplies DEF_RELATION.
            relIP = new InPort(this, "relation", typeof (double)) {IsMandatory = false};
            src1IP = new InPort(this, "source1", srcGroup);
            src2IP = new InPort(this, "source2", srcGroup);
            resOP = new OutPort(this, "result", srcGroup);

            AttachExtension(new InPortPersistenceExt());
            IsSynchronizationModeChangeable = true;
            RegisterStreamInPorts(src1IP, src2IP);
            SynchronizationMode = SynchronizationMode.IndexGroup;
        }

        #endregion

        #region Visualization initialization

        protected override void InitVisualization(NodeVisualization nVis)
        {
            src1IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            src2IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            relIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }

        #endregion

        #region Work

        public override void Work(TokenSet ts)
        {
            ts.ExcludeFromMinMaxCalculation(relIP.Name);

            // The weight is not limited to 0..1. For example, r=1.5 with A=100 and B=200 gives
            // 300-50=250, and the integer paths clamp such results to their range.
            relation = ts[relIP].GetValue<double>(DEF_RELATION);
            resOP.UpdateToken(operatorHelper.Process(ts, src1IP, src2IP));
        }

        private Matrix<byte> Calc8BitMix(Matrix<byte> srcA, Matrix<byte> srcB)
        {
            // Output image
            var res = new Matrix<byte>(Math.Min(srcA.Width, srcB.Width), Math.Min(srcA.Height, srcB.Height), 0);
            int resWidth = res.Width;
            int resHeight = res.Height;

            // Input images
            byte[,] vsrcA = srcA;
            byte[,] vsrcB = srcB;
            byte[,] vres = res;

            // The weight is narrowed to float once and its complement computed before the loops,
            // so the inner loop only multiplies and adds; r=0.25 gives r1=0.75.
            float r = (float) relation;
            float r1 = 1 - r;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    var val = vsrcB[x, y]*r + vsrcA[x, y]*r1;
                    // The value is clamped and then truncated by the cast, so 127.6 stores 127 and
                    // 300 stores 255.
                    vres[x, y] = (byte) Math.Min(255, Math.Max(0, val));
                }
            }

            return res;
        }

        private Matrix<ushort> Calc16BitMix(Matrix<ushort> srcA, Matrix<ushort> srcB)
        {
            // Output image
            var res = new Matrix<ushort>(Math.Min(srcA.Width, srcB.Width), Math.Min(srcA.Height, srcB.Height), 0);
            // The size is the overlap of both sources, as in the 8-bit path.
            int resWidth = res.Width;
            int resHeight = res.Height;

            // Input images
            ushort[,] vsrcA = srcA;
            ushort[,] vsrcB = srcB;
            ushort[,] vres = res;

            float r = (float) relation;
            float r1 = 1 - r;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    var val = vsrcB[x, y]*r + vsrcA[x, y]*r1;
                    // The value is clamped to 0..65535 before the cast.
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

            float r = (float) relation;
            float r1 = 1 - r;

            for (int x = 0; x < resWidth; x++)
            {
                for (int y = 0; y < resHeight; y++)
                {
                    // Float output has no clamp, so r outside 0..1 can give values beyond either
                    // source.
                    vres[x, y] = vsrcB[x, y]*r + vsrcA[x, y]*r1;
                }
            }

            return res;
        }

        #endregion
    }
}
