/*
 * Converts a Lab image to an LCH image pixel by pixel as a graph node with one input and one
 * output.
 */
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NLab2LCH : VisualNode
  {
    #region fields

    private readonly InPort  srcIP;
    private readonly OutPort resOP;

    #endregion fields

    #region constructors
    public NLab2LCH()
      : base(true, false)
    {
      srcIP = new InPort(this, "Lab", typeof(LabImage32));
      resOP = new OutPort(this, "LCH", typeof(LCHImage32));
    }
    #endregion constructors

    #region overrides
    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = Properties.Resources.NLab2LCH;

      srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT));
      resOP.AttachExtension(new PortVisualization());
    }

    public override void Work(TokenSet ts)
    {
      var t         = ts[srcIP];
      var inMinimum = ts.MinTokenState;
      var stream    = ts.StreamOfSet;
      var index     = ts.IndexOfSet;

      // Any value that is not a LabImage32, null included, produces a NotSet output instead of an
      // image.
      if (t.Value is LabImage32 src)
        resOP.UpdateToken(Transform(src), inMinimum, stream, index);
      else
        resOP.UpdateTokenNotSet(stream, index);
    }
    #endregion overrides

    /// <summary>
    /// The size is taken from the L channel, and every pixel of the pre-filled target is
    /// overwritten by To_LCH, one column per parallel iteration.
    /// </summary>
    private static LCHImage32 Transform(LabImage32 src)
    {
      var w   = src.L.Width;
      var h   = src.L.Height;
      var trg = new LCHImage32(w, h, 0.5f, 0, 0);

      Parallel.For(0, w, x =>
      {
        for (var y = 0; y < h; y++)
          trg[x, y] = src[x, y].To_LCH();
      });
      return trg;
    }
  }
}
