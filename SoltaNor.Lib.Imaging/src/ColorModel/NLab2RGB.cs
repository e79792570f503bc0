/*
 * Converts a Lab image to an RGB image in a chosen RGB colour space. The white point and gamma
 * ports are optional, and the output precision is set through a precision manager that also
 * supplies the control panel and is stored with the node.
 */
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NLab2RGB : VisualNode
  {
    #region constants

    /// <summary>
    /// ProPhoto is the fallback when the colorSpace token holds no value, and it is also written
    /// into that port by OnInitPortDefaults.
    /// </summary>
    private static readonly RgbColorSpace DEF_COLORSPACE = RgbColorSpace.ByName[RgbColorSpaceName.ProPhoto];

    #endregion constants

    #region fields

    private readonly InPort labIP;
    private readonly InPort colorSpaceIP;
    private readonly InPort whitePointIP;
    private readonly InPort gammaIP;
    private readonly OutPort rgbOP;

    #region precision

    public VariablePrecisionManager PrecisionManager { get; private set; }

    #endregion precision

    #endregion fields

    #region constructors
    public NLab2RGB()
      : base(true, true)
    {
      PrecisionManager = new VariablePrecisionManager();

      labIP = new InPort(this, "Lab", typeof(LabImage32));
      colorSpaceIP = new InPort(this, "colorSpace", typeof(RgbColorSpace));
      whitePointIP = new InPort(this, "whitePoint", typeof(Whitepoint)) { IsMandatory = false };
      gammaIP = new InPort(this, "gamma", typeof(GammaCompanding)) { IsMandatory = false };

      // The output type is not fixed here; the precision manager provides it, and Work branches on
      // it.
      rgbOP = new OutPort(this, "RGB", PrecisionManager.RGBOutPortProvider);
    }
    #endregion constructors

    #region overrides
    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = Properties.Resources.NLab2RGB;

      labIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
      colorSpaceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
      whitePointIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
      gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));

      rgbOP.AttachExtension(new PortVisualization());
    }

    protected override void InitControlPanel(NodeControlPanelExtension ctrlPanelExt)
    {
      ctrlPanelExt.Control = PrecisionManager.CreatePrecisionControl();
    }

    public override void OnInitPortDefaults()
    {
      base.OnInitPortDefaults();

      colorSpaceIP.UpdateToken(new Token(DEF_COLORSPACE));
    }

    public override void Work(TokenSet ts)
    {
      // The two optional ports are left out of the minimum-state calculation so that, when unset,
      // they do not lower the state reported on the output.
      ts.ExcludeFromMinMaxCalculation(whitePointIP.Name, gammaIP.Name);

      var t    = ts[labIP];
      var tCS  = ts[colorSpaceIP];
      var tWP  = ts[whitePointIP];
      var tG   = ts[gammaIP];
      var minimum = ts.MinTokenState;
      var stream  = ts.StreamOfSet;
      var index   = ts.IndexOfSet;

      var colorSpace = tCS.GetValue(DEF_COLORSPACE);
      // A missing white point falls back to the colour space's own, and the space is then adapted
      // to it with the Bradford method.
      var whitePoint = tWP.GetValue(colorSpace.WhitePoint);
      colorSpace = colorSpace.ConvertToWhitepoint(whitePoint, ChromaticAdaptionMethod.Bradford);
      // The gamma fallback is read after the adaptation, so it comes from the adapted colour
      // space.
      var gamma      = tG.GetValue(colorSpace.Gamma);

      if (t.Value is LabImage32 labImage)
      {
        // The output type the precision manager currently exposes chooses the generic argument; if
        // none of the three matches, the NotSet update below runs.
        if (rgbOP.SupportedType == typeof(RGBImage))
        {
          rgbOP.UpdateToken(Transform<RGBImage>(labImage, colorSpace, gamma), minimum, stream, index);
          return;
        }
        if (rgbOP.SupportedType == typeof(RGBImage16))
        {
          rgbOP.UpdateToken(Transform<RGBImage16>(labImage, colorSpace, gamma), minimum, stream, index);
          return;
        }
        if (rgbOP.SupportedType == typeof(RGBImage32))
        {
          rgbOP.UpdateToken(Transform<RGBImage32>(labImage, colorSpace, gamma), minimum, stream, index);
          return;
        }
      }
      rgbOP.UpdateTokenNotSet(stream, index);
    }

    private static T Transform<T>(LabImage32 lab, RgbColorSpace colorSpace, GammaCompanding gamma)
      where T : IRGBImage, new()
    {
      var w   = lab.L.Width;
      var h   = lab.L.Height;
      var rgb = new T();
      rgb.Initialize(w, h);
      Parallel.For(0, w, x =>
      {
        for (var y = 0; y < h; y++)
        {
          // Lab is converted to XYZ against the adapted space's white point, then XYZ to linear
          // RGB; gamma companding is applied to the value in place before storing.
          var value = colorSpace.ConvertXYZ2RGB(lab[x, y].To_XYZ(colorSpace.WhitePoint));
          gamma.ApplyInPlace(ref value);
          rgb[x, y] = value;
        }
      });
      return rgb;
    }
    #endregion overrides

    #region persistence
    public override void OnStore(IPropertyWriter pw)
    {
      base.OnStore(pw);

      // The precision setting is written after the base node state and read back in the same order
      // in OnRestore.
      PrecisionManager.OnStore(pw);
    }

    public override void OnRestore(IPropertyReader pr)
    {
      base.OnRestore(pr);

      PrecisionManager.OnRestore(pr);
    }
    #endregion persistence
  }
}
