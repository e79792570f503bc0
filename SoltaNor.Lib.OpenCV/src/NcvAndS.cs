/*
 * Bitwise-ANDs each pixel of an image with a scalar, optionally only where a byte mask is set. The
 * result is a new image with the input's color, depth and size. When no image arrives, the node
 * emits a not-set token.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
  /// <summary>
  /// Berechnet eine bitweise Und-Verknüpfung mit einem Skalar.
  /// </summary>
  [NodeInfo("cvAndS", "OpenCV", "Berechnet eine bitweise Und-Verknüpfung mit einem Skalar.")]
  public class NcvAndS : VisualNode {
    private readonly InPort imgIP;
    private readonly InPort maskIP;
    private readonly InPort valueIP;
    private readonly OutPort oP;

    static NcvAndS() {
      ImageConverter.Initialize();
    }

    public NcvAndS() : base(true, false) {
      InPortDataTypeGroup p = new InPortDataTypeGroup(ImageTypeHelper.allTypes);
      imgIP = new InPort(this, "img", p);
      maskIP = new InPort(this, "mask", typeof(Image<Gray, byte>));
      valueIP = new InPort(this, "value", typeof(double));
      oP = new OutPort(this, "result", p);
    }

    #region Visualisierung

    protected override void InitVisualization(NodeVisualization nVis) {
      base.InitVisualization(nVis);
      valueIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
    }

    #endregion

    #region Verarbeitung
    public override void Work(TokenSet ts) {
      // A missing mask reads as null below and becomes IntPtr.Zero, so the node also runs without
      // a mask.
      ts.ExcludeFromMinMaxCalculation("mask");
      TokenState tokenState = ts.MinTokenState;
      IImage image = ts[imgIP].GetValue<IImage>(null);
      Image<Gray, byte> mask = ts[maskIP].GetValue<Image<Gray, byte>>(null);
      // Gray fills only the scalar's first component, leaving the others at 0. On a multi-channel
      // image, every channel after the first is therefore ANDed with 0, and the default value 0
      // clears the first channel as well.
      Gray v = new Gray(ts[valueIP].GetValue<double>(0d));
      if (image != null) {
        IImage imgResult = ImageTypeHelper.CreateImage(image);

        // The destination comes from CreateImage(image), so the source image is left untouched.
        CvInvoke.cvAndS(image.Ptr, v.MCvScalar, imgResult.Ptr,
            mask != null ? mask.Ptr : IntPtr.Zero);

        oP.UpdateToken(imgResult, tokenState, ts.StreamOfSet, ts.IndexOfSet);
      } else {
        oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
      }
    }
    #endregion
  }
}
