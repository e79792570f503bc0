/*
 * Holds an image as four float matrices (alpha plus the red, green and blue channels inherited
 * from RGBImage32) and converts it to a 32-bit ARGB bitmap. Each channel is kept twice, as a
 * property and in the tuple indexer under its letter, and IsInitialized accepts the image only
 * when both refer to the same matrix. ToBitmap clamps each float to [0, 1] and scales it to a
 * byte.
 */
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Bilddaten mit 32Bit pro Pixel in ARGB-Organisation
	/// </summary>
	[System.Serializable()]
	public class ARGBImage32 : RGBImage32
	{
		/// <summary>
		/// Erstellt ein neues Objekt mit dem angegebenen Initialwerte
		/// </summary>
		/// <param name="width">Bildbreite in Pixel</param>
		/// <param name="height">Bildhöhe in Pixel</param>
		/// <param name="defValue">Initialwert für alle Pixel-Werte</param>
		public ARGBImage32(int width, int height, float defValue)
			: base(width, height, defValue)
		{
			// Alpha is stored under "A" and in A so that IsInitialized's reference check holds.
			this["A"] = A = new Matrix<float>(width, height, defValue);
		}
		/// <summary>
		/// Unwrapped bereits initialisierte Speicherbereiche
		/// </summary>
		/// <param name="a">Alpha-Feld</param>
		/// <param name="r">Rot-Feld</param>
		/// <param name="g">Grün-Feld</param>
		/// <param name="b">Blau-Feld</param>
		public ARGBImage32(Matrix<float> a, Matrix<float> r, Matrix<float> g, Matrix<float> b)
			: base(r, g, b)
		{
			if (a == null)
				throw new System.ArgumentNullException("a");
			// Alpha sets the reference size, and all four channels must match it exactly.
			int width = a.Width;
			int height = a.Height;
			if (width != r.Width || height != r.Height
				|| width != g.Width || height != g.Height
				|| width != b.Width || height != b.Height)
				throw new System.ArgumentException();
			this["A"] = this.A = a;
		}
		/// <summary>
		/// Initialisierung prüfen
		/// </summary>
		public override bool IsInitialized { get { return this.A != null && object.ReferenceEquals(this["A"], this.A) && this.R != null && object.ReferenceEquals(this["R"], this.R) && this.G != null && object.ReferenceEquals(this["G"], this.G) && this.B != null && object.ReferenceEquals(this["B"], this.B); } }
		/// <summary>
		/// Initialisiert die Matrizen
		/// </summary>
		public override void Initialize(int width, int height)
		{
			base.Initialize(width, height);
			// The base creates R, G and B first, and alpha then gets the same size.
			this["A"] = this.A = new Matrix<float>(width, height);
		}
		/// <summary>
		/// ToString Überschreibung
		/// </summary>
		public override string ToString()
		{
			// The image counts as empty if any one channel is missing.
			if (A == null || R == null || G == null || B == null)
				return "32Bit ARGB-Bild (leer)";
			return System.String.Format("32Bit ARGB-Bild {0}x{1}", R.Width, R.Height);
		}
		/// <summary>
		/// Alpha-Datenfeld
		/// </summary>
		public Matrix<float> A { get; protected set; }

		public unsafe System.Drawing.Bitmap ToBitmap()
		{
			// The size comes from R alone, so all channels are expected to share it.
			int width = R.Width;
			int height = R.Height;
			float[,] a = A;
			float[,] r = R;
			float[,] g = G;
			float[,] b = B;
			System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			System.Drawing.Imaging.BitmapData bmp_data = new System.Drawing.Imaging.BitmapData();
			// UnlockBits in the finally block releases the lock even if the copy throws.
			bmp.LockBits(new System.Drawing.Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb, bmp_data);
			try
			{
				byte* pixels = (byte*)(void*)bmp_data.Scan0;
				int i1 = 0;
				for (int y = 0; y < height; y++)
				{
					int i2 = i1;
					for (int x = 0; x < width; x++)
					{
						// Format32bppArgb stores bytes in B, G, R, A order. Values truncate, so
						// 0.5 gives 127, 1.2 gives 255 and -0.3 gives 0.
						pixels[i2] = (byte)(System.Math.Min(1f, System.Math.Max(0f, b[x, y])) * 255);
						i2++;
						pixels[i2] = (byte)(System.Math.Min(1f, System.Math.Max(0f, g[x, y])) * 255);
						i2++;
						pixels[i2] = (byte)(System.Math.Min(1f, System.Math.Max(0f, r[x, y])) * 255);
						i2++;
						pixels[i2] = (byte)(System.Math.Min(1f, System.Math.Max(0f, a[x, y])) * 255);
						i2++;
					}
					// Rows advance by Stride rather than width*4 because rows may be padded.
					i1 += bmp_data.Stride;
				}
			}
			finally
			{
				bmp.UnlockBits(bmp_data);
			}
			return bmp;
		}
	}
}
