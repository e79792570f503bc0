/*
 * Node that turns an 8-, 16- or 32-bit RGB image into an XYZImage32, using a color space, an
 * optional white point and an optional gamma companding. Work resolves the settings in a fixed
 * order: the color space (PAL/SECAM when absent), then the white point (the space's own when
 * absent), then Bradford adaptation of the space to that white point, then the gamma (the adapted
 * space's own when absent). It passes them to Transform, which undoes gamma on each pixel and
 * converts it, working on columns in parallel. A missing or non-RGB image yields a not-set XYZ
 * token on the same stream and index.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NRGB2XYZ : VisualNode
    {

        #region Constants

        /// <summary>
        /// Fallback space, used both as the port default and when the colorSpace token carries no
        /// value.
        /// </summary>
        private static readonly RgbColorSpace DEF_COLORSPACE = RgbColorSpace.ByName[RgbColorSpaceName.PAL_SECAM];

        #endregion


        private readonly InPort rgbIP;
        private readonly InPort colorSpaceIP;
        private readonly InPort whitePointIP;
        private readonly InPort gammaIP;
        private readonly OutPort xyzOP;

        public NRGB2XYZ()
            : base(true, false)
        {
            #region Port initialization

            rgbIP = new InPort(this, "RGB", typeof(RGBImage), typeof(RGBImage16), typeof(RGBImage32));
            colorSpaceIP = new InPort(this, "colorSpace", typeof(RgbColorSpace));
            // White point and gamma are optional. When they are unset, Work takes them from the
            // chosen color space.
            whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint)) { IsMandatory = false };
            gammaIP = new InPort(this, "gamma", typeof(GammaCompanding)) { IsMandatory = false };
            xyzOP = new OutPort(this, "XYZ", typeof(XYZImage32));
            #endregion
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NRGB2XYZ;

            #region Port visualization

            rgbIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            colorSpaceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            xyzOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));

            #endregion
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            // Seeds the colorSpace port so the node can run before any space is connected.
            colorSpaceIP.UpdateToken(new Token() { Value = DEF_COLORSPACE });
        }

        public override void Work(TokenSet ts)
        {
            #region Short-circuiting

            Token rgbT = ts[rgbIP];
            Token colorSpaceT = ts[colorSpaceIP];
            Token whitePointT = ts[whitePointIP];
            Token gammaT = ts[gammaIP];

            // This must come before MinTokenState, StreamOfSet and IndexOfSet are read, so that
            // the optional white point and gamma tokens do not set the state, stream or index
            // given to the output.
            ts.ExcludeFromMinMaxCalculation(whitePointIP.Name, gammaIP.Name);

            TokenState minState = ts.MinTokenState;
            Stream rgbStream = ts.StreamOfSet;
            long setIndex = ts.IndexOfSet;

            #endregion

            RgbColorSpace colorSpace = colorSpaceT.GetValue(DEF_COLORSPACE);
            // By default the space's own white point is used, so the adaptation below then has the
            // space's own white point as its target.
            Whitepoint wp = whitePointT.GetValue(colorSpace.WhitePoint);
            // Gamma is read after adaptation, so its default comes from the adapted space rather
            // than the original one.
            colorSpace = colorSpace.ConvertToWhitepoint(wp, ChromaticAdaptionMethod.Bradford);
            GammaCompanding gamma = gammaT.GetValue(colorSpace.Gamma);

            IRGBImage rgbImage = rgbT.Value as IRGBImage;
            if (rgbImage != null)
            {
                xyzOP.UpdateToken(Transform((IRGBImage)rgbT.Value, colorSpace, gamma), minState, rgbStream, setIndex);
            }
            else
            {
                // Null or non-RGB input still sends a not-set token, keeping the output aligned
                // with the input's stream and set index.
                xyzOP.UpdateTokenNotSet(rgbStream, setIndex);
            }
        }


        #region Logic helper

        private static XYZImage32 Transform(IRGBImage rgb, RgbColorSpace colorSpace, GammaCompanding gamma)
        {
            int width = rgb.Width;
            int height = rgb.Height;

            // The result starts filled with 0f. Every pixel is then overwritten by the loop.
            XYZImage32 xyz = new XYZImage32(width, height, 0f);
            // Each parallel iteration owns one column x, so no two threads write the same pixel.
            System.Threading.Tasks.Parallel.For(0, width, delegate(int x)
            {
                for (int y = 0; y < height; y++)
                {
                    ColorValue_RGB rgbColor = rgb[x, y];
                    // Removes the gamma companding from the pixel copy before the linear
                    // RGB-to-XYZ conversion.
                    gamma.ReverseInPlace(ref rgbColor);
                    xyz[x, y] = colorSpace.ConvertRGB2XYZ(rgbColor);
                }
            });

            return xyz;
        }

        #endregion
    }
}
