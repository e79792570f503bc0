using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;

using SoltaNor.Types.Base;

using Matrix8 = SoltaNor.Types.Base.Matrix<byte>;

namespace SoltaNor.Types.Imaging
{
	/// <summary>
	/// Stellt ein RGB-Bild dar, einen zusammengesetzten Typ aus 3 Matrices.
	/// </summary>
	[Serializable]
    public class RGBImage : Tupel<Matrix8>, IRGBImage
	{
		/// <summary>
		/// Maps byte channel values to the 0..1 float range of ColorValue_RGB; for example 128 *
		/// INV_COLOR_VALUE_FACTOR is about 0.502.
		/// </summary>
		public const float COLOR_VALUE_FACTOR = 255.0f;

		public const float INV_COLOR_VALUE_FACTOR = 1.0f / COLOR_VALUE_FACTOR;

        /// <summary>
		/// Erstellt ein leeres RGB-Bild.
		/// </summary>
		public RGBImage()
			: base()
        {
        }

		/// <summary>
		/// Erstellt ein RGB-Bild aus rechteckigen Komponenten.
		/// </summary>
		/// <param name="width">Die Breite des Bildes.</param>
		/// <param name="height">Die Höhe des Bildes.</param>
		/// <param name="defValue">Der Standardwert für Pixel, die außerhalb des Bildes liegen.</param>
		public RGBImage(int width, int height, byte defValue)
			: base(new KeyValuePair<string, Matrix8>("R", new Matrix8(width, height, defValue)),
				new KeyValuePair<string, Matrix8>("G", new Matrix8(width, height, defValue)),
				new KeyValuePair<string, Matrix8>("B", new Matrix8(width, height, defValue)))
        {
			// Caches the channels that were stored by key; IsInitialized compares these properties
			// by reference with the keyed entries.
			R = this["R"];
			G = this["G"];
			B = this["B"];
		}

		/// <summary>
		/// Erstellt ein RGB-Bild.
		/// </summary>
		/// <param name="r">Die rote Komponente.</param>
		/// <param name="g">Die grüne Komponente.</param>
		/// <param name="b">Die blaue Komponente.</param>
		public RGBImage(Matrix8 r, Matrix8 g, Matrix8 b)
            : base(new KeyValuePair<string, Matrix8>("R", r),
                new KeyValuePair<string, Matrix8>("G", g),
                new KeyValuePair<string, Matrix8>("B", b))
        {
			// The checks run after the base constructor has already stored the arguments, so a
			// null channel is reported only once that storage has happened.
			if (r == null)
				throw new ArgumentNullException("r");

			if (g == null)
				throw new ArgumentNullException("g");

			if (b == null)
				throw new ArgumentNullException("b");

			int width = r.Width;
			int height = r.Height;
			// All three channels must have the same size, because Width and Height are read from R
			// alone.
			if (width != g.Width || height != g.Height ||
				width != b.Width || height != b.Height)
				throw new ArgumentException();

			R = this["R"];
			G = this["G"];
			B = this["B"];
        }

		/// <summary>
		/// Erstellt eine RGB-Bild aus einem Bitmap.
		/// </summary>
		/// <param name="bitmap">Das Bitmap, aus dem die RGB-Komponenten extrahiert werden sollen.</param>
		public unsafe RGBImage(Bitmap bitmap)
			: base()
		{
			if (bitmap == null)
				throw new ArgumentNullException("bitmap");

			// The channels are sized from the bitmap, so a 0x0 bitmap gives empty channels.
			int width = bitmap.Width;
			int height = bitmap.Height;

			Matrix8 r = new Matrix8(width, height, 0);
			Matrix8 g = new Matrix8(width, height, 0);
			Matrix8 b = new Matrix8(width, height, 0);

			byte[,] rData = r;
			byte[,] gData = g;
			byte[,] bData = b;

			BitmapData bdata = new BitmapData();
			// Locking as Format24bppRgb lets GDI+ convert any source format into 3 bytes per
			// pixel, stored in the order B, G, R.
			bitmap.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb, bdata);

			try
			{
				byte* pixel = (byte*)bdata.Scan0;
				int stride = 0;
				for (int y = 0; y < height; y++)
				{
					// Each row starts at a multiple of the locked stride, because a row may be
					// padded past 3 * width bytes.
					int xOffset = stride;
					for (int x = 0; x < width; x++)
					{
						bData[x, y] = pixel[xOffset++];
						gData[x, y] = pixel[xOffset++];
						rData[x, y] = pixel[xOffset++];
					}

					stride += bdata.Stride;
				}
			}
			finally
			{
				bitmap.UnlockBits(bdata);
			}

			// Each channel is stored both under its key and in its property so that IsInitialized
			// stays true.
			this["R"] = R = r;
			this["G"] = G = g;
			this["B"] = B = b;
		}

        #region IRGBImage Implementation

        /// <summary>
        /// Die rote Komponente.
        /// </summary>
        public Matrix8 R { get; protected set; }

        /// <summary>
        /// Die grüne Komponente.
        /// </summary>
        public Matrix8 G { get; protected set; }

        /// <summary>
        /// Die blaue Komponente.
        /// </summary>
        public Matrix8 B { get; protected set; }

        /// <summary>
        /// Die Breite des Bildes.
        /// </summary>
        public int Width
        {
            // Reports 0 before initialisation instead of throwing.
            get { return R == null ? 0 : R.Width; }
        }

        /// <summary>
        /// Die Höhe des Bildes.
        /// </summary>
        public int Height
        {
            get { return R == null ? 0 : R.Height; }
        }

        /// <summary>
        /// Besagt, ob die (Farb-)Komponenten im RGB-Bild existieren.
        /// </summary>
        public virtual bool IsInitialized
        {
            get
            {
				// True only when each property is non-null and is the same object that is stored
				// under its key, so replacing a keyed entry alone makes this false.
				return R != null && (object)this["R"] == (object)R &&
					G != null && (object)this["G"] == (object)G &&
					B != null && (object)this["B"] == (object)B;
            }
		}

		public virtual void Initialize(int width, int height)
		{
			if (width < 0)
				throw new ArgumentException("width");

			if (height < 0)
				throw new ArgumentException("height");

			// Replaces all three channels with new zero-filled matrices; any earlier channel
			// objects are no longer referenced by the image.
			this["R"] = R = new Matrix8(width, height);
			this["G"] = G = new Matrix8(width, height);
			this["B"] = B = new Matrix8(width, height);
		}

        /// <summary>
        /// Erstellt eine textuelle Repräsentation des Bildes.
        /// </summary>
        /// <returns>Eine textuelle Beschreibung des Bildes.</returns>
		public override string ToString()
		{
			if (R == null || G == null || B == null)
				return "8Bit RGB-Bild (leer)";

			return string.Format("8Bit RGB-Bild {0}x{1}", R.Width, R.Height);
		}

        /// <summary>
        /// Erstellt ein System.Drawing.Bitmap aus dem RGB-Bild.
        /// </summary>
        /// <returns>Ein Bitmap mit den Farben des Bildes.</returns>
		public unsafe Bitmap ToBitmap()
		{
			// Requires all channels to be present and of equal size; nothing here checks for null.
			int width = R.Width;
			int height = R.Height;

			byte[,] rData = R;
			byte[,] gData = G;
			byte[,] bData = B;

			Bitmap result = new Bitmap(width, height, PixelFormat.Format24bppRgb);
			BitmapData bdata = new BitmapData();
			result.LockBits(new Rectangle(0, 0, width, height),
				ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb, bdata);

			try
			{
				byte* pixel = (byte*)bdata.Scan0;
				int stride = 0;
				for (int y = 0; y < height; y++)
				{
					for (int x = 0; x < width; x++)
					{
						pixel[stride++] = bData[x, y];
						pixel[stride++] = gData[x, y];
						pixel[stride++] = rData[x, y];
					}

					// Pads the running offset up to the next multiple of 4, which is the usual
					// 24bpp row alignment; for example width 5 gives 15 bytes, padded to 16.
					if ((stride % 4) > 0)
						stride += 4 - stride % 4;
				}
			}
			finally
			{
				result.UnlockBits(bdata);
			}

			return result;
		}

		/// <summary>
		/// Die Farbwerte an einer Stelle im Bild.
		/// </summary>
		/// <param name="x">Die x-Position an der sich der Farbwert befinden soll.</param>
		/// <param name="y">Die y-Position an der sich der Farbwert befinden soll.</param>
		public ColorValue_RGB this[int x, int y]
		{
			// Reads go through the Matrix indexer, so coordinates outside the image return that
			// channel's default value.
			get { return new ColorValue_RGB(R[x, y] * INV_COLOR_VALUE_FACTOR, G[x, y] * INV_COLOR_VALUE_FACTOR, B[x, y] * INV_COLOR_VALUE_FACTOR); }
			set
			{
				// Clamps to 0..255 before truncating to a byte; for example 0.5 becomes 127.5 and
				// then 127, and -0.2 becomes 0.
				R[x, y] = (byte)Math.Min(COLOR_VALUE_FACTOR, Math.Max(0.0f, value.R * COLOR_VALUE_FACTOR));
				G[x, y] = (byte)Math.Min(COLOR_VALUE_FACTOR, Math.Max(0.0f, value.G * COLOR_VALUE_FACTOR));
				B[x, y] = (byte)Math.Min(COLOR_VALUE_FACTOR, Math.Max(0.0f, value.B * COLOR_VALUE_FACTOR));
			}
		}

		#endregion IRGBImage Implementation
 	}
}
