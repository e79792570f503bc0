using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace de.torriren.controls
{
    /// <summary>
    /// Turns a float matrix into an 8-bit indexed bitmap. The palette comes from the colour source.
    /// The class also keeps a 1000-bin histogram of the data.
    /// </summary>
    class MatrixImage
    {
        private const int HIST_SIZE = 1000;

        private readonly Object buildLock = new Object();
        private readonly int[] histogram = new int[HIST_SIZE];
        private byte[] buffer;

        private static readonly IColorSource defColorSource;

        /// <summary>
        /// The default scale is used whenever no colour source is set.
        /// </summary>
        static MatrixImage()
        {
            FadeColorSource grayColorScale = new FadeColorSource(256);
            grayColorScale.SetBasePoints(new[]
                {
                    new ColorBasePoint(0, 0, 0, 0, 1f),
                    new ColorBasePoint(1 / 1.0f, 1, 1, 1, 1f),
                });
            defColorSource = grayColorScale;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MatrixImage"/> class.
        /// </summary>
        public MatrixImage()
        {
            // LowLimit and HighLimit are fractions of the data range, so 0 and 1 map the full
            // minimum-to-maximum range.
            SetLimits(0, 1);
            BuildColorPalette();
        }

        /// <summary>
        /// Gets the minimum data value in the the data matrix.
        /// </summary>
        /// <value>The minimum value.</value>
        public float Minimum { get; private set; }

        /// <summary>
        /// Gets the maximum data value in the the data matrix.
        /// </summary>
        /// <value>The maximum value.</value>
        public float Maximum { get; private set; }

        /// <summary>
        /// Gets or sets the width of the image's physical extent in mm.
        /// </summary>
        public float PhysicalWidth { get; set; }

        /// <summary>
        /// Gets or sets the height of the image's physical extend in mm.
        /// </summary>
        public float PhysicalHeight { get; set; }

        /// <summary>
        /// Gets or sets the data scale.
        /// The data is expected to be in the linear range from 0 to DataScale.
        /// If the data has an other range it is linearly scaled to match the 
        /// described range.
        /// </summary>
        public float DataScale { get; set; }
        
        /// <summary>
        /// The data matrix, that represents the image.
        /// </summary>
        private ArrayAccessor2D<float> data;

        /// <summary>
        /// Gets or sets the data matrix, that represents the image.
        /// The width and height of the image are significant and are given by
        /// the width and height of the matrix in pixel.
        /// </summary>
        public ArrayAccessor2D<float> Data
        {
            get { return data; }
            set
            {
                data = value;
                BuildImage();
            }
        }

        /// <summary>
        /// Sets the size, the image will take, when it is printed
        /// by dpi device in millimeters.
        /// </summary>
        /// <param name="width">The width of the image in millimeters.</param>
        /// <param name="height">The height of the image in millimeters.</param>
        public void SetPhysicalSizeAndUpdate(float width, float height, float dataScale)
        {
            PhysicalWidth = width;
            PhysicalHeight = height;
            DataScale = dataScale;
            BuildImage();
        }

        /// <summary>
        /// The color source, the provides the colors for the image.
        /// </summary>
        private volatile IColorSource colorSource;
        /// <summary>
        /// Gets or sets the color source, the provides the colors for the image.
        /// </summary>
        public IColorSource ColorSource
        {
            get
            {
                return colorSource ?? defColorSource;
            }
            set
            {
                colorSource = value;
                BuildColorPalette();
            }
        }

        /// <summary>
        /// The high limit value.
        /// This value is set as upper limit for the color mapping.
        /// </summary>
        private volatile float highLimit;
        /// <summary>
        /// Gets the high limit value.
        /// This value is set as upper limit for the color mapping.
        /// </summary>
        public float HighLimit { get { return highLimit; } }

        /// <summary>
        /// The low limit value.
        /// This value is set as lower limit for the color mapping.
        /// </summary>
        private volatile float lowLimit;
        /// <summary>
        /// Gets the low limit value.
        /// This value is set as lower limit for the color mapping.
        /// </summary>
        public float LowLimit { get { return lowLimit; } }

        /// <summary>
        /// Sets the high and low limits to a new values.
        /// </summary>
        /// <param name="newLowLimit">
        /// The new low limit value.
        /// This value is set as lower limit for the color mapping.
        /// </param>
        /// <param name="newHighLimit">
        /// The new high limit value.
        /// This value is set as upper limit for the color mapping.
        /// </param>
        public void SetLimits(float newLowLimit, float newHighLimit)
        {
            // float.Epsilon is the smallest positive float, so in practice only identical values
            // skip the rebuild.
            if (Math.Abs(lowLimit - newLowLimit) < float.Epsilon &&
                Math.Abs(highLimit - newHighLimit) < float.Epsilon) return;
            lowLimit = newLowLimit;
            highLimit = newHighLimit;
            BuildImage();
        }

        /// <summary>
        /// Gets the image that represents the datamtatrix.
        /// </summary>
        public Bitmap Image { get; private set; }

        /// <summary>
        /// Builds the image by evaluating the data matrix and it's accociated parameter.
        /// </summary>
        private void BuildImage()
        {
            if (data == null)
            {
                lock (buildLock)
                {
                    Image = null;
                }
                return;
            }

            // Read variables
            int w = data.Columns;
            int h = data.Rows;

            // BuildHistogram overwrites Minimum and Maximum with the histogram's own bounds, so
            // those values are the ones the mapping uses.
            Limits limits = DataHelper.Limits(data.Raw);
            Minimum = limits.Low;
            Maximum = limits.High;
            BuildHistogram();

            // Read parameter
            float l = Minimum + (Maximum - Minimum) * LowLimit;   // lower limit value
            float u = Minimum + (Maximum - Minimum) * HighLimit;  // upper limit value
            float vs = u != l ? 0xff / (u - l) : float.MaxValue;  // value scaling

            // Build the image
            lock (buildLock)
            {
                Bitmap bmp = new Bitmap(w, h, PixelFormat.Format8bppIndexed);
                if (PhysicalWidth > 0 && PhysicalHeight > 0)
                    bmp.SetResolution(25.4f / (PhysicalWidth / w), 25.4f / (PhysicalHeight / h));
                BitmapData bits = bmp.LockBits(new Rectangle(0, 0, w, h),
                                               ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                // Stride can be larger than w because GDI+ pads each row, so every row is
                // addressed by Stride.
                int size = bits.Stride * h;
                if (buffer == null || buffer.Length != size) buffer = new byte[size];
                Getter2<float> dataReader = data.Reader;
                // Each iteration writes only its own scanline, so rows can be filled in parallel.
                Parallel.For(0, h, y =>
                    {
                        IntPtr scanline = bits.Scan0 + bits.Stride * y;
                        for (int x = 0; x < w; x++)
                        {
                            // Matrix row h-1-y goes to image row y, which puts matrix row 0 at the
                            // bottom of the image. Values below l clamp to 0 and values above u
                            // clamp to 255. With the example above, 65 gives (65-30)*3.64 ≈ 127.5,
                            // and the cast truncates that to 127.
                            Marshal.WriteByte(scanline, (byte) Math.Max(0, Math.Min(0xff, (dataReader(h - 1 - y, x) - l)*vs)));
                            scanline += 1;
                        }
                    });
                bmp.UnlockBits(bits);
                // Bitmap.Palette returns a copy, so the prepared palette has to be assigned as a
                // whole.
                bmp.Palette = colorPalette;
                Image = bmp;
            }
        }

        /// <summary>
        /// The color palette as a local buffer.
        /// </summary>
        private ColorPalette colorPalette;
        /// <summary>
        /// Read the colors from the color source and builds a color palette,
        /// that represent the current color source.
        /// </summary>
        private void BuildColorPalette()
        {
            // ColorPalette has no public constructor, so a throwaway 8bpp bitmap supplies a
            // 256-entry palette.
            Bitmap bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            colorPalette = bmp.Palette;
            bmp.Dispose();

            Color[] colors = colorPalette.Entries;
            int length = colors.Length;
            // The colour source is adapted to the palette's index range, so entry i gets
            // GetColor(i).
            IColorSource cs = (colorSource ?? defColorSource).AdaptMinMax(0, length);
            for (int i = 0; i < length; i++)
                colors[i] = cs.GetColor(i);
            // Changing the colour source recolours the current image without rebuilding its
            // pixels.
            if (Image != null) Image.Palette = colorPalette;
        }

        private void BuildHistogram()
        {
            // The same array is refilled in place, so references obtained through Histogram see
            // each rebuild.
            for (int i = 0; i < histogram.Length; i++) histogram[i] = 0;
            if (data != null)
            {
                IntegerHistogram h = DataHelper.IntegerHistogram(HIST_SIZE, data.Raw);
                h.Numbers.CopyTo(histogram, 0);
                Minimum = h.Minimum;
                Maximum = h.Maximum;
            }
            else
            {
                Minimum = 0;
                Maximum = 1;
            }
        }

        /// <summary>
        /// Returns the live array, not a copy, and it changes whenever the image is rebuilt.
        /// </summary>
        public int[] Histogram
        {
            get { return histogram; }
        }
    }
}
