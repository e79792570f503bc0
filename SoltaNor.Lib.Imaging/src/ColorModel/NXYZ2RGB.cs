/*
 * Turns an XYZ image into an RGB image whose pixel precision is set by PrecisionManager, using a
 * color space adapted to a white point and followed by gamma companding. Work reads the four input
 * tokens and fills in missing color space, white point and gamma values. It then runs the
 * Transform<T> instantiation whose image type matches rgbOP.SupportedType. When there is no XYZ
 * image or no type matches, it emits a not-set token. OnStore and OnRestore save and load the
 * precision settings after the node's base state.
 */
using System.Linq;

using System.Threading.Tasks;
using System.Windows.Forms;

using SoltaNor.Core;

using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using SoltaNor.Persistence;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NXYZ2RGB : VisualNode
  {
    /// <summary>
    /// Used both as the colorSpace port's initial token in OnInitPortDefaults and as the fallback
    /// in Work, so both places start from sRGB.
    /// </summary>
    private static readonly RgbColorSpace DEF_COLORSPACE = RgbColorSpace.ByName[RgbColorSpaceName.sRGB];

    private readonly InPort xyzIP;
    private readonly InPort colorSpaceIP;
    private readonly InPort whitePointIP;
    private readonly InPort gammaIP;
    private readonly OutPort rgbOP;

    public VariablePrecisionManager PrecisionManager { get; private set; }

    public NXYZ2RGB()
      : base(true, true)
    {
      PrecisionManager = new VariablePrecisionManager();

      xyzIP = new InPort(this, "XYZ", typeof(XYZImage32));
      colorSpaceIP = new InPort(this, "colorSpace", typeof(RgbColorSpace));
      // Both optional ports are later excluded from the MinTokenState calculation in Work.
      whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint)) { IsMandatory = false };
      gammaIP = new InPort(this, "gamma", typeof(GammaCompanding)) { IsMandatory = false };

      // The output type comes from the precision manager's provider rather than a fixed type,
      // which is why Work checks SupportedType at run time.
      rgbOP = new OutPort(this, "RGB", PrecisionManager.RGBOutPortProvider);
    }

    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = global::SoltaNor.Lib.Imaging.Properties.Resources.NXYZ2RGB;

      xyzIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
      colorSpaceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
      whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
      gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));

      rgbOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
    }

    protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
    {
      ctrlPanelExt.Control = PrecisionManager.CreatePrecisionControl();
    }

    public override void OnInitPortDefaults()
    {
      base.OnInitPortDefaults();

      // Seeds the colorSpace port so an unconnected port still carries sRGB.
      colorSpaceIP.UpdateToken(new Token(DEF_COLORSPACE));
    }

    public override void Work(TokenSet ts)
    {
      Token xyzToken = ts[xyzIP];
      Token csToken = ts[colorSpaceIP];
      Token whitepointToken = ts[whitePointIP];
      Token gammaToken = ts[gammaIP];

      // This must run before MinTokenState is read below, so the tokens of the two optional ports
      // do not enter that minimum.
      ts.ExcludeFromMinMaxCalculation(whitePointIP.Name, gammaIP.Name);

      TokenState state = ts.MinTokenState;
      Stream stream = ts.StreamOfSet;
      long index = ts.IndexOfSet;

      // collect default values from ports
      RgbColorSpace cs = csToken.GetValue<RgbColorSpace>(DEF_COLORSPACE);
      // The color space's own white point is passed as the default, so without a whitepoint token
      // the Bradford adaptation targets the white point the space already has.
      Whitepoint whitepoint = whitepointToken.GetValue<Whitepoint>(cs.WhitePoint);
      cs = cs.ConvertToWhitepoint(whitepoint, ChromaticAdaptionMethod.Bradford);
      // This runs after the adaptation, so the default gamma is taken from the adapted color
      // space.
      GammaCompanding gamma = gammaToken.GetValue<GammaCompanding>(cs.Gamma);

      // convert XYZ to RGB
      XYZImage32 xyz = xyzToken.Value as XYZImage32;
      if (xyz != null)
      {
        // Only these three output types are handled; any other SupportedType falls through to the
        // not-set token below.
        if (rgbOP.SupportedType == typeof(RGBImage))
        {
          RGBImage rgb = Transform<RGBImage>((XYZImage32)xyzToken.Value, cs, gamma);
          rgbOP.UpdateToken(rgb, state, stream, index);
          return;
        }
        else if (rgbOP.SupportedType == typeof(RGBImage16))
        {
          RGBImage16 rgb = Transform<RGBImage16>((XYZImage32)xyzToken.Value, cs, gamma);
          rgbOP.UpdateToken(rgb, state, stream, index);
          return;
        }
        else if (rgbOP.SupportedType == typeof(RGBImage32))
        {
          RGBImage32 rgb = Transform<RGBImage32>((XYZImage32)xyzToken.Value, cs, gamma);
          rgbOP.UpdateToken(rgb, state, stream, index);
          return;
        }
      }

      // Reached when the XYZ token holds no XYZImage32 or when no branch above matched the output
      // type.
      rgbOP.UpdateTokenNotSet(stream, index);
    }

    private static T Transform<T>(XYZImage32 xyz, RgbColorSpace colorSpace, GammaCompanding gamma)
      where T : IRGBImage, new()
    {
      // The output size is taken from the X channel alone.
      int w = xyz.X.Width;
      int h = xyz.X.Height;

      T rgb = new T();
      rgb.Initialize(w, h);

      // Each parallel iteration owns one column x and writes only pixels in that column, so no two
      // iterations write the same pixel.
      Parallel.For(0, w, (x) =>
      {
        for (int y = 0; y < h; y++)
        {
          ColorValue_RGB color = colorSpace.ConvertXYZ2RGB(xyz[x, y]);
          // Companding is applied after the linear XYZ-to-RGB matrix step, on the local color
          // value before it is stored.
          gamma.ApplyInPlace(ref color);
          rgb[x, y] = color;
        }
      });

      return rgb;
    }

    public override void OnStore(IPropertyWriter pw)
    {
      base.OnStore(pw);
      // Precision settings are written after the base state, and OnRestore reads them back in the
      // same order.
      PrecisionManager.OnStore(pw);
    }

    public override void OnRestore(IPropertyReader pr)
    {
      base.OnRestore(pr);
      PrecisionManager.OnRestore(pr);
    }

  }
}
