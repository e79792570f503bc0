/*
 * Adds a number to every pixel of an image whose type is in ImageTypeHelper.allTypes, optionally
 * only where a byte mask is set. The sum goes into a new image of the same type and size. When no
 * image arrives, the node emits a not-set token instead.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV {
  /// <summary>
  /// Addiert einen Scalar zu einem Bild.
  /// </summary>
  [NodeInfo("cvAddS", "OpenCV", "Addiert eine Farbe zu einem Bild.")]
  public class NcvAddS : VisualNode {
    private readonly InPort imgIP;
    private readonly InPort maskIP;
    private readonly InPort valueIP;
    private readonly OutPort oP;

    static NcvAddS() {
      ImageConverter.Initialize();
    }

    public NcvAddS() : base(true, false) {
      // The img and result ports share one type-group object built from the 36 allowed image
      // types.
      InPortDataTypeGroup p = new InPortDataTypeGroup(ImageTypeHelper.allTypes);
      imgIP = new InPort(this, "img", p);
      maskIP = new InPort(this, "mask", typeof(Image<Gray, byte>));
      valueIP = new InPort(this, "value", typeof(double));
      oP = new OutPort(this, "result", p);
    }

    #region Visualisierung

    protected override void InitVisualization(NodeVisualization nVis) {
      base.InitVisualization(nVis);
      valueIP.AttachExtension(new PortVisualization(PortOrientation.LEFT,0));
    }

    #endregion

    #region Verarbeitung
    public override void Work(TokenSet ts) {
      ts.ExcludeFromMinMaxCalculation("mask");
      TokenState tokenState = ts.MinTokenState;
      IImage image = ts[imgIP].GetValue<IImage>(null);
      Image<Gray, byte> mask = ts[maskIP].GetValue<Image<Gray, byte>>(null);
      // A missing value defaults to 0, which adds nothing. Gray places the number in the scalar's
      // first component only, so on a multi-channel image only the first channel is offset.
      Gray v = new Gray(ts[valueIP].GetValue<double>(0d));
      if (image != null) {
        IImage imgResult = ImageTypeHelper.CreateImage(image);

        // Writes into the newly allocated image, so the input token's image is not modified.
        // IntPtr.Zero means OpenCV applies no mask.
        CvInvoke.cvAddS(image.Ptr, v.MCvScalar, imgResult.Ptr,
            mask != null ? mask.Ptr : IntPtr.Zero);

        oP.UpdateToken(imgResult, tokenState, ts.StreamOfSet, ts.IndexOfSet);
      } else {
        oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
      }
    }
    #endregion
  }
}
