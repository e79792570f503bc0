/*
 * Converts an LCH image into a Lab image. Work reads the single LCH input token and passes a valid
 * image through Transform. The result goes to the Lab output with the token set's combined state,
 * stream and index. Any value that is not an LCHImage32 gives a not-set output for the same stream
 * and index instead.
 */
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLCH2Lab : VisualNode
    {
        private readonly InPort srcIP;
        private readonly OutPort resOP;

        public NLCH2Lab()
            : base(true, false)
        {
            srcIP = new InPort(this, "LCH", typeof(LCHImage32));
            resOP = new OutPort(this, "Lab", typeof(LabImage32));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NLCH2Lab;
            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
            resOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT));
        }

        public override void Work(TokenSet ts)
        {
            Token T = ts[srcIP];
            TokenState state = ts.MinTokenState;
            Stream stream = ts.StreamOfSet;
            long index = ts.IndexOfSet;
            if (T.Value is LCHImage32)
            {
                resOP.UpdateToken(Transform((LCHImage32)T.Value), state, stream, index);
            }
            else
            {
                resOP.UpdateTokenNotSet(stream, index);
            }
        }

        /// <summary>
        /// Width and height come from the L channel, so src[x, y] must be valid over that whole
        /// extent. Every pixel of the target, created with 0.5/0/0, is overwritten. Each parallel
        /// iteration owns one column x, so no two threads write the same pixel.
        /// </summary>
        private static LabImage32 Transform(LCHImage32 src)
        {
            int w = src.L.Width;
            int h = src.L.Height;
            var trg = new LabImage32(w, h, 0.5f, 0f, 0f);
            Parallel.For(0, w, x =>
                                   {
                                       for (int y = 0; y < h; y++)
                                       {
                                           trg[x, y] = src[x, y].To_Lab();
                                       }
                                   });
            return trg;
        }
    }
}
