using System.Collections.Generic;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Relative Farbkoordinaten im CIE L*a*b* Farbraum
	/// </summary>
	[System.Serializable()]
	public class LabImage32 : Tupel<Matrix<float>>
	{
		/// <summary>
		/// Erstellt ein neues Objekt
		/// </summary>
		protected LabImage32() : base(new KeyValuePair<string, Matrix<float>>[0]) { }
		/// <summary>
		/// Erstellt ein neues Objekt mit dem angegebenen Initialwerte
		/// </summary>
		/// <param name="width">Bildbreite in Pixel</param>
		/// <param name="height">Bildhöhe in Pixel</param>
		/// <param name="defL">Initialwert für alle L-Werte</param>
		/// <param name="defA">Initialwert für alle a-Werte</param>
		/// <param name="defB">Initialwert für alle b-Werte</param>
		public LabImage32(int width, int height, float defL, float defA, float defB)
			: base(
				new KeyValuePair<string, Matrix<float>>("L", new Matrix<float>(width, height, defL)),
				new KeyValuePair<string, Matrix<float>>("a", new Matrix<float>(width, height, defA)),
				new KeyValuePair<string, Matrix<float>>("b", new Matrix<float>(width, height, defB)))
		{
			// The keys are case-sensitive: "a" and "b" are lowercase, and the properties of the
			// same names refer to these matrices.
			this.L = this["L"];
			a = this["a"];
			b = this["b"];
		}
		/// <summary>
		/// Unwrapped bereits initialisierte Speicherbereiche
		/// </summary>
		/// <param name="l">Luminance-Feld</param>
		/// <param name="a">a-Feld</param>
		/// <param name="b">b-Feld</param>
		public LabImage32(Matrix<float> l, Matrix<float> a, Matrix<float> b)
			: base(
				new KeyValuePair<string, Matrix<float>>("L", l),
				new KeyValuePair<string, Matrix<float>>("a", a),
				new KeyValuePair<string, Matrix<float>>("b", b))
		{
			// The a and b channels must match the size of L, or an ArgumentException is thrown.
			int width = this["L"].Width;
			int height = this["L"].Height;
			if (width != this["a"].Width || height != this["a"].Height
				|| width != this["b"].Width || height != this["b"].Height)
				throw new System.ArgumentException();
			// Set only after validation, so L, a and b always share dimensions.
			this.L = this["L"];
			this.a = this["a"];
			this.b = this["b"];
		}
		/// <summary>
		/// ToString Überschreibung
		/// </summary>
		public override string ToString()
		{
			// Only L is tested; the protected constructor leaves all channels unset.
			if (this.L == null)
				return "32Bit L*a*b*-Bild (leer)";
			return System.String.Format("32Bit L*a*b*-Bild {0}x{1}", this.L.Width, this.L.Height);
		}
		/// <summary>
		/// Luminance-Datenfeld mit Luminance-Koordinaten im Raum 
		/// </summary>
		public Matrix<float> L { get; private set; }
		/// <summary>
		/// a*-Datenfeld
		/// </summary>
		public Matrix<float> a { get; private set; }
		/// <summary>
		/// b*-Datenfeld
		/// </summary>
		public Matrix<float> b { get; private set; }
		/// <summary>
		/// Zugriff auf Pixel
		/// </summary>
		public ColorValue_Lab this[int x, int y] { get { return new ColorValue_Lab(this.L[x, y], this.a[x, y], this.b[x, y]); } set { this.L[x, y] = value.L; this.a[x, y] = value.a; this.b[x, y] = value.b; } }
	}
}
