using System;
using System.Drawing;
using System.Drawing.Imaging;

using SoltaNor.Types.Base;
using Matrix8 = SoltaNor.Types.Base.Matrix<byte>;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Stellt ein ARGB-Bild dar, einen zusammengesetzten Typ aus 4 Matrices.
	/// </summary>
	[Serializable]
	public class ARGBImage : RGBImage
	{
        /// <summary>
		/// Erstellt ein ARGB-Bild aus rechteckigen Komponenten.
		/// </summary>
		/// <param name="width">Die Breite des Bildes.</param>
		/// <param name="height">Die Höhe des Bildes.</param>
		/// <param name="defValue">Der Standardwert für Pixel, die außerhalb des Bildes liegen.</param>
		public ARGBImage(int width, int height, byte defValue)
			: base(width, height, defValue)
		{
			// The base constructor has already created R, G and B; alpha is added afterwards with
			// the same size and default value.
			this["A"] = A = new Matrix8(width, height, defValue);
		}

		/// <summary>
		/// Erstellt ein ARGB-Bild.
		/// </summary>
		/// <param name="a">Die Komponente für den Alphawert.</param>
		/// <param name="r">Die rote Komponente.</param>
		/// <param name="g">Die grüne Komponente.</param>
		/// <param name="b">Die blaue Komponente.</param>
		public ARGBImage(Matrix8 a, Matrix8 r, Matrix8 g, Matrix8 b)
			: base(r, g, b)
		{
			// This runs after base(r, g, b) has validated the colour channels, so r, g and b are
			// non-null by this point.
			if (a == null)
				throw new ArgumentNullException("a");

			int width = a.Width;
			int height = a.Height;

			if (width != r.Width || height != r.Height ||
				width != g.Width || height != g.Height ||
				width != b.Width || height != b.Height)
				throw new ArgumentException();

			// Alpha is stored under the key "A" as well, which the overridden IsInitialized
			// checks.
			this["A"] = A = a;
		}

		/// <summary>
		/// Erstellt eine ARGB-Bild aus einem Bitmap.
		/// </summary>
		/// <param name="bitmap">Das Bitmap, aus dem die ARGB-Komponenten extrahiert werden sollen.</param>
		public unsafe ARGBImage(Bitmap bitmap)
		{
			if (bitmap == null)
				throw new ArgumentNullException("bitmap");

			int width = bitmap.Width;
			int height = bitmap.Height;

			Matrix8 a = new Matrix8(width, height, 0);
			Matrix8 r = new Matrix8(width, height, 0);
			Matrix8 g = new Matrix8(width, height, 0);
			Matrix8 b = new Matrix8(width, height, 0);
			byte[,] aData = a;
			byte[,] rData = r;
			byte[,] gData = g;
			byte[,] bData = b;

			BitmapData bdata = new BitmapData();
			// Format32bppArgb gives 4 bytes per pixel in the order B, G, R, A.
			bitmap.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb, bdata);

			try
			{
				byte* pixel = (byte*)bdata.Scan0;
				int stride = 0;
				for (int y = 0; y < height; y++)
				{
					int xOffset = stride;
					for (int x = 0; x < width; x++)
					{
						bData[x, y] = pixel[xOffset++];
						gData[x, y] = pixel[xOffset++];
						rData[x, y] = pixel[xOffset++];
						aData[x, y] = pixel[xOffset++];
					}

					stride += bdata.Stride;
				}
			}
			finally
			{
				bitmap.UnlockBits(bdata);
			}

			// All four channels are stored together only after the bitmap has been unlocked.
			this["A"] = A = a;
			this["R"] = R = r;
			this["G"] = G = g;
			this["B"] = B = b;
		}

        #region RGBImage Overrides

        /// <summary>
        /// Besagt, ob die (Farb-)Komponenten im ARGB-Bild existieren.
        /// </summary>
        public override bool IsInitialized
        {
			get
			{
				// Extends the base check with the alpha channel under the same reference-equality
				// rule.
				return A != null && (object)this["A"] == (object)A &&
					R != null && (object)this["R"] == (object)R &&
					G != null && (object)this["G"] == (object)G &&
					B != null && (object)this["B"] == (object)B;
			}
		}

		public override void Initialize(int width, int height)
		{
			// The base method validates width and height, so alpha is created only when the sizes
			// are valid.
			base.Initialize(width, height);

			this["A"] = A = new Matrix8(width, height);
		}

        /// <summary>
        /// Erstellt eine textuelle Repräsentation des Bildes.
        /// </summary>
        /// <returns>Eine textuelle Beschreibung des Bildes.</returns>
		public override string ToString()
		{
			if (A == null || R == null || G == null || B == null)
				return "8Bit ARGB-Bild (leer)";

			return string.Format("8Bit ARGB-Bild {0}x{1}", R.Width, R.Height);
		}

        /// <summary>
        /// Erstellt ein System.Drawing.Bitmap aus dem ARGB-Bild.
        /// </summary>
        /// <returns>Ein Bitmap mit den Farben des Bildes.</returns>
		public unsafe new Bitmap ToBitmap()
		{
			// Size is taken from the alpha channel, so the colour channels must be at least this
			// large.
			int width = this["A"].Width;
			int height = this["A"].Height;

			byte[,] aData = A;
			byte[,] rData = R;
			byte[,] gData = this["G"];
			byte[,] bData = this["B"];

			Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			BitmapData bdata = new BitmapData();
			result.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb, bdata);

			try
			{
				byte* pixel = (byte*)bdata.Scan0;
				int stride = 0;
				for (int y = 0; y < height; y++)
				{
					// Advances by the locked stride rather than by 4 * width, so any row padding
					// is respected.
					int xOffset = stride;
					for (int x = 0; x < width; x++)
					{
						pixel[xOffset++] = bData[x, y];
						pixel[xOffset++] = gData[x, y];
						pixel[xOffset++] = rData[x, y];
						pixel[xOffset++] = aData[x, y];
					}

					stride += bdata.Stride;
				}
			}
			finally
			{
				result.UnlockBits(bdata);
			}

			return result;
		}

		#endregion RGBImage Overrides

		/// <summary>
		/// Die Matrix für den Alpha-Kanal.
		/// </summary>
		public Matrix8 A { get; protected set; }
	}
}
