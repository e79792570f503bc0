/*
 * Splits an XYZ image token into its X, Y and Z matrices on three outputs, copying the input
 * token's state, stream and index to each output. When the input is NotSet or holds a null value,
 * all three outputs get a not-set token at the same stream and index.
 */
using System;
using System.Linq;

using SoltaNor.Core;

using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NXYZSplitter : VisualNode
  {
    private readonly InPort xyzIP;
    private readonly OutPort[] colorOPs;

    public NXYZSplitter()
      : base(true, false)
    {
      xyzIP = new InPort(this, "image", typeof(XYZImage32));
      colorOPs = new OutPort[3];

      colorOPs[0] = new OutPort(this, "X", typeof(Matrix<Single>));
      colorOPs[1] = new OutPort(this, "Y", typeof(Matrix<Single>));
      colorOPs[2] = new OutPort(this, "Z", typeof(Matrix<Single>));
    }

    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = global::SoltaNor.Lib.Imaging.Properties.Resources.NXYZSplitter;

      xyzIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));

      foreach (var p in colorOPs.IndexEnumerator())
      {
        p.Item.AttachExtension(new PortVisualization(PortOrientation.RIGHT, p.Index));
      }
    }

    public override void Work(TokenSet ts)
    {
      var xyzToken = ts[xyzIP];
      // State, stream and index come from the single input token itself rather than from a
      // TokenSet minimum.
      TokenState state = xyzToken.State;
      Stream stream = xyzToken.Stream;
      long index = xyzToken.Index;

      if (state == TokenState.NotSet ||
          xyzToken.Value == null)
      {
        foreach (var op in colorOPs)
        {
          op.UpdateTokenNotSet(stream, index);
        }
      }
      else
      {
        var xyz = xyzToken.GetValue<XYZImage32>(null);

        // The outputs keep the fixed X, Y, Z order, matching the right-side port positions set in
        // InitVisualization.
        colorOPs[0].UpdateToken(xyz.X, state, stream, index);
        colorOPs[1].UpdateToken(xyz.Y, state, stream, index);
        colorOPs[2].UpdateToken(xyz.Z, state, stream, index);
      }
    }

  }
}
