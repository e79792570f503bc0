/*
 * ORs every pixel of an image bitwise with a scalar through cvOrS, optionally limited by a gray
 * byte mask. The node seeds no port defaults and attaches no persistence extension. An empty value
 * port falls back to 0, which leaves pixels unchanged. A result is sent whenever an image is
 * present, whatever the minimum token state.
 */
using System;
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvOrS", "OpenCV", "Berechnet eine bitweise Oder-Verknüpfung mit einem Skalar.")]
    public class NcvOrS : VisualNode
    {
        static NcvOrS()
        {
            ImageConverter.Initialize();
        }

        public NcvOrS()
            : base(true, false)
        {
            InPortDataTypeGroup alltypes = new InPortDataTypeGroup(ImageTypeHelper.allTypes);

            imgIP = new InPort(this, "img", alltypes);
            maskIP = new InPort(this, "mask", typeof(Image<Gray, byte>));

            valueIP = new InPort(this, "value", typeof(double));

            oP = new OutPort(this, "result", alltypes);
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            this.valueIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            // Runs before MinTokenState is read, so the optional mask port is left out of that
            // calculation.
            ts.ExcludeFromMinMaxCalculation("mask");

            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.imgIP].GetValue<IImage>();
            Image<Gray, byte> maskIn = ts[this.maskIP].GetValue<Image<Gray, Byte>>();
            // Gray puts the value only in the scalar's first component. On a multi-channel image,
            // the other channels are ORed with 0 and keep their values.
            Gray value1 = new Gray(ts[this.valueIP].GetValue<double>(0));

            if (imgIn1 != null)
            {

                IImage result = ImageTypeHelper.CreateImage(imgIn1);

                // For a byte pixel of 12 and value 3, the result is 15. IntPtr.Zero applies the
                // operation to every pixel.
                CvInvoke.cvOrS(imgIn1.Ptr, value1.MCvScalar, result.Ptr, maskIn != null ? maskIn.Ptr : IntPtr.Zero);

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }

        }

        private readonly InPort imgIP;
        private readonly InPort maskIP;
        private readonly InPort valueIP;
        private readonly OutPort oP;
    }
}
