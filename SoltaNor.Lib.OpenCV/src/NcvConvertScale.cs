/*
 * Maps every pixel p to p * scale + shift with cvConvertScale and keeps the input's image type.
 * Scale and shift arrive on their own ports, which OnInitPortDefaults seeds with 1.0 and 0.0;
 * those values leave the image unchanged. Work uses the same constants when a token holds no
 * value. A missing image or an Invalid minimum state yields a not-set token.
 */
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvConvertScale", "OpenCV", "Führt eine Addition und eine Multiplikation mit zwei Skalaren durch.")]
    public class NcvConvertScale : VisualNode
    {
        static NcvConvertScale()
        {
            ImageConverter.Initialize();
        }

        public NcvConvertScale()
            : base(true, false)
        {
            iP = new InPort(this, "img", ImageTypeHelper.allTypes);
            scaleIP = new InPort(this, "scale", typeof(double));
            shiftIP = new InPort(this, "shift", typeof(double));

            // The output port is tied to the input port instead of a type list.
            oP = new OutPort(this, "result", this.iP);
            this.AttachExtension(new InPortPersistenceExt());
        }

        private const double SCALE_DEF = 1.0;
        private const double SHIFT_DEF = 0.0;

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            this.scaleIP.UpdateToken(new Token(SCALE_DEF));
            // The cast to object makes the compiler choose the Token constructor overload that
            // takes object.
            this.shiftIP.UpdateToken(new Token((object)SHIFT_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            this.scaleIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
            this.shiftIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 1));
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.iP].GetValue<IImage>();
            double scale = ts[this.scaleIP].GetValue<double>(SCALE_DEF);
            double shift = ts[this.shiftIP].GetValue<double>(SHIFT_DEF);

            if (state != TokenState.Invalid && imgIn1 != null)
            {

                IImage result = ImageTypeHelper.CreateImage(imgIn1);


                // Byte results saturate. With scale 2 and shift 10, a pixel of 100 becomes 210,
                // and one of 150 becomes 255 instead of 310.
                CvInvoke.cvConvertScale(imgIn1.Ptr, result.Ptr, scale, shift);

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private readonly InPort iP;
        private readonly InPort scaleIP, shiftIP;
        private readonly OutPort oP;


    }
}
