/*
 * Dilates an image with cvDilate, repeating the operation as many times as the iterations port
 * says. OnInitPortDefaults seeds that port with 1, and Work also falls back to 1 when the port
 * holds no value. The result has the input's type. It is sent only when an image is present and
 * the minimum token state is not Invalid; otherwise a not-set token goes out.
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
    [NodeInfo("cvDilate", "OpenCV", "Berechnet eine Diletation für ein Bildes.")]
    public class NcvDilate : VisualNode
    {
        static NcvDilate()
        {
            ImageConverter.Initialize();
        }

        public NcvDilate()
            : base(true, false)
        {
            iP = new InPort(this, "img", ImageTypeHelper.allTypes);
            iterationsIP = new InPort(this, "iterations", typeof(int));

            oP = new OutPort(this, "result", this.iP);
            this.AttachExtension(new InPortPersistenceExt());
        }

        private const int ITERATIONS_DEF = 1;

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            this.iterationsIP.UpdateToken(new Token(ITERATIONS_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            // Places the iterations port on the top edge.
            this.iterationsIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.iP].GetValue<IImage>();
            int iterations = ts[this.iterationsIP].GetValue<int>(ITERATIONS_DEF);

            if (state != TokenState.Invalid && imgIn1 != null)
            {

                IImage result = ImageTypeHelper.CreateImage(imgIn1);


                // IntPtr.Zero selects OpenCV's default 3x3 rectangular element, so each iteration
                // takes the maximum over a 3x3 neighbourhood. With 2 iterations, a single bright
                // pixel grows into a 5x5 block.
                CvInvoke.cvDilate(imgIn1.Ptr, result.Ptr, IntPtr.Zero, iterations);

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private readonly InPort iP;
        private readonly InPort iterationsIP;
        private readonly OutPort oP;

    }
}
