/*
 * Thresholds a single-channel Gray image between a lower and an upper bound and outputs an 8-bit
 * Gray mask of the same size. The bounds are doubles that default to 96 and 160.
 * OnInitPortDefaults sets these defaults as valid port tokens, and Work falls back to them when a
 * token carries no value. Work emits a not-set token when the image is missing or the combined
 * token state is NotSet.
 */
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.OpenCV {
  [NodeInfo("cvInRangeS","OpenCV",
    "Prüft für die Pixel eines Bildes, ob sie sich in einem Wertebereich befinden.")]
  public class NcvInRangeS : VisualNode {
    private const double LOW_DEF = 96, HIGH_DEF = 160;

    private readonly InPort iP;
    private readonly InPort lowIP;
    private readonly InPort highIP;
    private readonly OutPort oP;

    static NcvInRangeS() {
      ImageConverter.Initialize();
    }

    public NcvInRangeS() : base(true, false) {
      // Accepts only the four Gray depths from ImageTypeHelper.grayTypes, so cvInRangeS receives a
      // single-channel source.
      iP = new InPort(this, "img", ImageTypeHelper.grayTypes);
      lowIP = new InPort(this, "lowThresh", typeof(double));
      highIP = new InPort(this, "highThresh", typeof(double));
      // The result is a byte mask, whatever the input's depth.
      oP = new OutPort(this, "result", typeof(Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>));

      AttachExtension(new InPortPersistenceExt());
    }

    #region Visualisierung

    protected override void InitVisualization(NodeVisualization nVis) {
      base.InitVisualization(nVis);
      // Both bound ports get left-side visualizations that differ only in the index argument: 0
      // for the lower bound and 1 for the upper.
      lowIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
      highIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
    }

    #endregion

    #region Verarbeitung

    public override void OnInitPortDefaults() {
      base.OnInitPortDefaults();
      lowIP.UpdateToken(new Token(LOW_DEF, TokenState.Valid));
      highIP.UpdateToken(new Token(HIGH_DEF, TokenState.Valid));
    }

    public override void Work(TokenSet ts) {
      TokenState tokenState = ts.MinTokenState;
      Emgu.CV.IImage image = ts[iP].GetValue<Emgu.CV.IImage>(null);
      double lower = ts[lowIP].GetValue<double>(LOW_DEF);
      double upper = ts[highIP].GetValue<double>(HIGH_DEF);
      // Unlike NcvAddS, this condition checks the token state as well as the image, so a NotSet
      // state suppresses the output even when an image is present.
      if (tokenState != TokenState.NotSet && image != null) {
        var lowerScalar = new Emgu.CV.Structure.Gray(lower);
        var upperScalar = new Emgu.CV.Structure.Gray(upper);
        // The result is an 8-bit mask of the input's size.
        Emgu.CV.IImage imgResult = new Emgu.CV.Image<Emgu.CV.Structure.Gray, byte>(image.Size.Width, image.Size.Height);

        // Only the first component of each Gray scalar is set, which matches the single-channel
        // source. Pixels inside the range become 255 in imgResult and all others 0. If lower
        // exceeds upper, for example 200 and 100, no pixel can be in range and the mask is all 0.
        Emgu.CV.CvInvoke.cvInRangeS(image.Ptr, lowerScalar.MCvScalar, upperScalar.MCvScalar, imgResult.Ptr);

        oP.UpdateToken(imgResult, tokenState, ts.StreamOfSet, ts.IndexOfSet);
      } else {
        oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
      }
    }

    #endregion
  }
}
