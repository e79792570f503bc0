/*
 * Node that converts an XYZImage32 into a LabImage32 relative to a white point, with D65 used when
 * none is supplied. Work stores the chosen white point in a field before calling Transform.
 * Transform reads that field for every pixel while it converts columns in parallel. A missing or
 * wrong-typed image produces a not-set Lab token on the input's stream and index.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NXYZ2Lab : VisualNode
    {
        #region Constants

        private static readonly Whitepoint DEF_WHITEPOINT = Whitepoint.ByName[WhitePointName.D65];

        #endregion


        private readonly InPort srcIP;
        private readonly InPort whitePointIP;
        private readonly OutPort resOP;

        /// <summary>
        /// Set by Work just before Transform runs and read by every parallel iteration, so it must
        /// be assigned first.
        /// </summary>
        private Whitepoint whitePoint;

        public NXYZ2Lab()
            : base(true, false)
        {
            #region Port initialization

            srcIP = new InPort(this, "XYZ", typeof(XYZImage32));
            whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint));
            resOP = new OutPort(this, "Lab", typeof(LabImage32));
            #endregion
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NXYZ2Lab;

            #region Port visualization

            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            resOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));

            #endregion
        }

        public override void Work(TokenSet ts)
        {
            // Called before MinTokenState and the stream and index are read, so the white point
            // token does not set what the output gets.
            ts.ExcludeFromMinMaxCalculation(whitePointIP.Name);

            Token srcT = ts[srcIP];
            Token whitePointT = ts[whitePointIP];

            TokenState minState = ts.MinTokenState;
            Stream xyzStream = ts.StreamOfSet;
            long setIndex = ts.IndexOfSet;

            // Falls back to D65 when the white point token has no value.
            whitePoint = whitePointT.GetValue(DEF_WHITEPOINT);

            if (srcT.Value is XYZImage32)
            {
                resOP.UpdateToken(Transform((XYZImage32)srcT.Value), minState, xyzStream, setIndex);
            }
            else
            {
                resOP.UpdateTokenNotSet(xyzStream, setIndex);
            }
        }

        private LabImage32 Transform(XYZImage32 src)
        {
            // Dimensions come from the X channel and size the whole result image.
            int width = src.X.Width;
            int height = src.X.Height;
            LabImage32 res = new LabImage32(width, height, 0.5f, 0f, 0f);
            System.Threading.Tasks.Parallel.For(0, width, delegate(int x)
            {
                for (int y = 0; y < height; y++)
                {
                    // Each iteration writes only its own column x, and converts each pixel with
                    // the white point chosen in Work.
                    res[x, y] = src[x, y].To_Lab(whitePoint);
                }
            });

            return res;
        }
    }
}
