/*
 * Splits an LCH image into its L, C and H channel matrices on three outputs. It forwards the input
 * token's own state, stream and index rather than the token set's. A not-set or valueless input
 * becomes a not-set token on all three outputs.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLCHSplitter : VisualNode
    {
        private readonly InPort lchIP;
        private readonly OutPort[] colorOPs;

        public NLCHSplitter()
            : base(true, false)
        {
            lchIP = new InPort(this, "image", typeof(LCHImage32));
            colorOPs = new OutPort[3];
            colorOPs[0] = new OutPort(this, "L", typeof(Matrix<float>));
            colorOPs[1] = new OutPort(this, "C", typeof(Matrix<float>));
            colorOPs[2] = new OutPort(this, "H", typeof(Matrix<float>));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // set area picture to node
            CustomAreaPicture = Resources.NLCHSplitter;
            // attach portvisualization to ports
            lchIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
            for (int i = 0; i < colorOPs.Length; i++)
            {
                colorOPs[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
            }
        }

        public override void Work(TokenSet ts)
        {
            Token T = ts[lchIP];
            // State, stream and index are taken from the single input token, so each output
            // mirrors that token.
            TokenState state = T.State;
            Stream s = T.Stream;
            long i = T.Index;

            if ((state == TokenState.NotSet) || (T.Value == null))
            {
                // copy input token only to output
                foreach (OutPort colorOP in colorOPs)
                {
                    colorOP.UpdateTokenNotSet(s, i);
                }
            }
            else
            {
                // The channels are published as the image returns them, one per output, in the L,
                // C, H order that matches the port indices.
                var img = T.GetValue<LCHImage32>(null);
                colorOPs[0].UpdateToken(img.L, state, s, i);
                colorOPs[1].UpdateToken(img.C, state, s, i);
                colorOPs[2].UpdateToken(img.H, state, s, i);
            }
        }
    }
}
