/*
 * Keeps the same two-place layout as the 16-bit RGB image, with channel properties plus "R", "G"
 * and "B" entries in the Tupel store, but holds float samples as they are. The pixel indexer
 * passes values through without scaling or clamping, so any range can be stored. ToBitmap alone
 * clamps to 0–1 when writing 24-bit GDI+ data. No constructor loads a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Repräsentiert ein RGB-Bild. Es stehen Eigenschaften zur Verfügung, um auf die einzelnen Kanäle zuzugreifen, und auch indexer haben einen wohl definierten Wertebereich. Die einzelnen Kanäle haben 32 bit.
    /// </summary>
    [Serializable]
    public class RGBImage32 : Tupel<Matrix<float>>, IRGBImage
    {
        /// <summary>
        /// Leaves the channels null and the store empty, so Width and Height are 0 and
        /// IsInitialized is false until Initialize runs.
        /// </summary>
        public RGBImage32() : base()
        {
        }

        /// <summary>
        /// Each channel gets its own matrix filled with defValue; the properties are then read back
        /// from the store.
        /// </summary>
        public RGBImage32(int width, int heigth, float defValue)
            : base(new KeyValuePair<string, Matrix<float>>("R", new Matrix<float>(width, heigth, defValue)),
                   new KeyValuePair<string, Matrix<float>>("G", new Matrix<float>(width, heigth, defValue)),
                   new KeyValuePair<string, Matrix<float>>("B", new Matrix<float>(width, heigth, defValue)))
        {
            R = this["R"];
            G = this["G"];
            B = this["B"];
        }

        /// <summary>
        /// The base constructor stores the matrices first. The checks then throw for a null
        /// channel, or with an ArgumentException when g or b differs in size from r.
        /// </summary>
        public RGBImage32(Matrix<float> r, Matrix<float> g, Matrix<float> b) : base(
            new KeyValuePair<string, Matrix<float>>("R", r), new KeyValuePair<string, Matrix<float>>("G", g),
            new KeyValuePair<string, Matrix<float>>("B", b))
        {
            if (r == null)
                throw new ArgumentNullException("r");
            if (g == null)
                throw new ArgumentNullException("g");
            if (b == null)
                throw new ArgumentNullException("b");
            var width = r.Width;
            var height = r.Height;

            if (width != g.Width || height != g.Height || width != b.Width || height != b.Height)
                throw new ArgumentException();

            R = this["R"];
            G = this["G"];
            B = this["B"];
        }

        /// <summary>
        /// Compares each property with the store entry under its key, so a channel swapped through
        /// the string indexer alone makes this false.
        /// </summary>
        public virtual bool IsInitialized
        {
            get { return R != null && this["R"] == R && G != null && this["G"] == G && B != null && this["B"] == B; }
        }

        /// <summary>
        /// Zero sizes pass and only negative ones throw; the old matrices are replaced, not
        /// resized.
        /// </summary>
        public virtual void Initialize(int width, int height)
        {
            if (width < 0)
                throw new ArgumentException("width");
            if (height < 0)
                throw new ArgumentException("height");

            this["R"] = R = new Matrix<float>(width, height);
            this["G"] = G = new Matrix<float>(width, height);
            this["B"] = B = new Matrix<float>(width, height);
        }


        public override string ToString()
        {
            if (R == null || G == null || B == null)
                return "32Bit RGB-Bild (leer)";

            return string.Format("32Bit RGB-Bild {0}x{1}", R.Width, R.Height);
        }

        /// <summary>
        /// Reads R.Width first, so all three channels must exist. Each sample is clamped to 0–1,
        /// scaled by 255 and truncated: 0.5 gives 127, 1.0 and 1.3 give 255, and −0.2 gives 0.
        /// </summary>
        public unsafe Bitmap ToBitmap()
        {
            var width = R.Width;
            var height = R.Height;

            var rMap = (float[,]) R;
            var gMap = (float[,]) G;
            var bMap = (float[,]) B;
            
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = new BitmapData();
            bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb,
                            data);
            try
            {
                var ptr = (byte*) data.Scan0;
                var k = 0;
                
                // Rows advance by Stride because locked 24-bit rows can carry padding beyond width
                // × 3 bytes.
                for (int y = 0; y < height; y++)
                {
                    var i = k;
                    for (int x = 0; x < width; x++)
                    {
                        // Note: Besonderheit des 24bit-Formats: BGR statt RGB
                        ptr[i] = (byte)((Math.Min(1, Math.Max(0, bMap[x, y]))) * 255f);
                        i++;
                        ptr[i] = (byte)((Math.Min(1, Math.Max(0, gMap[x, y]))) * 255f); 
                        i++;
                        ptr[i] = (byte)((Math.Min(1, Math.Max(0, rMap[x, y]))) * 255f);
                        i++;
                    }
                    k += data.Stride;
                }
            }
            finally
            {
                // Unlocking in finally releases the new bitmap even when writing throws.
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }

        /// <summary>
        /// Die Farbwerte der einzelnen Kanäle haben einen Wertebereich von 0 bis 1f. Wenn man auf die Werte über einen Indexer zugreift, so hat der korrespondiernde Farbwert ebenfalls einen Wertebereich von 0 bis 1f.
        /// </summary>
        /// <param name="x">x-Wert (0-basiert)</param>
        /// <param name="y">y-Wert (0-basiert)</param>
        /// <returns>Gibt den Farbwert für den Pixel (x / y) zurück</returns>
        public ColorValue_RGB this[int x, int y]
        {
            // No scaling is applied here; unlike the 16-bit image, a stored 1.5 reads back as 1.5.
            get { return new ColorValue_RGB(R[x, y], G[x, y], B[x, y]); }
            set
            {
                R[x, y] = value.R;
                G[x, y] = value.G;
                B[x, y] = value.B;
            }
        }

        public Matrix<float> R { get; protected set; }
        public Matrix<float> G { get; protected set; }
        public Matrix<float> B { get; protected set; }
        /// <summary>
        /// Taken from R only, and 0 while R is null; the constructors ensure that G and B have the
        /// same size.
        /// </summary>
        public int Width { get { return R == null ? 0 : R.Width; } }
        public int Height { get { return R == null ? 0 : R.Height; } }
    }
}
