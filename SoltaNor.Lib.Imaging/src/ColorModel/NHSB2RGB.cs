/*
 * Converts three separate hue, saturation and brightness channel matrices into one RGB image as a
 * node in a visual graph. The constructor sets up three input ports that each accept byte, ushort
 * or float matrices, and an output whose image type follows the type on the H port. Work picks the
 * element type from the first input that carries a value, gathers the channels, sizes the result
 * to the largest channel and passes them to the matching Transform overload. Each Transform walks
 * the pixels in parallel columns and calls the ToRgb overload of the same precision for every
 * pixel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
  [ResourceNodeInfo("Imaging_ColorModel")]
  public class NHSB2RGB : VisualNode
  {
    #region fields

    /// <summary>
    /// Order is fixed as H, S, B: index 0 decides the output type, and Transform reads channels[0],
    /// [1] and [2] as hue, saturation and brightness.
    /// </summary>
    private readonly InPort[] colorIPs;
    private readonly OutPort  rgbOP;

    #endregion fields

    #region constructor

    public NHSB2RGB()
      : base(true, false)
    {
      colorIPs = new InPort[3];

      // One type group is shared by all three ports, so each channel accepts the same three matrix
      // element types.
      var mDTPs = new InPortDataTypeGroup(typeof(Matrix<byte>), typeof(Matrix<ushort>), typeof(Matrix<float>)); // to
      colorIPs[0] = new InPort(this, "H", mDTPs);
      colorIPs[1] = new InPort(this, "S", mDTPs);
      colorIPs[2] = new InPort(this, "B", mDTPs);

      // The output image type is mapped from the H port's type: a byte matrix gives RGBImage,
      // ushort gives RGBImage16, and float gives RGBImage32.
      var oPDTP = new MappingOutPortDataTypeProvider(colorIPs[0], new Dictionary<Type, Type> // from
        { { typeof(Matrix<byte>),  typeof(RGBImage)   }, { typeof(Matrix<ushort>), typeof(RGBImage16) }, { typeof(Matrix<float>), typeof(RGBImage32) } });
      rgbOP = new OutPort(this, "RGB", oPDTP);

      // The node starts with synchronization off, and the flag lets that mode be switched later.
      IsSynchronizationModeChangeable = true;
      SynchronizationMode = SynchronizationMode.No;
    }

    #endregion constructor

    #region overrides

    protected override void InitVisualization(NodeVisualization nVis)
    {
      CustomAreaPicture = Properties.Resources.NHSB2RGB;

      // The loop index becomes the port's slot on the left edge, so the ports appear top to bottom
      // in H, S, B order.
      for (var i = 0; i < colorIPs.Length; i++)
        colorIPs[i].AttachExtension(new PortVisualization(PortOrientation.LEFT, i));
      rgbOP.AttachExtension(new PortVisualization());
    }

    public override void Work(TokenSet ts)
    {
      var values = colorIPs.Select(cIP => ts[cIP]).ToArray();
      // Ports whose token is NotSet are collected by name so they can be left out of the
      // minimum-state calculation below.
      var exclude = colorIPs.Where(cIP => ts[cIP].State == TokenState.NotSet).Select(cIP => cIP.Name);

      // The element type comes from the first port, in H, S, B order, whose token is above NotSet
      // and holds a non-null value; it stays null when no port qualifies, and then no branch below
      // matches.
      var inPort = colorIPs.Select(cIP => new { cIP, t = ts[cIP] }).Where(a => a.t.State > TokenState.NotSet && a.t.Value != null)
        .Select(a => a.cIP.SupportedDataType).FirstOrDefault();

      // This runs before MinTokenState is read, so ports that are NotSet do not pull the minimum
      // down and one or two channels can still produce an image.
      ts.ExcludeFromMinMaxCalculation(exclude.ToArray());

      var minState = ts.MinTokenState;
      if (minState == TokenState.NotSet)
      {
        rgbOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
        return;
      }
      if (inPort == typeof(Matrix<byte>))
      {
        var channels         = new Matrix<byte>[colorIPs.Length];
        var allChannelsNull = true;
        for (var i = 0; i < colorIPs.Length; i++)
        {
          channels[i] = values[i].GetValue<Matrix<byte>>(null);

          if (channels[i] != null)
            allChannelsNull = false;
        }

        // If every channel is null, control falls through to the NotSet update at the end of Work
        // instead of returning.
        if (!allChannelsNull)
        {
          CalcMaxSize(channels, out var w, out var h);
          var result = Transform(channels, w, h);

          rgbOP.UpdateToken(result, minState, ts.StreamOfSet, ts.IndexOfSet);
          return;
        }
      }
      else if (inPort == typeof(Matrix<ushort>))
      {
        var channels         = new Matrix<ushort>[colorIPs.Length];
        var allChannelsNull = true;
        for (var i = 0; i < colorIPs.Length; i++)
        {
          channels[i] = values[i].GetValue<Matrix<ushort>>(null);

          if (channels[i] != null)
            allChannelsNull = false;
        }

        if (!allChannelsNull)
        {
          CalcMaxSize(channels, out var w, out var h);
          var result = Transform(channels, w, h);

          rgbOP.UpdateToken(result, minState, ts.StreamOfSet, ts.IndexOfSet);
          return;
        }
      }
      else if (inPort == typeof(Matrix<float>))
      {
        var channels         = new Matrix<float>[colorIPs.Length];
        var allChannelsNull = true;
        for (var i = 0; i < colorIPs.Length; i++)
        {
          channels[i] = values[i].GetValue<Matrix<float>>(null);

          if (channels[i] != null)
            allChannelsNull = false;
        }

        if (!allChannelsNull)
        {
          CalcMaxSize(channels, out var w, out var h);
          var result = Transform(channels, w, h);

          rgbOP.UpdateToken(result, minState, ts.StreamOfSet, ts.IndexOfSet);
          return;
        }
      }
      // This line is reached when no element type matched or when every channel of the matched
      // type was null.
      rgbOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
    }

    /// <summary>
    /// Width and height are computed separately over the non-null channels, so channels of 640x480
    /// and 320x600 give a 640x600 result; both stay 0 if all channels are null.
    /// </summary>
    private static void CalcMaxSize<T>(Matrix<T>[] channels, out int w, out int h)
    {
      w = 0;
      h = 0;
      foreach (var channel in channels.Where(channel => channel != null))
      {
        w = Math.Max(w, channel.Width);
        h = Math.Max(h, channel.Height);
      }
    }
    #endregion overrides

    /// <summary>
    /// The output matrices start filled with 0 at the combined size, and the source channels and
    /// output matrices are converted to two-dimensional arrays so the loop can index them directly.
    /// </summary>
    private static RGBImage Transform(Matrix<byte>[] channels, int w, int h)
    {
      Matrix<byte>[] ret = new Matrix<byte>[3];

      byte[][,]      rD = new byte[3][,];
      byte[][,]      sD = new byte[3][,];
      for (var i = 0; i < ret.Length; i++)
      {
        sD[i] = (byte[,]) channels[i];
        ret[i] = new Matrix<byte>(w, h, 0);
        rD[i] = (byte[,]) ret[i];
      }

      var okH = sD[0] != null;
      var okS = sD[1] != null;
      var okB = sD[2] != null;

      // Each parallel iteration owns one column x and writes only rD[*][x, y], so no two tasks
      // write the same element.
      Parallel.For(0, w, x =>
      {
        // The okH/okS/okB flags and a final value go to ColorTools.ChannelValue for each lookup: 0
        // for hue and saturation, and 0x7F, about half of 255, for brightness.
        for (var y = 0; y < h; y++)
          ToRgb(ColorTools.ChannelValue(okH, sD[0], x, y, (byte) 0), ColorTools.ChannelValue(okS, sD[1], x, y, (byte) 0), ColorTools.ChannelValue(okB, sD[2], x, y, (byte) 0x7F),
                          out rD[0][x, y], out rD[1][x, y], out rD[2][x, y]);
      });

      return new RGBImage(ret[0], ret[1], ret[2]);
    }

    /// <summary>Transformation</summary>
    /// <param name="h">0 - 255</param>
    /// <param name="s">0 - 255</param>
    /// <param name="b">0 - 255</param>
    /// <param name="retR">0 - 255</param>
    /// <param name="retG">0 - 255</param>
    /// <param name="retB">0 - 255</param>
    private static void ToRgb(byte h, byte s, byte b, out byte retR, out byte retG, out byte retB) // h, v, q, p, t
    {
      // With zero saturation the pixel is grey, and all three outputs equal the brightness.
      if (s == 0) { retR = b; retG = b; retB = b; return; }

      float tR = b, tG = b, tB = b;
      float v = b;
      // v is the largest output component and p the smallest; with b=200 and s=255, q=200 and p=0,
      // and with s=128, q≈100.4 and p≈99.6.
      float q = (b * s) / 255f;
      float p = (b - q);

      // Hue is scaled to degrees, and each 60-degree sector below sets one component to v, one to
      // p, and ramps the third linearly between them.
      var t = (float) h * 360f / 255; // h 0-255 -> 0-360

      if (t < 60)
      {
        tR = v;
        tG = t * q / 60f + p;
        tB = p;
      }
      else if (t < 120)
      {
        // Example with h=43, b=200, s=255: t≈60.71, so R = 59.29·200/60 ≈ 197.6, which truncates
        // to 197, while G=200 and B=0.
        tR = -(t - 120) * q / 60f + p;
        tG = v;
        tB = p;
      }
      else if (t < 180)
      {
        // With h=85, t is exactly 120, so this sector gives R=p, G=v and B=p: pure green when p is
        // 0.
        tR = p;
        tG = v;
        tB = (t - 120) * q / 60f + p;
      }
      else if (t < 240)
      {
        tR = p;
        tG = -(t - 240) * q / 60f + p;
        tB = v;
      }
      else if (t < 300)
      {
        tR = (t - 240) * q / 60f + p;
        tG = p;
        tB = v;
      }
      else if (t <= 360)
      {
        // h=255 maps to t=360, which reaches this sector and gives R=v, G=p and B=p, the same
        // colour as h=0.
        tR = v;
        tG = p;
        tB = -(t - 360f) * q / 60f + p;
      }
      else { tR = 0; tG = 0; tB = 0; } // For fun only

      // The casts truncate toward zero rather than rounding, so 197.6 becomes 197.
      retR = (byte) tR;
      retG = (byte) tG;
      retB = (byte) tB;
    }

    /// <summary>
    /// The 16-bit path has the same structure as the byte one; missing brightness is looked up with
    /// 0x7FFF, about half of 65535.
    /// </summary>
    private static RGBImage16 Transform(Matrix<ushort>[] channels, int w, int h)
    {
      Matrix<ushort>[] ret = new Matrix<ushort>[3];

      ushort[][,]      rD = new ushort[3][,];
      ushort[][,]      sD = new ushort[3][,];
      for (var i = 0; i < ret.Length; i++)
      {
        sD[i] = (ushort[,]) channels[i];
        ret[i] = new Matrix<ushort>(w, h, 0);
        rD[i] = (ushort[,]) ret[i];
      }

      var okH = sD[0] != null;
      var okS = sD[1] != null;
      var okB = sD[2] != null;

      Parallel.For(0, w, x =>
      {
        for (var y = 0; y < h; y++)
          ToRgb(ColorTools.ChannelValue(okH, sD[0], x, y, (ushort) 0), ColorTools.ChannelValue(okS, sD[1], x, y, (ushort) 0), ColorTools.ChannelValue(okB, sD[2], x, y, (ushort) 0x7FFF),
                          out rD[0][x, y], out rD[1][x, y], out rD[2][x, y]);
      });

      return new RGBImage16(ret[0], ret[1], ret[2]);
    }

    /// <summary>Transformation</summary>
    /// <param name="h">0 - 65535</param>
    /// <param name="s">0 - 65535</param>
    /// <param name="b">0 - 65535</param>
    /// <param name="retR">0 - 65535</param>
    /// <param name="retG">0 - 65535</param>
    /// <param name="retB">0 - 65535</param>
    private static void ToRgb(ushort h, ushort s, ushort b, out ushort retR, out ushort retG, out ushort retB) // h, v, q, p, t
    {
      if (s == 0) { retR = b; retG = b; retB = b; return; }

      float tR = b, tG = b, tB = b;
      float v = b;
      // Multiplying through the float v keeps the product out of int arithmetic, where 65535 ×
      // 65535 would go past int's range.
      float q = (v * s) / 65535f;
      float p = (b - q);

      // h=65535 maps to exactly 360, which falls in the last sector just as h=255 does in the byte
      // path.
      var t = (float) h * 360f / 65535; // h 0-65535 -> 0-360

      if (t < 60)
      {
        tR = v;
        tG = t * q / 60f + p;
        tB = p;
      }
      else if (t < 120)
      {
        tR = -(t - 120) * q / 60f + p;
        tG = v;
        tB = p;
      }
      else if (t < 180)
      {
        tR = p;
        tG = v;
        tB = (t - 120) * q / 60f + p;
      }
      else if (t < 240)
      {
        tR = p;
        tG = -(t - 240) * q / 60f + p;
        tB = v;
      }
      else if (t < 300)
      {
        tR = (t - 240) * q / 60f + p;
        tG = p;
        tB = v;
      }
      else if (t <= 360)
      {
        tR = v;
        tG = p;
        tB = -(t - 360f) * q / 60f + p;
      }
      else { tR = 0; tG = 0; tB = 0; } // For fun only

      retR = (ushort) tR;
      retG = (ushort) tG;
      retB = (ushort) tB;
    }

    /// <summary>
    /// The float path expects channels from 0 to 1, so missing brightness is looked up with 0.5f.
    /// </summary>
    private static RGBImage32 Transform(Matrix<float>[] channels, int w, int h)
    {
      Matrix<float>[] ret = new Matrix<float>[3];

      float[][,]      rD = new float[3][,];
      float[][,]      sD = new float[3][,];
      for (var i = 0; i < ret.Length; i++)
      {
        sD[i] = (float[,]) channels[i];
        ret[i] = new Matrix<float>(w, h, 0);
        rD[i] = (float[,]) ret[i];
      }

      var okH = sD[0] != null;
      var okS = sD[1] != null;
      var okB = sD[2] != null;

      Parallel.For(0, w, x =>
      {
        for (var y = 0; y < h; y++)
          ToRgb(ColorTools.ChannelValue(okH, sD[0], x, y, 0f), ColorTools.ChannelValue(okS, sD[1], x, y, 0f), ColorTools.ChannelValue(okB, sD[2], x, y, 0.5f),
                          out rD[0][x, y], out rD[1][x, y], out rD[2][x, y]);
      });

      return new RGBImage32(ret[0], ret[1], ret[2]);
    }

    /// <summary>Transformation</summary>
    /// <param name="h">0,0 - 1,0</param>
    /// <param name="s">0,0 - 1,0</param>
    /// <param name="b">0,0 - 1,0</param>
    /// <param name="retR">0,0 - 1,0</param>
    /// <param name="retG">0,0 - 1,0</param>
    /// <param name="retB">0,0 - 1,0</param>
    private static void ToRgb(float h, float s, float b, out float retR, out float retG, out float retB) // h, v, q, p, t
    {
      // Any saturation below float.Epsilon counts as zero and gives a grey pixel equal to the
      // brightness.
      if (s < float.Epsilon) { retR = b; retG = b; retB = b; return; }

      var   v = b;
      // With values from 0 to 1 no rescaling is needed: b=0.8 and s=0.5 give q=0.4 and p=0.4.
      var   q = b * s;
      var   p = b - q;

      var t = h * 360f; // h 0.0-1.0 -> 0-360

      // Each sector returns at once; the formulas match the integer overloads, without truncation.
      if (t < 60) { retR = v; retG = (t * q / 60f) + p; retB = p; return; }
      if (t < 120) { retR = -(t - 120) * q / 60f + p; retG = v; retB = p; return; }
      if (t < 180) { retR = p; retG = v; retB = (t - 120) * q / 60f + p; return; }
      if (t < 240) { retR = p; retG = -(t - 240) * q / 60f + p; retB = v; return; }
      if (t < 300) { retR = (t - 240) * q / 60f + p; retG = p; retB = v; return; }
      if (t <= 360) { retR = v; retG = p; retB = -(t - 360f) * q / 60f + p; return; }

      retR = 0f; retG = 0f; retB = 0f; // For fun only
    }
  }
}
