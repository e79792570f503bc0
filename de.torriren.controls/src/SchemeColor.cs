using System;
using System.Drawing;
using System.Xml.Serialization;

namespace de.torriren.controls
{
  public struct SchemeColor
  {
    [XmlAttribute(AttributeName = "r")]
    public float R;
    [XmlAttribute(AttributeName = "g")]
    public float G;
    [XmlAttribute(AttributeName = "b")]
    public float B;
    [XmlAttribute(AttributeName = "a")]
    public float A;

    public SchemeColor(float r, float g, float b, float a)
      : this()
    {
      R = r;
      G = g;
      B = b;
      A = a;
    }
    
    private static uint AsUInt32(float v)
    {
      // Clamps to 0..1 before scaling, so out-of-range channels become 0 or 255.
      return (uint) (Math.Max(0, Math.Min(1, v)) * 255);
    }

    /// <summary>
    /// Liefert den Wert der Farbe in der Darstellung als uint (RGBA)
    /// </summary>
    public uint ToUInt32()
    {
      // Red is in the lowest byte, so in little-endian memory the bytes are R,G,B,A.
      return AsUInt32(R) |
        (AsUInt32(G) << 8) |
        (AsUInt32(B) << 16) |
        (AsUInt32(A) << 24);
    }

    private static int AsInt32(float v)
    {
      // Unlike AsUInt32, this scales first and then clamps to 0..255.
      return Math.Max(0, Math.Min(0xff, (int)(v * 255)));
    }

    /// <summary>
    /// Liefert den Wert der Farbe in der Darstellung als int (BGRA)
    /// </summary>
    public int ToInt32()
    {
      return AsInt32(B) |
        (AsInt32(G) << 8) |
        (AsInt32(R) << 16) |
        (AsInt32(A) << 24);
    }

    /// <summary>
    /// Liefert die Farbe in der Color-Klasse.
    /// </summary>
    public Color ToColor()
    {
      return Color.FromArgb(AsInt32(A), AsInt32(R), AsInt32(G), AsInt32(B));
    }

    /// <summary>
    /// Gibt linear interpolierte (R,G,B) zwischen c1 und c2.
    /// </summary>
    /// <param name="c2">Referenz auf Zielfarbe</param>
    /// <param name="fade">Wert zwischen 0 (Ausgabe = aktueller 
    /// Wert = Referenzwert) und 1 (Ausgabe = Zielwert) </param>
    public SchemeColor FadeColor(ref SchemeColor c2, float fade)
    {
      // The fade is not clamped; values outside 0..1 extrapolate.
      return new SchemeColor(
        R + (c2.R - R) * fade,
        G + (c2.G - G) * fade,
        B + (c2.B - B) * fade,
        A + (c2.A - A) * fade);
    }
  }

  /// <summary>
  /// Definiert die Basispunkte eines Farbschemas
  /// </summary>
  public struct ColorBasePoint
  {
    /// <summary>
    /// Position des Punkts im Schema (von 0 bis 1)
    /// </summary>
    [XmlAttribute(AttributeName = "pos")]
    public float Position;
    /// <summary>
    /// Einzustellende Farbe
    /// </summary>
    [XmlElement(ElementName = "Color")]
    public SchemeColor Color;

    /// <summary>
    /// Konstruktor
    /// </summary>
    public ColorBasePoint(float pos, float r, float g, float b, float a)
    {
      Position = pos;
      Color = new SchemeColor(r, g, b, a);
    }
  }
}
