/*
 * Combines three single-channel float matrices into one XYZ image. Work reads the X, Y and Z
 * tokens and leaves channels in the NotSet state out of the token-state minimum. If at least one
 * channel holds a matrix, each missing channel is replaced by a w×h matrix built with 0, where w
 * and h are the largest width and height among the channels present. If no channel holds a matrix,
 * the output gets a not-set token.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SoltaNor.Core;

using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using SoltaNor.Persistence;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NXYZMerger : VisualNode
  {
    private readonly InPort[] colorIPs;
    private readonly OutPort xyzOP;

    public NXYZMerger()
      : base(true, false)
    {
      // The array order X, Y, Z sets both the left-side port positions and the argument order for
      // the XYZImage32 constructor.
      colorIPs = new InPort[3];
      colorIPs[0] = new InPort(this, "X", typeof(Matrix<Single>));
      colorIPs[1] = new InPort(this, "Y", typeof(Matrix<Single>));
      colorIPs[2] = new InPort(this, "Z", typeof(Matrix<Single>));

      xyzOP = new OutPort(this, "XYZ", typeof(XYZImage32));

      IsSynchronizationModeChangeable = true;
      // IndexGroup is the initial mode, and the line above lets it be changed.
      SynchronizationMode = SynchronizationMode.IndexGroup;
    }

    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = global::SoltaNor.Lib.Imaging.Properties.Resources.NXYZMerger;

      foreach (var p in colorIPs.IndexEnumerator())
      {
        p.Item.AttachExtension(new PortVisualization(PortOrientation.LEFT, p.Index));
      }
      xyzOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
    }

    public override void Work(TokenSet ts)
    {
      var tokens = new List<Token>();
      var excludeNames = new List<string>();
      foreach (var ip in colorIPs)
      {
        var token = ts[ip];
        tokens.Add(token);
        // Excluding these names means the MinTokenState read below covers only channels whose
        // state is not NotSet.
        if (token.State == TokenState.NotSet)
        {
          excludeNames.Add(ip.Name);
        }
      }

      ts.ExcludeFromMinMaxCalculation(excludeNames.ToArray());

      var state = ts.MinTokenState;

      // read image arrays from input tokens
      var colorChannels = new Matrix<Single>[colorIPs.Length];

      // This stays true only when all three channels return null.
      bool emptySignaling = true;
      for (int i = 0; i < colorIPs.Length; i++)
      {
        colorChannels[i] = tokens[i].GetValue<Matrix<Single>>(null);
        if (colorChannels[i] != null) emptySignaling = false;
      }

      if (!emptySignaling)
      {
        // calculate output image size via max matrix size and initialize signal matrices
        int w, h;
        // Example: X is 640×480, Y is 320×600 and Z is missing, giving w=640 and h=600, so Z
        // becomes a 640×600 matrix. Matrices that are present keep their own size.
        CalcMaxSize(colorChannels, out w, out h);

        for (int i = 0; i < colorChannels.Length; i++)
        {
          if (colorChannels[i] == null)
          {
            colorChannels[i] = new Matrix<Single>(w, h, 0);
          }
        }

        xyzOP.UpdateToken(new Token(
            new XYZImage32(colorChannels[0], colorChannels[1], colorChannels[2]), state,
            ts.StreamOfSet, ts.IndexOfSet));
      }
      else
      {
        xyzOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
      }
    }

    private static void CalcMaxSize(IEnumerable<Matrix<Single>> channels, out int w, out int h)
    {
      w = 0;
      h = 0;
      // Null channels are skipped. With all channels null it would return 0×0, but Work calls it
      // only when at least one matrix exists.
      foreach (var m in channels.Where((ch) => ch != null))
      {
        w = Math.Max(w, m.Width);
        h = Math.Max(h, m.Height);
      }
    }
  }
}
