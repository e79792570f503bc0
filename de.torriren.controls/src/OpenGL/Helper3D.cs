using System;
using System.Windows.Forms;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace de.torriren.controls.OpenGL
{
  /// <summary>
  /// Dreidimensionales Zeichnen
  /// </summary>
  internal static class Helper3D
  {
    /// <summary>
    /// Konstruiert aus den drei Punkten eine Fläche,
    /// gibt die (nicht normalisierte) Flächennormale zurück.
    /// </summary>
    public static void ComputeFaceNormal(ref Vector3 p1, ref Vector3 p2, ref Vector3 p3, out Vector3 result)
    {
      Vector3 sub2;
      Vector3 sub;
      // neuer Vektor a = p3 - p2
      Vector3.Subtract(ref p3, ref p2, out sub2);
      // neuer Vektor b = p1 - p2
      Vector3.Subtract(ref p1, ref p2, out sub);

      // Kreuzprodukt aus a und b 
      Vector3.Cross(ref sub2, ref sub, out result);
    }

    private const double PI2 = Math.PI * 2;

    public static double Scale_0_1_x(double min, double max, double maxTarget, double divisorFor1, double value)
    {
      // Maps value in min..max to (divisorFor1*t)^log_divisorFor1(maxTarget); t = 1/divisorFor1
      // gives 1 and t = 1 gives maxTarget.
      return Math.Pow(divisorFor1 * (value - min) / (max - min),
        Math.Log(maxTarget, divisorFor1));
    }

    public static double Scale_0_1_x(TrackBar tb, double maxTarget, double divisorFor1)
    {
      int val = tb.Value;
      // Negative track bar values are treated as 0.
      if (val < 0) val = 0;
      return Scale_0_1_x(0, tb.Maximum, maxTarget, divisorFor1, val);
    }
  }
}
