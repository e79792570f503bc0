using System.Collections.Generic;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Relative Farbkoordinaten im HSL/HSV Farbraum CIE L*C*H*
	/// </summary>
	[System.Serializable()]
	public class LCHImage32 : Tupel<Matrix<float>>
	{
		/// <summary>
		/// Erstellt ein neues Objekt
		/// </summary>
		protected LCHImage32() : base(new KeyValuePair<string, Matrix<float>>[0]) { }
		/// <summary>
		/// Erstellt ein neues Objekt mit dem angegebenen Initialwerte
		/// </summary>
		/// <param name="width">Bildbreite in Pixel</param>
		/// <param name="height">Bildhöhe in Pixel</param>
		/// <param name="defL">Initialwert für alle L-Werte</param>
		/// <param name="defC">Initialwert für alle C-Werte</param>
		/// <param name="defH">Initialwert für alle H-Werte</param>
		public LCHImage32(int width, int height, float defL, float defC, float defH)
			: base(
				new KeyValuePair<string, Matrix<float>>("L", new Matrix<float>(width, height, defL)),
				new KeyValuePair<string, Matrix<float>>("C", new Matrix<float>(width, height, defC)),
				new KeyValuePair<string, Matrix<float>>("H", new Matrix<float>(width, height, defH)))
		{
			// The properties point at the same matrices as the named entries "L", "C" and "H".
			this.L = this["L"];
			this.C = this["C"];
			this.H = this["H"];
		}
		/// <summary>
		/// Unwrapped bereits initialisierte Speicherbereiche
		/// </summary>
		/// <param name="l">Luminance-Feld</param>
		/// <param name="c">Chrominance-Feld</param>
		/// <param name="h">Hue-Feld</param>
		public LCHImage32(Matrix<float> l, Matrix<float> c, Matrix<float> h)
			: base(
				new KeyValuePair<string, Matrix<float>>("L", l),
				new KeyValuePair<string, Matrix<float>>("C", c),
				new KeyValuePair<string, Matrix<float>>("H", h))
		{
			// All three channels must share the size of L; a mismatch throws ArgumentException.
			int width = this["L"].Width;
			int height = this["L"].Height;
			if (width != this["C"].Width || height != this["C"].Height
				|| width != this["H"].Width || height != this["H"].Height)
				throw new System.ArgumentException();
			// The properties are set only after the size check, so they always refer to channels
			// of equal size.
			this.L = this["L"];
			this.C = this["C"];
			this.H = this["H"];
		}
		/// <summary>
		/// ToString Überschreibung
		/// </summary>
		public override string ToString()
		{
			// Only L is tested for the empty case; the protected constructor adds no channels and
			// leaves L null.
			if (this.L == null)
				return "32Bit LCH(ab)-Bild (leer)";
			return System.String.Format("32Bit LCH(ab)-Bild {0}x{1}", this.L.Width, this.L.Height);
		}
		/// <summary>
		/// Luminance-Datenfeld mit Luminance-Koordinaten im Raum 
		/// </summary>
		public Matrix<float> L { get; private set; }
		/// <summary>
		/// Saturation/Chrominance-Datenfeld
		/// </summary>
		public Matrix<float> C { get; private set; }
		/// <summary>
		/// Hue-Datenfeld
		/// </summary>
		public Matrix<float> H { get; private set; }
		/// <summary>
		/// Zugriff auf Pixel
		/// </summary>
		public ColorValue_LCH this[int x, int y] { get { return new ColorValue_LCH(this.L[x, y], this.C[x, y], this.H[x, y]); } set { this.L[x, y] = value.L; this.C[x, y] = value.C; this.H[x, y] = value.H; } }
	}
}
