/*
 * Converts an LCH image to an RGB image in a chosen RGB colour space, with optional white point
 * and gamma overrides. A VariablePrecisionManager supplies the output port's type. Its setting is
 * shown in the control panel and stored with the node. Work checks that type and calls the
 * matching RGBImage, RGBImage16 or RGBImage32 form of the generic Transform. Each pixel goes from
 * LCH to Lab to XYZ to RGB, and then gamma companding is applied.
 */
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Persistence;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NLCH2RGB : VisualNode
    {
        /// <summary>
        /// Fallback colour space, used both as the colorSpace port's initial token and whenever
        /// that token carries no value.
        /// </summary>
        private static readonly RgbColorSpace DEF_COLORSPACE = RgbColorSpace.ByName[RgbColorSpaceName.sRGB];

        private readonly InPort lchIP;
        private readonly InPort colorSpaceIP;
        private readonly InPort whitePointIP;
        private readonly InPort gammaIP;
        private readonly OutPort rgbOP;

        public VariablePrecisionManager PrecisionManager { get; private set; }

        public NLCH2RGB()
            : base(true, true)
        {
            PrecisionManager = new VariablePrecisionManager();

            lchIP = new InPort(this, "LCH", typeof(LCHImage32));
            colorSpaceIP = new InPort(this, "colorSpace", typeof(RgbColorSpace));
            whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint)) { IsMandatory = false };
            gammaIP = new InPort(this, "gamma", typeof(GammaCompanding)) { IsMandatory = false };

            // The port type is not fixed here but comes from the precision manager, so
            // rgbOP.SupportedType can vary and Work must branch on it.
            rgbOP = new OutPort(this, "RGB", PrecisionManager.RGBOutPortProvider);
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            CustomAreaPicture = Resources.NLCH2RGB;
            lchIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
            colorSpaceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            rgbOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT));
        }

        protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
        {
            ctrlPanelExt.Control = PrecisionManager.CreatePrecisionControl();
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // Seeds the colorSpace port with sRGB, so the port holds a colour space until another
            // token replaces it.
            colorSpaceIP.UpdateToken(new Token(DEF_COLORSPACE));
        }

        public override void Work(TokenSet ts)
        {
            Token lchT = ts[lchIP];
            Token colSpaT = ts[colorSpaceIP];
            Token whitePt = ts[whitePointIP];
            Token gammaT = ts[gammaIP];
            // White point and gamma are optional, so they are left out of the min/max calculation
            // that MinTokenState is read from.
            ts.ExcludeFromMinMaxCalculation(whitePointIP.Name, gammaIP.Name);

            TokenState state = ts.MinTokenState;
            Stream stream = ts.StreamOfSet;
            long index = ts.IndexOfSet;
            // set props
            var rgbCol = colSpaT.GetValue(DEF_COLORSPACE);
            // Order matters here. The white point defaults to the chosen space's own, and the
            // space is then adapted to it with Bradford. Gamma is read only after that, so its
            // default comes from the adapted space.
            var wp = whitePt.GetValue(rgbCol.WhitePoint);
            rgbCol = rgbCol.ConvertToWhitepoint(wp, ChromaticAdaptionMethod.Bradford);
            var gamma = gammaT.GetValue(rgbCol.Gamma);
            if (lchT.Value is LCHImage32)
            {
                if (rgbOP.SupportedType == typeof(RGBImage))
                {
                    rgbOP.UpdateToken(Transform<RGBImage>((LCHImage32)lchT.Value, rgbCol, gamma), state, stream, index);
                }
                else if (rgbOP.SupportedType == typeof(RGBImage16))
                {
                    rgbOP.UpdateToken(Transform<RGBImage16>((LCHImage32)lchT.Value, rgbCol, gamma), state, stream, index);
                }
                else if (rgbOP.SupportedType == typeof(RGBImage32))
                {
                    rgbOP.UpdateToken(Transform<RGBImage32>((LCHImage32)lchT.Value, rgbCol, gamma), state, stream, index);
                }
                else
                {
                    // A precision type with no matching branch gives a not-set output rather than
                    // an exception.
                    rgbOP.UpdateTokenNotSet(stream, index);
                }
            }
            else
            {
                rgbOP.UpdateTokenNotSet(stream, index);
            }
        }

        /// <summary>
        /// T needs a parameterless constructor and Initialize(w, h), and the size comes from the L
        /// channel. Lab to XYZ uses colorSpace.WhitePoint, which after Work's adaptation is the
        /// requested white point. Gamma is applied to each colour before it is stored, and each
        /// parallel iteration writes only column x.
        /// </summary>
        private static T Transform<T>(LCHImage32 lch, RgbColorSpace colorSpace,
            GammaCompanding gamma) where T : IRGBImage, new()
        {
            int w = lch.L.Width;
            int h = lch.L.Height;
            var rgb = new T();
            rgb.Initialize(w, h);
            // paralelized whitepoint calculations ...
            Parallel.For(0, w, x =>
                                   {
                                       for (int y = 0; y < h; y++)
                                       {
                                           ColorValue_RGB col =
                                               colorSpace.ConvertXYZ2RGB(
                                                   lch[x, y].To_Lab().To_XYZ(colorSpace.WhitePoint));
                                           gamma.ApplyInPlace(ref col);
                                           rgb[x, y] = col;
                                       }
                                   });
            return rgb;
        }

        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);
            // Precision settings are written after the base properties, and OnRestore reads them
            // back in the same order.
            PrecisionManager.OnStore(pw);
        }

        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
            PrecisionManager.OnRestore(pr);
        }
    }
}
