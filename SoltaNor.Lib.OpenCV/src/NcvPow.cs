/*
 * Raises every pixel of an incoming image to a scalar power taken from the power port, which
 * defaults to 2. Work computes the lowest state across the whole token set. If that state is not
 * unset and an image is present, it writes cvPow's result into a new image of the same kind.
 * Otherwise it sends an unset token with the set's stream and index.
 */
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvPow", "OpenCV", "Berechnet die Potenz jedes Pixels mit einem Skalar.")]
    public class NcvPow : VisualNode
    {
        static NcvPow()
        {
            ImageConverter.Initialize();
        }

        // ===== Konstanten =====
        private const double VALUE_DEF = 2.0;
        // =====

        // ===== Felder =====
        private readonly InPort
            iP,
            valueIP;
        private readonly OutPort
            oP;

        // =====

        public NcvPow()
            : base(true, false)
        {
            iP = new InPort(this, "img", ImageTypeHelper.allTypes);
            valueIP = new InPort(this, "power", typeof(double));
            oP = new OutPort(this, "result", iP);

            // Erweiterungen
            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // The default token means the node squares pixels until another power is connected or
            // set.
            valueIP.UpdateToken(new Token(VALUE_DEF));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            valueIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
        }

        public override void Work(TokenSet ts)
        {
            // Because this is the minimum over all tokens, an unset power token also suppresses
            // output, not just a missing image.
            TokenState minTS = ts.MinTokenState;
            IImage img, ret;
            double value;

            Token tok = ts[iP];
            img = tok.GetValue<IImage>();
            // If the power token yields no double, VALUE_DEF is used, matching the port default.
            value = ts[valueIP].GetValue<double>(VALUE_DEF);
            
            if (minTS != TokenState.NotSet && img!=null)
            {
                ret = ImageTypeHelper.CreateImage(img);
                // Each pixel p becomes p raised to value, e.g. 3 with power 2 gives 9.
                CvInvoke.cvPow(img.Ptr, ret.Ptr, value);
                oP.UpdateToken(ret, minTS, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
                oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);            
        }
        // =====
    }
}
