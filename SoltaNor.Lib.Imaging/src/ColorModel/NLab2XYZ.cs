/*
 * Converts a Lab image to an XYZ image relative to a white point. Work reads the white point
 * token, falling back to D65, and stores it in the whitePoint field. It then runs Transform, which
 * reads that field for every pixel. Transform therefore depends on Work having set the field
 * first. A missing or non-Lab input gives a not-set output.
 */
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLab2XYZ : VisualNode
    {
        private static readonly Whitepoint DEF_WHITEPOINT = Whitepoint.ByName[WhitePointName.D65];

        private readonly InPort srcIP;
        private readonly InPort whitePointIP;
        private readonly OutPort resOP; 

        /// <summary>
        /// Shared between Work and Transform; it is written once per Work call, before the parallel
        /// loop reads it.
        /// </summary>
        private Whitepoint whitePoint;

        public NLab2XYZ()
            : base(true, false)
        {
            srcIP = new InPort(this, "Lab", typeof(LabImage32));
            whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint));

            resOP = new OutPort(this, "XYZ", typeof(XYZImage32));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NLab2XYZ;
            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
            whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            resOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT));
        }

        public override void Work(TokenSet ts)
        {
            // set whitepoint as property
            ts.ExcludeFromMinMaxCalculation(whitePointIP.Name);
            Token srcT = ts[srcIP];
            Token whiteT = ts[whitePointIP];
            TokenState state = ts.MinTokenState;
            Stream stream = ts.StreamOfSet;
            long index = ts.IndexOfSet;
            whitePoint = whiteT.GetValue(DEF_WHITEPOINT);
            if (srcT.Value is LabImage32)
            {
                resOP.UpdateToken(Transform((LabImage32)srcT.Value), state, stream, index);
            }
            else
            {
                resOP.UpdateTokenNotSet(stream, index);
            }
        }

        private XYZImage32 Transform(LabImage32 src)
        {
            int w = src.L.Width;
            int h = src.L.Height;
            // Width and height come from the L channel. Every pixel of the zero-initialised result
            // is overwritten, one column per parallel iteration.
            var res = new XYZImage32(w, h, 0);
            // paralelized whitepoint calculations ...
            Parallel.For(0, w, x =>
                                   {
                                       for (int y = 0; y < h; y++)
                                       {
                                           res[x, y] = src[x, y].To_XYZ(whitePoint);
                                       }
                                   });
            return res;
        }
    }
}
