/*
 * Splits a Lab image into its L, a and b channel matrices on three outputs. Each output is tagged
 * with the input token's own state, stream and index. A not-set input, or one with no value, gives
 * not-set tokens on every output for that stream and index.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLabSplitter : VisualNode
    {
        private readonly InPort labIP;
        private readonly OutPort[] colorOPs;

        public NLabSplitter()
            : base(true, false)
        {
            labIP = new InPort(this, "image", typeof(LabImage32));
            colorOPs = new OutPort[3];
            colorOPs[0] = new OutPort(this, "L", typeof(Matrix<float>));
            colorOPs[1] = new OutPort(this, "a", typeof(Matrix<float>));
            colorOPs[2] = new OutPort(this, "b", typeof(Matrix<float>));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // set area picture to node
            CustomAreaPicture = Resources.NLabSplitter;
            // attach portvisualization to ports
            labIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
            for (int i = 0; i < colorOPs.Length; i++)
            {
                colorOPs[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i));
            }
        }

        public override void Work(TokenSet ts)
        {
            Token T = ts[labIP];
            // These come from the input token itself rather than from the token set, so the
            // outputs follow the source token's state.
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
                // Outputs 0, 1 and 2 receive L, a and b, matching the order and indices set up in
                // the constructor and in InitVisualization.
                var img = T.GetValue<LabImage32>(null);
                colorOPs[0].UpdateToken(img.L, state, s, i);
                colorOPs[1].UpdateToken(img.a, state, s, i);
                colorOPs[2].UpdateToken(img.b, state, s, i);
            }
        }
    }
}
