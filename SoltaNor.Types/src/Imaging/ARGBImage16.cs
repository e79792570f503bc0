/*
 * Extends the 16-bit RGB image with an alpha channel. The alpha matrix is held both in the A
 * property and under the key "A" in the inherited name-to-matrix store, so every constructor and
 * Initialize must set both. Pixels are converted to and from 32-bit ARGB GDI+ bitmaps, keeping
 * only the high byte of each 16-bit sample. The pixel indexer inherited from the base class reads
 * and writes only R, G and B.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Repräsentiert ein RGBA-Bild. Es stehen Eigenschaften zur Verfügung, um auf die einzelnen Kanäle zuzugreifen, und auch indexer haben einen wohl definierten Wertebereich. Die einzelnen Kanäle haben 16 bit.
    /// </summary>
    [Serializable]
    public class ARGBImage16 : RGBImage16
    {
        #region ctor

        /// <summary>
        /// The base constructor creates R, G and B filled with defValue; alpha gets its own matrix
        /// of the same size and fill value.
        /// </summary>
        public ARGBImage16(int width, int height, ushort defValue) : base(width, height, defValue)
        {
            this["A"] = A = new Matrix<ushort>(width, height, defValue);
        }

        /// <summary>
        /// The base constructor already throws for a null r, g or b before this body runs; here a
        /// is checked, and then all four sizes must equal a's size.
        /// </summary>
        public ARGBImage16(Matrix<ushort> a, Matrix<ushort> r, Matrix<ushort> g, Matrix<ushort> b) : base(r, g, b)
        {
            if (a == null)
                throw new ArgumentNullException("a");

            var width = a.Width;
            var height = a.Height;

            if (width != r.Width || height != r.Height
                || width != g.Width || height != g.Height
                || width != b.Width || height != b.Height)
                throw new ArgumentException();

            this["A"] = A = a;
        }

        /// <summary>
        /// Uses the parameterless base constructor, so the store starts empty and the four channels
        /// are added only after every pixel has been read.
        /// </summary>
        public unsafe ARGBImage16(Bitmap bitmap)
        {
            var width = bitmap.Width;
            var height = bitmap.Height;

            var a = new Matrix<ushort>(width, height, 0);
            var r = new Matrix<ushort>(width, height, 0);
            var g = new Matrix<ushort>(width, height, 0);
            var b = new Matrix<ushort>(width, height, 0);

            var aMap = (ushort[,]) a;
            var rMap = (ushort[,]) r;
            var gMap = (ushort[,]) g;
            var bMap = (ushort[,]) b;


            BitmapData data = new BitmapData();

            // LockBits converts the bitmap from its own format into 32-bit ARGB, so the loops can
            // assume four bytes per pixel.
            bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly,
                            PixelFormat.Format32bppArgb, data);
            try
            {
                var ptr = (byte*) data.Scan0;
                var k = 0;

                // Each row starts at offset k, which advances by Stride rather than by width times
                // four, because locked rows may be longer than their pixel bytes.
                for (int y = 0; y < height; y++)
                {
                    var i = k;
                    // Shifting each byte into the high half maps 255 to 65280, not 65535, and 128
                    // to 32768; the low byte stays zero.
                    for (int x = 0; x < width; x++)
                    {
                        // Note: Besonderheit des 32bit-Formats: BGRA statt ARGB
                        bMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                        gMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                        rMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                        aMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                    }
                    k += data.Stride;
                }
            }
            finally
            {
                // Unlocking in finally releases the bitmap even when reading throws.
                bitmap.UnlockBits(data);
            }


            this["A"] = A = a;
            this["R"] = R = r;
            this["G"] = G = g;
            this["B"] = B = b;
        }

        #endregion


        #region Base

        /// <summary>
        /// True only when each channel property is non-null and the store still holds that same
        /// matrix under its key. Replacing a store entry through the string indexer alone makes it
        /// false.
        /// </summary>
        public override bool IsInitialized
        {
            get
            {
                return A != null && this["A"] == A && R != null && this["R"] == R && G != null && this["G"] == G &&
                       B != null && this["B"] == B;
            }
        }

        /// <summary>
        /// The base call creates R, G and B; alpha is then created with the same width and height.
        /// </summary>
        public override void Initialize(int width, int height)
        {
            base.Initialize(width, height);
            this["A"] = A = new Matrix<ushort>(width, height);
        }


        public override string ToString()
        {
            if (A == null || R == null || G == null || B == null)
                return "16Bit ARGB-Bild (leer)";

            return string.Format("16Bit ARGB-Bild {0}x{1}", R.Width, R.Height);
        }

        #endregion

        #region Operationen auf Bildern

        /// <summary>
        /// Reads all four channels from the store, not from the properties, and takes the size from
        /// "A". Shifting right by 8 keeps the high byte: 65535 becomes 255 and 300 becomes 1. A
        /// bitmap loaded by the constructor above therefore writes back the same bytes.
        /// </summary>
        public unsafe Bitmap ToBitmap()
        {
            var width = this["A"].Width;
            var height = this["A"].Height;

            var aMap = (ushort[,]) this["A"];
            var rMap = (ushort[,]) this["R"];
            var gMap = (ushort[,]) this["G"];
            var bMap = (ushort[,]) this["B"];

            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var data = new BitmapData();
            bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb,
                            data);
            try
            {
                var ptr = (byte*) data.Scan0;

                var k = 0;

                for (int y = 0; y < height; y++)
                {
                    var i = k;
                    for (int x = 0; x < width; x++)
                    {
                        // Note: Besonderheit des 32bit-Formats: BGRA statt ARGB
                        ptr[i] = (byte) (bMap[x, y] >> 8);
                        i++;
                        ptr[i] = (byte) (gMap[x, y] >> 8);
                        i++;
                        ptr[i] = (byte) (rMap[x, y] >> 8);
                        i++;
                        ptr[i] = (byte) (aMap[x, y] >> 8);
                        i++;
                    }
                    k += data.Stride;
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }

            return bitmap;
        }

        #endregion

        /// <summary>
        /// Alpha channel; only this class and subclasses can replace it.
        /// </summary>
        public Matrix<ushort> A { get; protected set; }
    }
}
