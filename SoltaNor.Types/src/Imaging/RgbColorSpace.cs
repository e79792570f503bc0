using System.Collections.Generic;

using _Mathematik = SoltaNor.Tools.Mathematics;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Farbraum anhand der XYZ-Normfarbraummodells als Basis
	/// </summary>
	public class RgbColorSpace
	{
		/// <summary>
		/// Farbwiedergabe von Rot
		/// </summary>
		public ColorValue_xyY R { get; private set; }
		/// <summary>
		/// Farbwiedergabe von Grün
		/// </summary>
		public ColorValue_xyY G { get; private set; }
		/// <summary>
		/// Farbwiedergabe von Blau
		/// </summary>
		public ColorValue_xyY B { get; private set; }
		/// <summary>
		/// Whitepoint des Farbraumes
		/// </summary>
		public Whitepoint WhitePoint { get; private set; }
		/// <summary>
		/// Gammakorrektur
		/// </summary>
		public GammaCompanding Gamma { get; private set; }
		/// <summary>
		/// Name des Farbraumes
		/// </summary>
		public string Name { get; private set; }
		/// <summary>
		/// Beschreibung des Farbraumes
		/// </summary>
		public string Description { get; private set; }
		/// <summary>
		/// Bufferfeld für die Transformation nach XYZ von RGB
		/// </summary>
		private float[,] m;
		/// <summary>
		/// Bufferfeld für die Transformation von XYZ nach RGB
		/// </summary>
		private float[,] mInv;
		/// <summary>
		/// Konstruiert einen neuen Farbraum mit den angegebenen Werten
		/// </summary>
		/// <param name="name">Name des Farbraumes</param>
		/// <param name="description">Beschreibung des Farbraumes</param>
		/// <param name="whitePoint">Weisspunkt des Farbraumes</param>
		/// <param name="gamma">Gamma-Wert des Farbraumes</param>
		/// <param name="r">Farbwiedergabe für Rot</param>
		/// <param name="g">Farbwiedergabe für Grün</param>
		/// <param name="b">Farbiwedergabe für Blau</param>
		public RgbColorSpace(string name, string description, Whitepoint whitePoint, GammaCompanding gamma, ColorValue_xyY r, ColorValue_xyY g, ColorValue_xyY b)
		{
			this.Name = name;
			this.Description = description;
			this.WhitePoint = whitePoint;
			this.Gamma = gamma;
			this.R = r;
			this.G = g;
			this.B = b;
			Initialize();
		}
		/// <summary>
		/// Buffer Matrizen vorberechnen
		/// </summary>
		private void Initialize()
		{
			// Lineares Gleichungssystem mit Hilfe von Cramerscher Regel lösen
			float[,] primaries = new float[,] {
				{0, 0, 0},
				{1, 1, 1},
				{0, 0, 0}};
			// Each column holds the primary's XYZ scaled to Y = 1: X = x/y, Y = 1 (the fixed
			// middle row), Z = (1-x-y)/y. A primary with y = 0 gives a division by zero.
			primaries[0, 0] = this.R.x / this.R.y;
			primaries[0, 1] = this.G.x / this.G.y;
			primaries[0, 2] = this.B.x / this.B.y;
			primaries[2, 0] = (1 - this.R.x - this.R.y) / this.R.y;
			primaries[2, 1] = (1 - this.G.x - this.G.y) / this.G.y;
			primaries[2, 2] = (1 - this.B.x - this.B.y) / this.B.y;
			// Grundmatrix invertieren
			float[,] primariesInverse = _Mathematik.LinearAlgebra.Invert(primaries);
			// Skalierungfaktoren
			float[] scale = _Mathematik.LinearAlgebra.Multiply(primariesInverse, this.WhitePoint.Value.ToVector());
			// Transformationsmatrix
			float[,] m3x3 = new float[3, 3];
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					m3x3[i, j] = primaries[i, j] * scale[j];
			this.m = m3x3;
			// The inverse is computed once here so that each XYZ to RGB call is a single matrix
			// multiply.
			this.mInv = _Mathematik.LinearAlgebra.Invert(this.m);
		}
		/// <summary>
		/// Verwandelt RGB-Werte in XYZ-Werte
		/// </summary>
		public ColorValue_XYZ ConvertRGB2XYZ(ColorValue_RGB rgbLinear)
		{
			// The input must already be linear; gamma companding is not applied here.
			return new ColorValue_XYZ(_Mathematik.LinearAlgebra.Multiply(this.m, rgbLinear.ToVector()));
		}
		/// <summary>
		/// Verwandelt XYZ-Werte in RGB-Werte
		/// </summary>
		public ColorValue_RGB ConvertXYZ2RGB(ColorValue_XYZ xyz)
		{
			return new ColorValue_RGB(_Mathematik.LinearAlgebra.Multiply(this.mInv, xyz.ToVector()));
		}
		/// <summary>
		/// Neuen Farbraum erstellen der mit dem angegebenen Methode an den neuen Whitepoint angepasst ist
		/// </summary>
		/// <param name="w">Weisspunkt</param>
		/// <param name="method">Anpassungsmethode</param>
		public RgbColorSpace ConvertToWhitepoint(Whitepoint w, ChromaticAdaptionMethod method = ChromaticAdaptionMethod.Bradford)
		{
			// Dieser ist bereits im neuen Whitepoint
			if (this.WhitePoint.Equals(w))
				return this;
			// Fokussieren auf den neuen Whitepoint
			ChromaticAdaption adaption = new ChromaticAdaption(method, this.WhitePoint, w);
			// Each primary is adapted in XYZ from the current white point to w, then turned back
			// into chromaticity for the new space.
			ColorValue_XYZ xyzR = adaption.Apply(this.R.To_XYZ());
			ColorValue_XYZ xyzG = adaption.Apply(this.G.To_XYZ());
			ColorValue_XYZ xyzB = adaption.Apply(this.B.To_XYZ());
			// Neuen Farbraum erstellen
			return new RgbColorSpace(this.Name + " *", this.Description, w, this.Gamma, xyzR.To_xyY(w), xyzG.To_xyY(w), xyzB.To_xyY(w));
		}
		/// <summary>
		/// ToString Überschreibung
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
		/// <summary>
		/// Schlüschelpaar "Name" - "Farbraum"
		/// </summary>
		private static readonly Dictionary<RgbColorSpaceName, RgbColorSpace> spaces = new Dictionary<RgbColorSpaceName, RgbColorSpace>();
		/// <summary>
		/// Liste mit vordefinierten Farbräumen abrufbar anhand des eindeutigen Namens
		/// </summary>
		public static IDictionary<RgbColorSpaceName, RgbColorSpace> ByName { get { return spaces; } }
		/// <summary>
		/// Built once when the type is first used; every entry computes its matrices in the
		/// constructor, and a duplicate key would make Add throw.
		/// </summary>
		static RgbColorSpace()
		{
			// The Whitepoint and GammaCompanding tables must already be filled when this runs,
			// since they are looked up by name.
			spaces.Add(RgbColorSpaceName.Adobe1998, new RgbColorSpace("Adobe RGB (1998)", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.64F, 0.33F, 0.297361F), new ColorValue_xyY(0.21F, 0.71F, 0.627355F), new ColorValue_xyY(0.15F, 0.06F, 0.075285F)));
			spaces.Add(RgbColorSpaceName.Apple, new RgbColorSpace("Apple RGB", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.Log_1_8], new ColorValue_xyY(0.625F, 0.34F, 0.244634F), new ColorValue_xyY(0.28F, 0.595F, 0.672034F), new ColorValue_xyY(0.155F, 0.07F, 0.083332F)));
			spaces.Add(RgbColorSpaceName.Best, new RgbColorSpace("Best RGB", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.7347F, 0.2653F, 0.228457F), new ColorValue_xyY(0.215F, 0.775F, 0.737352F), new ColorValue_xyY(0.13F, 0.035F, 0.034191F)));
			spaces.Add(RgbColorSpaceName.Beta, new RgbColorSpace("Beta RGB", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.6888F, 0.3112F, 0.303273F), new ColorValue_xyY(0.1986F, 0.7551F, 0.663786F), new ColorValue_xyY(0.1265F, 0.0352F, 0.032941F)));
			spaces.Add(RgbColorSpaceName.Bruce, new RgbColorSpace("Bruce RGB", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.64F, 0.33F, 0.240995F), new ColorValue_xyY(0.28F, 0.65F, 0.683554F), new ColorValue_xyY(0.15F, 0.06F, 0.075452F)));
			spaces.Add(RgbColorSpaceName.CIE, new RgbColorSpace("CIE RGB", null, Whitepoint.ByName[WhitePointName.E], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.735F, 0.265F, 0.176204F), new ColorValue_xyY(0.274F, 0.717F, 0.812985F), new ColorValue_xyY(0.167F, 0.009F, 0.010811F)));
			spaces.Add(RgbColorSpaceName.ColorMatch, new RgbColorSpace("ColorMatch RGB", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_1_8], new ColorValue_xyY(0.63F, 0.34F, 0.274884F), new ColorValue_xyY(0.295F, 0.605F, 0.658132F), new ColorValue_xyY(0.15F, 0.075F, 0.066985F)));
			spaces.Add(RgbColorSpaceName.Don4, new RgbColorSpace("Don RGB 4", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.696F, 0.3F, 0.27835F), new ColorValue_xyY(0.215F, 0.765F, 0.68797F), new ColorValue_xyY(0.13F, 0.035F, 0.03368F)));
			spaces.Add(RgbColorSpaceName.ECIv2, new RgbColorSpace("ECI RGB v2", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.LStar], new ColorValue_xyY(0.67F, 0.33F, 0.32025F), new ColorValue_xyY(0.21F, 0.71F, 0.602071F), new ColorValue_xyY(0.14F, 0.08F, 0.077679F)));
			spaces.Add(RgbColorSpaceName.EktaSpacePS5, new RgbColorSpace("Ekta Space PS5", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.695F, 0.305F, 0.260629F), new ColorValue_xyY(0.26F, 0.7F, 0.734946F), new ColorValue_xyY(0.11F, 0.005F, 0.004425F)));
			spaces.Add(RgbColorSpaceName.NTSC, new RgbColorSpace("NTSC RGB", null, Whitepoint.ByName[WhitePointName.C], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.67F, 0.33F, 0.298839F), new ColorValue_xyY(0.21F, 0.71F, 0.586811F), new ColorValue_xyY(0.14F, 0.08F, 0.11435F)));
			spaces.Add(RgbColorSpaceName.PAL_SECAM, new RgbColorSpace("PAL/SECAM RGB", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.64F, 0.33F, 0.222021F), new ColorValue_xyY(0.29F, 0.6F, 0.706645F), new ColorValue_xyY(0.15F, 0.06F, 0.071334F)));
			spaces.Add(RgbColorSpaceName.SMPTE_C, new RgbColorSpace("SMPTE-C RGB", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.63F, 0.34F, 0.212395F), new ColorValue_xyY(0.31F, 0.595F, 0.701049F), new ColorValue_xyY(0.155F, 0.07F, 0.086556F)));
			spaces.Add(RgbColorSpaceName.ProPhoto, new RgbColorSpace("ProPhoto RGB", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_1_8], new ColorValue_xyY(0.7347F, 0.2653F, 0.28804F), new ColorValue_xyY(0.1596F, 0.8404F, 0.711874F), new ColorValue_xyY(0.0366F, 0.0001F, 8.6E-05F)));
			spaces.Add(RgbColorSpaceName.WideGamut, new RgbColorSpace("WideGamut RGB", null, Whitepoint.ByName[WhitePointName.D50], GammaCompanding.ByName[GammaCompandingName.Log_2_2], new ColorValue_xyY(0.735F, 0.265F, 0.258187F), new ColorValue_xyY(0.115F, 0.826F, 0.724938F), new ColorValue_xyY(0.157F, 0.018F, 0.016875F)));
			spaces.Add(RgbColorSpaceName.sRGB, new RgbColorSpace("sRGB", null, Whitepoint.ByName[WhitePointName.D65], GammaCompanding.ByName[GammaCompandingName.sRGB], new ColorValue_xyY(0.64F, 0.33F, 0.212656F), new ColorValue_xyY(0.3F, 0.6F, 0.715158F), new ColorValue_xyY(0.15F, 0.06F, 0.072186F)));
		}
	}
}
