using System.Collections.Generic;

using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Bilddaten mit 32Bit pro Farbkanal in absoluten und relativen XYZ-Koordinaten
	/// </summary>
	[System.Serializable()]
	public class XYZImage32 : Tupel<Matrix<float>>
	{
		/// <summary>
		/// Erstellt ein neues Objekt
		/// </summary>
		protected XYZImage32() : base(new KeyValuePair<string, Matrix<float>>[0]) { }
		/// <summary>
		/// Erstellt ein neues Objekt mit dem angegebenen Initialwerte
		/// </summary>
		/// <param name="width">Bildbreite in Pixel</param>
		/// <param name="heigth">Bildhöhe in Pixel</param>
		/// <param name="defValue">Initialwert für alle Pixel-Werte</param>
		public XYZImage32(int width, int heigth, float defValue)
			: base(
				new KeyValuePair<string, Matrix<float>>("X", new Matrix<float>(width, heigth, defValue)),
				new KeyValuePair<string, Matrix<float>>("Y", new Matrix<float>(width, heigth, defValue)),
				new KeyValuePair<string, Matrix<float>>("Z", new Matrix<float>(width, heigth, defValue)))
		{
			// The properties hold the same matrices as the entries "X", "Y" and "Z".
			this.X = this["X"];
			this.Y = this["Y"];
			this.Z = this["Z"];
		}
		/// <summary>
		/// Unwrapped bereits initialisierte Speicherbereiche
		/// </summary>
		/// <param name="x">X-Feld</param>
		/// <param name="y">Y-Feld</param>
		/// <param name="z">Z-Feld</param>
		public XYZImage32(Matrix<float> x, Matrix<float> y, Matrix<float> z)
			: base(
				new KeyValuePair<string, Matrix<float>>("X", x),
				new KeyValuePair<string, Matrix<float>>("Y", y),
				new KeyValuePair<string, Matrix<float>>("Z", z))
		{
			// Y and Z must match the size of X, or an ArgumentException is thrown.
			int width = this["X"].Width;
			int height = this["X"].Height;
			if (width != this["Y"].Width || height != this["Y"].Height
				|| width != this["Z"].Width || height != this["Z"].Height)
				throw new System.ArgumentException();
			// Assigned after the size check, so the three properties always have equal dimensions.
			this.X = this["X"];
			this.Y = this["Y"];
			this.Z = this["Z"];
		}
		/// <summary>
		/// ToString Überschreibung
		/// </summary>
		public override string ToString()
		{
			// Unlike the other images, X is not checked for null here, so an instance made with
			// the protected constructor throws.
			return System.String.Format("32Bit XYZ-Bild {0}x{1}", this.X.Width, this.X.Height);
		}
		/// <summary>
		/// X-Datenfeld mit X-Koordinaten im Raum 
		/// </summary>
		public Matrix<float> X { get; private set; }
		/// <summary>
		/// Y-Datenfeld
		/// </summary>
		public Matrix<float> Y { get; private set; }
		/// <summary>
		/// Z-Datenfeld
		/// </summary>
		public Matrix<float> Z { get; private set; }
		/// <summary>
		/// Zugriff auf Pixel
		/// </summary>
		public ColorValue_XYZ this[int x, int y] { get { return new ColorValue_XYZ(this.X[x, y], this.Y[x, y], this.Z[x, y]); } set { this.X[x, y] = value.X; this.Y[x, y] = value.Y; this.Z[x, y] = value.Z; } }
	}
}
