/*
 * Compares each pixel of a single-channel image with a scalar through cvCmpS and outputs a byte
 * mask. The value and the comparison method arrive on their own ports. OnInitPortDefaults seeds
 * them with 0.5 and equality, and Work falls back to the same constants when a token holds no
 * value. A result is produced only when an image is present and the minimum token state is not
 * Invalid.
 */
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using Emgu.CV.CvEnum;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvCmpS", "OpenCV", "Vergleicht ein Bild mit einem Skalar.")]
    public class NcvCmpS : VisualNode
    {
        static NcvCmpS()
        {
            ImageConverter.Initialize();
        }

        public NcvCmpS()
            : base(true, false)
        {
            // Only the four gray types are accepted because the comparison works on one channel.
            iP = new InPort(this, "img", typeof(Image<Gray, byte>), typeof(Image<Gray, float>), typeof(Image<Gray, double>), typeof(Image<Gray, sbyte>));
            valueIP = new InPort(this, "value", typeof(double));
            methodIP = new InPort(this, "method", typeof(CMP_TYPE));

            oP = new OutPort(this, "result", typeof(Image<Gray, byte>));
            this.AttachExtension(new InPortPersistenceExt());
        }

        private const double VALUE_DEF = 0.5;
        private const CMP_TYPE METHOD_DEF = CMP_TYPE.CV_CMP_EQ;

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // Seeds the parameter ports so the node can run before they are connected.
            this.valueIP.UpdateToken(new Token(VALUE_DEF));
            this.methodIP.UpdateToken(new Token(METHOD_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            // Draws the parameter ports on the top edge, value at position 0 and method at
            // position 1.
            this.valueIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
            this.methodIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 1));
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.iP].GetValue<IImage>();
            double value = ts[this.valueIP].GetValue<double>(VALUE_DEF);
            CMP_TYPE methodIn = ts[this.methodIP].GetValue<CMP_TYPE>(METHOD_DEF);

            if (state != TokenState.Invalid && imgIn1 != null)
            {

                // The result is a byte mask of the input's size, as the output port declares.
                IImage result = new Image<Gray, byte>(imgIn1.Size.Width, imgIn1.Size.Height);


                // Each result pixel is 255 where the comparison holds and 0 elsewhere. For a float
                // image with value 0.5 and CV_CMP_EQ, a pixel of 0.5 gives 255 and one of 0.7
                // gives 0.
                CvInvoke.cvCmpS(imgIn1.Ptr, value, result.Ptr, methodIn);

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private readonly InPort iP;
        private readonly InPort valueIP, methodIP;
        private readonly OutPort oP;

    }
}
