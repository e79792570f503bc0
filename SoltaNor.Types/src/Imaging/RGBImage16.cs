/*
 * Holds an RGB image as three 16-bit matrices, kept both as R, G and B properties and under the
 * keys "R", "G" and "B" in the inherited Tupel store. This lets the image travel as one object
 * while each channel stays directly reachable. The constructors fill both places together, and
 * Initialize does so for an image made empty. The pixel indexer exposes samples as floats from 0
 * to 1, while Bitmap conversion goes through 24-bit GDI+ data using only the high byte of each
 * sample.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using SoltaNor.Types.Base;

namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Repräsentiert ein RGB-Bild. Es stehen Eigenschaften zur Verfügung, um auf die einzelnen Kanäle zuzugreifen, und auch indexer haben einen wohl definierten Wertebereich. Die einzelnen Kanäle haben 16 bit.
    /// </summary>
    [Serializable]
    public class RGBImage16 : Tupel<Matrix<ushort>>, IRGBImage
    {
        #region ctor

        /// <summary>
        /// Leaves R, G and B null and the store empty: Width and Height report 0 and IsInitialized
        /// is false until Initialize runs.
        /// </summary>
        public RGBImage16() : base()
        {
        }

        /// <summary>
        /// Each channel gets its own matrix filled with defValue. The properties are then read back
        /// from the store, so both refer to the same matrices.
        /// </summary>
        public RGBImage16(int width, int height, ushort defValue)
            : base(new KeyValuePair<string, Matrix<ushort>>("R", new Matrix<ushort>(width, height, defValue)),
                   new KeyValuePair<string, Matrix<ushort>>("G", new Matrix<ushort>(width, height, defValue)),
                   new KeyValuePair<string, Matrix<ushort>>("B", new Matrix<ushort>(width, height, defValue)))
        {
            R = this["R"];
            G = this["G"];
            B = this["B"];
        }

        /// <summary>
        /// The base constructor stores the matrices first; the checks then reject any null channel,
        /// and any size that differs from r's, with an ArgumentException.
        /// </summary>
        public RGBImage16(Matrix<ushort> r, Matrix<ushort> g, Matrix<ushort> b) : base(
            new KeyValuePair<string, Matrix<ushort>>("R", r), new KeyValuePair<string, Matrix<ushort>>("G", g),
            new KeyValuePair<string, Matrix<ushort>>("B", b))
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

        public unsafe RGBImage16(Bitmap bitmap) : base()
        {
            // Checked before Width is read, so a null bitmap gives ArgumentNullException rather
            // than a failure inside GDI+.
            if (bitmap == null)
                throw new ArgumentNullException("bitmap");

            var width = bitmap.Width;
            var height = bitmap.Height;

            var r = new Matrix<ushort>(width, height, 0);
            var g = new Matrix<ushort>(width, height, 0);
            var b = new Matrix<ushort>(width, height, 0);

            var rMap = (ushort[,]) r;
            var gMap = (ushort[,]) g;
            var bMap = (ushort[,]) b;

            BitmapData data = new BitmapData();

            // Requesting Format24bppRgb makes GDI+ convert any source format to three bytes per
            // pixel; alpha in the source is dropped.
            bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb,
                            data);
            try
            {
                var ptr = (byte*) data.Scan0;
                var k = 0;

                // Rows are stepped by Stride because locked rows can be padded: at width 3 a row
                // needs 9 bytes, but Stride may be 12.
                for (int y = 0; y < height; y++)
                {
                    var i = k;
                    // Each byte is shifted into the high half of the sample: 128 becomes 32768 and
                    // 255 becomes 65280.
                    for (int x = 0; x < width; x++)
                    {
                        // Note: Besonderheit des 24bit-Formats: BGR statt RGB
                        bMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                        gMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                        rMap[x, y] = (ushort) (ptr[i] << 8);
                        i++;
                    }
                    k += data.Stride;
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }


            this["R"] = R = r;
            this["G"] = G = g;
            this["B"] = B = b;
        }

        #endregion


        #region Base

        /// <summary>
        /// True only when each property is non-null and the store still holds that same matrix
        /// under its key. Replacing a channel through the string indexer alone makes it false.
        /// </summary>
        public virtual bool IsInitialized
        {
            get { return R != null && this["R"] == R && G != null && this["G"] == G && B != null && this["B"] == B; }
        }

        /// <summary>
        /// Width and height of zero are accepted; only negative values throw. Existing channels are
        /// replaced by new matrices, not resized.
        /// </summary>
        public virtual void Initialize(int width, int height)
        {
            if (width < 0)
                throw new ArgumentException("width");
            if (height < 0)
                throw new ArgumentException("height");

            this["R"] = R = new Matrix<ushort>(width, height);
            this["G"] = G = new Matrix<ushort>(width, height);
            this["B"] = B = new Matrix<ushort>(width, height);
        }


        public override string ToString()
        {
            if (R == null || G == null || B == null)
                return "16Bit RGB-Bild (leer)";

            return string.Format("16Bit RGB-Bild {0}x{1}", R.Width, R.Height);
        }

        #endregion

        #region Bild-Operationen

        /// <summary>
        /// Reads R.Width first, so it needs all three channels set. Shifting right by 8 keeps the
        /// high byte: 65535 becomes 255 and 32767 becomes 127. Pixels loaded by the Bitmap
        /// constructor write back the same bytes.
        /// </summary>
        public unsafe Bitmap ToBitmap()
        {
            var width = R.Width;
            var height = R.Height;

            var rMap = (ushort[,]) R;
            var gMap = (ushort[,]) G;
            var bMap = (ushort[,]) B;

            // Rows are written at Stride offsets, the same as in the loading constructor, so any
            // padding bytes are skipped.
            var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            var data = new BitmapData();
            bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb,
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
                        // Note: Besonderheit des 24bit-Formats: BGR statt RGB
                        ptr[i] = (byte) (bMap[x, y] >> 8);
                        i++;
                        ptr[i] = (byte) (gMap[x, y] >> 8);
                        i++;
                        ptr[i] = (byte) (rMap[x, y] >> 8);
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

        public Matrix<ushort> R { get; protected set; }
        public Matrix<ushort> G { get; protected set; }
        public Matrix<ushort> B { get; protected set; }
        /// <summary>
        /// Size is taken from R alone and is 0 while R is null; G and B are assumed to match, as
        /// the constructors enforce.
        /// </summary>
        public int Width { get { return R == null ? 0 : R.Width; } }
        public int Height { get { return R == null ? 0 : R.Height; } }

        /// <summary>
        /// Die Farbwerte der einzelnen Kanäle haben einen Wertebereich von 0 bis 65535. Wenn man auf die Werte über einen Indexer zugreift, so hat der korrespondiernde Farbwert einen Wertebereich von 0 bis 1f.
        /// </summary>
        /// <param name="x">x-Wert (0-basiert)</param>
        /// <param name="y">y-Wert (0-basiert)</param>
        /// <returns>Gibt den Farbwert für den Pixel (x / y) zurück</returns>
        public ColorValue_RGB this[int x, int y]
        {
            get
            {
                // Scales each sample into 0–1: 65535 gives 1.0 and 32768 gives about 0.5.
                return new ColorValue_RGB(R[x, y]*INV_COLOR_VALUE_FACTOR, G[x, y]*INV_COLOR_VALUE_FACTOR,
                                          B[x, y]*INV_COLOR_VALUE_FACTOR);
            }
            set
            {
                // Each value is scaled by 65535, clamped to 0–65535 and truncated by the cast. So
                // 0.5 gives 32767, 1.2 gives 65535 and −0.3 gives 0.
                R[x, y] = (ushort) Math.Min(COLOR_VALUE_FACTOR, Math.Max(0, value.R*COLOR_VALUE_FACTOR));
                G[x, y] = (ushort) Math.Min(COLOR_VALUE_FACTOR, Math.Max(0, value.G*COLOR_VALUE_FACTOR));
                B[x, y] = (ushort) Math.Min(COLOR_VALUE_FACTOR, Math.Max(0, value.B*COLOR_VALUE_FACTOR));
            }
        }


        /// <summary>
        /// The largest ushort, stored as a float so the indexer arithmetic stays in float.
        /// </summary>
        public const float COLOR_VALUE_FACTOR = 65535.0f;
        public const float INV_COLOR_VALUE_FACTOR = (1.0f / COLOR_VALUE_FACTOR);
    }
}
