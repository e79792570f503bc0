using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

using DataTypes = SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.IO
{
    /// <summary>
    /// Node that reads and returns images contained in a TIFF file.
    /// The node can handle images of type 8-bit, 16-bit and 32-bit
    /// and can have 1, 3 or 4 color channels.
    /// </summary>
    [ResourceNodeInfo("Imaging_IO")]
    public class NTiffSource : VisualNode
    {
        /// <summary>
        /// Edge length in pixels of the square thumbnail, and the widest the painted image gets.
        /// </summary>
        private const int CLIENT_SIZE = 64;

        #region Ports and attributes
        private readonly InPort fileIP;

        private readonly OutPort argb8OP;
        private readonly OutPort rgb8OP;
        private readonly OutPort g8OP;

        private readonly OutPort argb16OP;
        private readonly OutPort rgb16OP;
        private readonly OutPort g16OP;

        private readonly OutPort argb32OP;
        private readonly OutPort rgb32OP;
        private readonly OutPort g32OP;

        private readonly OutPort widthOP;
        private readonly OutPort heightOP;

        /// <summary>
        /// Kept after each run so OnStore can persist the last path, even when loading failed.
        /// </summary>
        private System.IO.FileInfo file;

        /// <summary>
        /// Disposed and rebuilt on every Work run that has a visualization.
        /// </summary>
        private Bitmap thumb;

        private DataTypes.ARGBImage argb8;
        private DataTypes.RGBImage rgb8;
        private Matrix<byte> gray8;

        private DataTypes.ARGBImage16 argb16;
        private DataTypes.RGBImage16 rgb16;
        private Matrix<ushort> gray16;

        private DataTypes.ARGBImage32 argb32;
        private DataTypes.RGBImage32 rgb32;
        private Matrix<float> gray32;
        #endregion

        /// <summary>Constructor</summary>
        public NTiffSource()
            : base(true, false)
        {
            fileIP = new InPort(this, "file", new[] { typeof(System.IO.FileInfo) });

            argb8OP = new OutPort(this, "ARGB8", typeof(DataTypes.ARGBImage));
            rgb8OP = new OutPort(this, "RGB8", typeof(DataTypes.RGBImage));
            g8OP = new OutPort(this, "gray8", typeof(Matrix<byte>));

            argb16OP = new OutPort(this, "ARGB16", typeof(DataTypes.ARGBImage16));
            rgb16OP = new OutPort(this, "RGB16", typeof(DataTypes.RGBImage16));
            g16OP = new OutPort(this, "gray16", typeof(Matrix<ushort>));

            argb32OP = new OutPort(this, "ARGB32", typeof(DataTypes.ARGBImage32));
            rgb32OP = new OutPort(this, "RGB32", typeof(DataTypes.RGBImage32));
            g32OP = new OutPort(this, "gray32", typeof(Matrix<float>));

            widthOP = new OutPort(this, "width", typeof(int));
            heightOP = new OutPort(this, "height", typeof(int));
        }

        /// <summary>Visualization of the node</summary>
        /// <param name="nVis">Node visualization</param>
        protected override void InitVisualization(NodeVisualization nVis)
        {
            // Math.Max(64, 112) is always 112. PaintCustomArea centres the 64-pixel thumbnail in
            // this width.
            nVis.ClientWidth = Math.Max(CLIENT_SIZE, 112);
            nVis.ClientHeight = CLIENT_SIZE;

            fileIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));

            // Output positions are grouped by depth, 0–2, 10–12 and 20–22, with width and height
            // after them at 100 and 101.
            argb8OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            rgb8OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            g8OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));

            argb16OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 10));
            rgb16OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 11));
            g16OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 12));

            argb32OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 20));
            rgb32OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 21));
            g32OP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 22));

            widthOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 100));
            heightOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 101));
        }

        /// <summary>Method that will do the work</summary>
        /// <param name="ts">Set of arriving tokens</param>
        public override void Work(TokenSet ts)
        {
            var state = ts.MinTokenState;
            // Stream and index of the incoming set are passed unchanged to every output token.
            var str = ts.StreamOfSet;
            var idx = ts.IndexOfSet;

            // All results from the previous run are dropped first. A missing, unreadable or
            // unsupported file then leaves every image output unset instead of repeating the last
            // image.
            if (thumb != null)
            {
                lock (thumb)
                {
                    thumb.Dispose();
                    thumb = null;
                }
            }
            argb8 = null;
            rgb8 = null;
            gray8 = null;
            argb16 = null;
            rgb16 = null;
            gray16 = null;
            argb32 = null;
            rgb32 = null;
            gray32 = null;

            Token t = ts[fileIP];
            // An unknown file token ends the run without touching the outputs; the cleared
            // thumbnail makes the node paint its empty cross.
            if (t.State == TokenState.NotSet)
            {
                SafeRepaintCustomArea();
                return;
            }

            file = t.GetValue<System.IO.FileInfo>(null);
            if (file != null)
            {
                // The extension test ignores case, so ".TIF" and ".Tiff" load too. Any other
                // extension, or a file that does not exist, falls through with nothing loaded.
                if ((file.Extension.Equals(".tif", StringComparison.InvariantCultureIgnoreCase) ||
                     file.Extension.Equals(".tiff", StringComparison.InvariantCultureIgnoreCase)) &&
                    file.Exists)
                {
                    LoadTiff();
                }
            }

            if (gray8 != null)
            {
                argb8OP.UpdateToken(argb8, state, str, idx);
                rgb8OP.UpdateToken(rgb8, state, str, idx);
                g8OP.UpdateToken(gray8, state, str, idx);

                // The file has a single bits-per-sample value, so only one depth is filled per
                // load and at most one of these three blocks writes width and height.
                widthOP.UpdateToken(gray8.Width, state, str, idx);
                heightOP.UpdateToken(gray8.Height, state, str, idx);
            }
            else
            {
                argb8OP.UpdateTokenNotSet(str, idx);
                rgb8OP.UpdateTokenNotSet(str, idx);
                g8OP.UpdateTokenNotSet(str, idx);
            }

            if (gray16 != null)
            {
                argb16OP.UpdateToken(argb16, state, str, idx);
                rgb16OP.UpdateToken(rgb16, state, str, idx);
                g16OP.UpdateToken(gray16, state, str, idx);

                widthOP.UpdateToken(gray16.Width, state, str, idx);
                heightOP.UpdateToken(gray16.Height, state, str, idx);
            }
            else
            {
                argb16OP.UpdateTokenNotSet(str, idx);
                rgb16OP.UpdateTokenNotSet(str, idx);
                g16OP.UpdateTokenNotSet(str, idx);
            }

            if (gray32 != null)
            {
                argb32OP.UpdateToken(argb32, state, str, idx);
                rgb32OP.UpdateToken(rgb32, state, str, idx);
                g32OP.UpdateToken(gray32, state, str, idx);

                widthOP.UpdateToken(gray32.Width, state, str, idx);
                heightOP.UpdateToken(gray32.Height, state, str, idx);
            }
            else
            {
                argb32OP.UpdateTokenNotSet(str, idx);
                rgb32OP.UpdateTokenNotSet(str, idx);
                g32OP.UpdateTokenNotSet(str, idx);
            }

            // Width and height are only cleared when no depth produced an image. Each depth branch
            // sets its ARGB image together with its gray matrix, so this test agrees with the
            // three checks above.
            if (argb8 == null && argb16 == null && argb32 == null)
            {
                widthOP.UpdateTokenNotSet(str, idx);
                heightOP.UpdateTokenNotSet(str, idx);
            }

            // The thumbnail is only built when the node has a visualization, so runs without a
            // view skip that work.
            if (NodeVisualization != null)
            {
                GenerateThumbnail();
                SafeRepaintCustomArea();
            }
        }

        #region Private methods
        /// <summary>opens the tiff and extraxts the matrices</summary>
        private void LoadTiff()
        {
            // Tiff.Open returns null when the file cannot be opened as TIFF, and then nothing is
            // loaded.
            Tiff tiff = Tiff.Open(file.FullName, "r");
            if (tiff != null)
            {
                var photometricInterpretation = (Photometric)GetFirstIntValue(tiff, TiffTag.PHOTOMETRIC);
                var sampleFormat = (SampleFormat)GetFirstIntValue(tiff, TiffTag.SAMPLEFORMAT);
                int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
                int bitsPerSample = GetFirstIntValue(tiff, TiffTag.BITSPERSAMPLE);

                // RGB with exactly three samples is read as three channels, and any other RGB
                // sample count as four, the fourth being the extra sample. Every non-RGB
                // interpretation counts as one channel.
                int channels = photometricInterpretation == Photometric.RGB ? (samplesPerPixel == 3 ? 3 : 4) : 1;
                // bitsPerSample / 8 gives the byte width of one sample; 16 bits give 2. The layout
                // is checked once here, before any branch reads, so every reader below can rely on
                // a full scanline.
                if (!HasValidLayout(tiff, channels, bitsPerSample / 8))
                {
                    tiff.Dispose();
                    return;
                }

                // Only min-is-black gray and RGB are handled; any other photometric interpretation
                // leaves all matrices null.
                if (photometricInterpretation == Photometric.MINISBLACK) // only read first page
                {
                    if (bitsPerSample == 8 && sampleFormat == SampleFormat.UINT)
                    {
                        gray8 = ReadGrayImage8Bit(tiff, 0);
                        // The one gray matrix fills all three colour channels.
                        rgb8 = new RGBImage(gray8, gray8, gray8);
                        var tmp = new Matrix<byte>(rgb8.Width, rgb8.Height, 0);
                        // A gray file has no alpha, so an opaque alpha plane is built at the full
                        // value of the depth: 255 here, 65535 for 16 bit and 1.0 for float.
                        tmp.Fill(255);
                        argb8 = new ARGBImage(tmp, rgb8.R, rgb8.G, rgb8.B);
                    }
                    if (bitsPerSample == 16 && sampleFormat == SampleFormat.UINT)
                    {
                        gray16 = ReadGrayImage16Bit(tiff, 0);
                        rgb16 = new RGBImage16(gray16, gray16, gray16);
                        var tmp = new Matrix<ushort>(rgb16.Width, rgb16.Height, 0);
                        tmp.Fill(65535);
                        argb16 = new ARGBImage16(tmp, rgb16.R, rgb16.G, rgb16.B);
                    }
                    // 32-bit samples are only accepted as IEEE floats; 32-bit integer data matches
                    // no branch and yields no output.
                    if (bitsPerSample == 32 && sampleFormat == SampleFormat.IEEEFP)
                    {
                        gray32 = ReadGrayImage32Bit(tiff, 0);
                        rgb32 = new RGBImage32(gray32, gray32, gray32);
                        var tmp = new Matrix<float>(rgb32.Width, rgb32.Height, 0);
                        tmp.Fill(1);
                        argb32 = new ARGBImage32(tmp, rgb32.R, rgb32.G, rgb32.B);
                    }
                }
                else if (photometricInterpretation == Photometric.RGB)
                {
                    // Four or more samples fall to the alpha branch below, which uses the first
                    // four.
                    if (samplesPerPixel == 3)
                    {
                        if (bitsPerSample == 8 && sampleFormat == SampleFormat.UINT)
                        {
                            rgb8 = ReadRgbImage8Bit(tiff, 0);
                            // The green channel stands in for gray; no luminance weighting is
                            // applied.
                            gray8 = rgb8.G;
                            var tmp = new Matrix<byte>(rgb8.Width, rgb8.Height, 0);
                            tmp.Fill(255);
                            argb8 = new ARGBImage(tmp, rgb8.R, rgb8.G, rgb8.B);
                        }
                        if (bitsPerSample == 16 && sampleFormat == SampleFormat.UINT)
                        {
                            rgb16 = ReadRgbImage16Bit(tiff, 0);
                            gray16 = rgb16.G;
                            var tmp = new Matrix<ushort>(rgb16.Width, rgb16.Height, 0);
                            tmp.Fill(65535);
                            argb16 = new ARGBImage16(tmp, rgb16.R, rgb16.G, rgb16.B);
                        }
                        if (bitsPerSample == 32 && sampleFormat == SampleFormat.IEEEFP)
                        {
                            rgb32 = ReadRgbImage32Bit(tiff, 0);
                            gray32 = rgb32.G;
                            var tmp = new Matrix<float>(rgb32.Width, rgb32.Height, 0);
                            tmp.Fill(1);
                            argb32 = new ARGBImage32(tmp, rgb32.R, rgb32.G, rgb32.B);
                        }
                    }
                    else
                    { // last alpha channel is the extra sample
                        // Only the first value of the extra-samples field is inspected. Unless it
                        // marks alpha, associated or not, the four-channel branch produces no
                        // output at all.
                        var sampleInfo = (ExtraSample)GetFirstIntValue(tiff, TiffTag.EXTRASAMPLES);
                        if (sampleInfo == ExtraSample.UNASSALPHA || sampleInfo == ExtraSample.ASSOCALPHA)
                        {
                            if (bitsPerSample == 8 && sampleFormat == SampleFormat.UINT)
                            {
                                argb8 = ReadArgbImage8Bit(tiff, 0);
                                rgb8 = new RGBImage(argb8.R, argb8.G, argb8.B);
                                // As in the three-channel case, green serves as gray.
                                gray8 = rgb8.G;
                            }
                            if (bitsPerSample == 16 && sampleFormat == SampleFormat.UINT)
                            {
                                argb16 = ReadArgbImage16Bit(tiff, 0);
                                rgb16 = new RGBImage16(argb16.R, argb16.G, argb16.B);
                                gray16 = rgb16.G;
                            }
                            if (bitsPerSample == 32 && sampleFormat == SampleFormat.IEEEFP)
                            {
                                argb32 = ReadArgbImage32Bit(tiff, 0);
                                rgb32 = new RGBImage32(argb32.R, argb32.G, argb32.B);
                                gray32 = rgb32.G;
                            }
                        }
                    }
                }
                // Both the early return above and this line close the file before LoadTiff
                // returns.
                tiff.Dispose();
            }
        }

        /// <summary>generates a thumbnail</summary>
        private void GenerateThumbnail()
        {
            // Without any ARGB image there is no thumbnail, and PaintCustomArea draws the red
            // cross.
            if (argb8 == null && argb16 == null && argb32 == null)
            {
                thumb = null;
                return;
            }

            // 64 × 64 pixels × 4 bytes gives 16384 bytes. One row is 256 bytes, a multiple of 4,
            // so the locked bitmap has no row padding and the whole buffer can be copied in one
            // call.
            var data = new byte[CLIENT_SIZE * CLIENT_SIZE * 4];
            if (argb32 != null)
            {
                float dx = argb32.Width / (float)CLIENT_SIZE;
                float dy = argb32.Height / (float)CLIENT_SIZE;
                for (int x = 0; x < CLIENT_SIZE; x++)
                {
                    // Nearest-neighbour sampling takes source column floor(x * width / 64). For a
                    // 640-wide image dx is 10, so thumbnail column 63 reads column 630. Because x
                    // stays below 64, the index stays below the width. Images narrower than 64
                    // repeat pixels.
                    int sx = (int)(x * dx);
                    for (int y = 0; y < CLIENT_SIZE; y++)
                    {
                        int sy = (int)(y * dy);
                        int index = (y * CLIENT_SIZE + x) * 4;
                        // Bytes go in B, G, R, A order because that is the memory layout of
                        // Format32bppArgb on little-endian machines. Float samples are scaled by
                        // 255, so 1.0 becomes 255.
                        data[index + 0] = (byte)(argb32.B[sx, sy] * 255);
                        data[index + 1] = (byte)(argb32.G[sx, sy] * 255);
                        data[index + 2] = (byte)(argb32.R[sx, sy] * 255);
                        data[index + 3] = (byte)(argb32.A[sx, sy] * 255);
                    }
                }
            }

            // After a load at most one of the three depth images is non-null, so only one of these
            // blocks runs. If several were set, the last block here would win.
            if (argb16 != null)
            {
                float dx = argb16.Width / (float)CLIENT_SIZE;
                float dy = argb16.Height / (float)CLIENT_SIZE;
                for (int x = 0; x < CLIENT_SIZE; x++)
                {
                    int sx = (int)(x * dx);
                    for (int y = 0; y < CLIENT_SIZE; y++)
                    {
                        int sy = (int)(y * dy);
                        int index = (y * CLIENT_SIZE + x) * 4;
                        // Shifting right by 8 keeps the high byte, so 65535 becomes 255 and 300
                        // becomes 1.
                        data[index + 0] = (byte)(argb16.B[sx, sy] >> 8);
                        data[index + 1] = (byte)(argb16.G[sx, sy] >> 8);
                        data[index + 2] = (byte)(argb16.R[sx, sy] >> 8);
                        data[index + 3] = (byte)(argb16.A[sx, sy] >> 8);
                    }
                }
            }

            if (argb8 != null)
            {
                float dx = argb8.Width / (float)CLIENT_SIZE;
                float dy = argb8.Height / (float)CLIENT_SIZE;
                for (int x = 0; x < CLIENT_SIZE; x++)
                {
                    int sx = (int)(x * dx);
                    for (int y = 0; y < CLIENT_SIZE; y++)
                    {
                        int sy = (int)(y * dy);
                        int index = (y * CLIENT_SIZE + x) * 4;
                        data[index + 0] = argb8.B[sx, sy];
                        data[index + 1] = argb8.G[sx, sy];
                        data[index + 2] = argb8.R[sx, sy];
                        data[index + 3] = argb8.A[sx, sy];
                    }
                }
            }

            // The bitmap is published only when filled, so a paint never meets it locked.
            var bmp = thumb ?? new Bitmap(CLIENT_SIZE, CLIENT_SIZE, PixelFormat.Format32bppArgb);
            var bd = bmp.LockBits(new Rectangle(0, 0, CLIENT_SIZE, CLIENT_SIZE), ImageLockMode.WriteOnly,
                                    PixelFormat.Format32bppArgb);
            Marshal.Copy(data, 0, bd.Scan0, data.Length);
            bmp.UnlockBits(bd);
            thumb = bmp;
        }

        /// <summary>gets the integer value of the tiff field with the given tag at first position (default)</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="tag">tiff tag</param>
        /// <returns>integer value or default</returns>
        private static int GetFirstIntValue(Tiff tiff, TiffTag tag)
        {
            // GetFieldDefaulted falls back to the library's default when the tag is absent from
            // the file. Only the first element of the returned values is used.
            FieldValue[] fv = tiff.GetFieldDefaulted(tag);
            return fv[0].ToInt();
        }

        /// <summary>checks that the image dimensions and the scanline size fit the samples that will be read</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="channels">number of channels read per pixel</param>
        /// <param name="bytesPerSample">number of bytes per sample</param>
        /// <returns>true if every pixel of a scanline can be read</returns>
        private static bool HasValidLayout(Tiff tiff, int channels, int bytesPerSample)
        {
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            // A width or height of zero or less, or fewer samples per pixel than the channels the
            // readers pick out, rejects the file before any matrix is allocated.
            if (cols <= 0 || rows <= 0 || samplesPerPixel < channels)
                return false;
            // The product is taken in long so that a huge width times samples cannot wrap to a
            // small or negative int. Example: 100 columns, 4 samples and 2 bytes each need 800
            // bytes, and the scanline the library reports must be at least that long, or the
            // readers below would index past the buffer.
            // With separate planes a scanline holds one plane, which the RGB and ARGB readers read
            // plane by plane; the gray readers always step over all samples of a pixel.
            bool onePlane = channels > 1 && (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG) == PlanarConfig.SEPARATE;
            long required = (long)cols * (onePlane ? 1 : samplesPerPixel) * bytesPerSample;
            return required <= int.MaxValue && tiff.ScanlineSize() >= required;
        }

        /// <summary>reads a gray matrix with depth 8bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>8bit grayscale matrix</returns>
        private static Matrix<byte> ReadGrayImage8Bit(Tiff tiff, short directory)
        {
            // Directory 0 is the first image in the file; later pages are never read.
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);

            var image = new Matrix<byte>(cols, rows);

            // The buffer is sized from the library's scanline size. HasValidLayout has already
            // checked that size against cols * samplesPerPixel * bytes per sample.
            var scanline = new byte[tiff.ScanlineSize()];
            // Rows are requested in ascending order, which scanline access requires for compressed
            // strips.
            for (int r = 0; r < rows; r++)
            {
                tiff.ReadScanline(scanline, r, 0);
                Read8Bit(r, cols, samplesPerPixel, scanline, (byte[,])image);
            }

            return image;
        }

        /// <summary>reads a gray matrix with depth 16bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>16bit grayscale matrix</returns>
        private static Matrix<ushort> ReadGrayImage16Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);

            var image = new Matrix<ushort>(cols, rows);

            var scanline = new byte[tiff.ScanlineSize()];
            for (int r = 0; r < rows; r++)
            {
                tiff.ReadScanline(scanline, r, 0);
                Read16Bit(r, cols, samplesPerPixel, scanline, (ushort[,])image);
            }

            return image;
        }

        /// <summary>reads a gray matrix with depth floating point 32bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>32bit floating point grayscale matrix</returns>
        private static Matrix<float> ReadGrayImage32Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);

            var image = new Matrix<float>(cols, rows);

            var scanline = new byte[tiff.ScanlineSize()];
            for (int r = 0; r < rows; r++)
            {
                tiff.ReadScanline(scanline, r, 0);
                Read32Bit(r, cols, samplesPerPixel, scanline, (float[,])image);
            }

            return image;
        }

        /// <summary>reads an RGB image with depth 8bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>8bit rgb image</returns>
        private static RGBImage ReadRgbImage8Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var rgb = new RGBImage(cols, rows, 0);

            // With separate planes, the sample argument of ReadScanline selects the plane: 0 red,
            // 1 green, 2 blue. The same buffer is reused for every plane.
            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read8Bit(r, cols, 1, scanline, (byte[,])rgb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read8Bit(r, cols, 1, scanline, (byte[,])rgb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read8Bit(r, cols, 1, scanline, (byte[,])rgb.B);
                }
            }
            else
            { // RGB RGB RGB
                // In contiguous layout the sample argument is always 0, and one scanline carries
                // all channels of a row.
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    RgbRead8Bit(r, cols, samplesPerPixel, scanline, (byte[,])rgb.R, (byte[,])rgb.G, (byte[,])rgb.B);
                }
            }

            return rgb;
        }

        /// <summary>reads an RGB image with depth 16bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>16bit rgb image</returns>
        private static RGBImage16 ReadRgbImage16Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var rgb = new RGBImage16(cols, rows, 0);

            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])rgb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])rgb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])rgb.B);
                }
            }
            else
            { // RGB RGB RGB
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    RgbRead16Bit(r, cols, samplesPerPixel, scanline, (ushort[,])rgb.R, (ushort[,])rgb.G, (ushort[,])rgb.B);
                }
            }

            return rgb;
        }

        /// <summary>reads an RGB image with depth floating point 32bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>32bit floating point rgb image</returns>
        private static RGBImage32 ReadRgbImage32Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var rgb = new RGBImage32(cols, rows, 0);

            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read32Bit(r, cols, 1, scanline, (float[,])rgb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read32Bit(r, cols, 1, scanline, (float[,])rgb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read32Bit(r, cols, 1, scanline, (float[,])rgb.B);
                }
            }
            else
            { // RGB RGB RGB
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    RgbRead32Bit(r, cols, samplesPerPixel, scanline, (float[,])rgb.R, (float[,])rgb.G, (float[,])rgb.B);
                }
            }

            return rgb;
        }

        /// <summary>reads an RGB + alpha image with depth 8bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>8bit rgb image</returns>
        private static ARGBImage ReadArgbImage8Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var argb = new ARGBImage(cols, rows, 0);

            // Four planes are read, and the fourth carries alpha.
            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B, A
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read8Bit(r, cols, 1, scanline, (byte[,])argb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read8Bit(r, cols, 1, scanline, (byte[,])argb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read8Bit(r, cols, 1, scanline, (byte[,])argb.B);
                }
                for (int r = 0; r < rows; r++)
                { // A
                    tiff.ReadScanline(scanline, r, 3);
                    Read8Bit(r, cols, 1, scanline, (byte[,])argb.A);
                }
            }
            else
            { // R G B A
                // In contiguous layout each pixel holds R, G, B and A in sequence.
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    ArgbRead8Bit(r, cols, samplesPerPixel, scanline, (byte[,])argb.A, (byte[,])argb.R, (byte[,])argb.G, (byte[,])argb.B);
                }
            }

            return argb;
        }

        /// <summary>reads an RGB + alpha image with depth 16bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>16bit rgb image</returns>
        private static ARGBImage16 ReadArgbImage16Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var argb = new ARGBImage16(cols, rows, 0);

            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B, A
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])argb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])argb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])argb.B);
                }
                for (int r = 0; r < rows; r++)
                { // A
                    tiff.ReadScanline(scanline, r, 3);
                    Read16Bit(r, cols, 1, scanline, (ushort[,])argb.A);
                }
            }
            else
            { // R G B A
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    ArgbRead16Bit(r, cols, samplesPerPixel, scanline, (ushort[,])argb.A, (ushort[,])argb.R, (ushort[,])argb.G, (ushort[,])argb.B);
                }
            }

            return argb;
        }

        /// <summary>reads an RGB + alpha image with depth floating point 32bit from the given tiff and directory</summary>
        /// <param name="tiff">tiff instance</param>
        /// <param name="directory">directory number</param>
        /// <returns>32bit floating point rgb image</returns>
        private static ARGBImage32 ReadArgbImage32Bit(Tiff tiff, short directory)
        {
            tiff.SetDirectory(directory);
            int cols = GetFirstIntValue(tiff, TiffTag.IMAGEWIDTH);
            int rows = GetFirstIntValue(tiff, TiffTag.IMAGELENGTH);
            int samplesPerPixel = GetFirstIntValue(tiff, TiffTag.SAMPLESPERPIXEL);
            var planarConfig = (PlanarConfig)GetFirstIntValue(tiff, TiffTag.PLANARCONFIG);

            var argb = new ARGBImage32(cols, rows, 0);

            if (planarConfig == PlanarConfig.SEPARATE)
            { // R, G, B, A
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                { // R
                    tiff.ReadScanline(scanline, r, 0);
                    Read32Bit(r, cols, 1, scanline, (float[,])argb.R);
                }
                for (int r = 0; r < rows; r++)
                { // G
                    tiff.ReadScanline(scanline, r, 1);
                    Read32Bit(r, cols, 1, scanline, (float[,])argb.G);
                }
                for (int r = 0; r < rows; r++)
                { // B
                    tiff.ReadScanline(scanline, r, 2);
                    Read32Bit(r, cols, 1, scanline, (float[,])argb.B);
                }
                for (int r = 0; r < rows; r++)
                { // A
                    tiff.ReadScanline(scanline, r, 3);
                    Read32Bit(r, cols, 1, scanline, (float[,])argb.A);
                }
            }
            else
            { // R G B A
                var scanline = new byte[tiff.ScanlineSize()];
                for (int r = 0; r < rows; r++)
                {
                    tiff.ReadScanline(scanline, r, 0);
                    ArgbRead32Bit(r, cols, samplesPerPixel, scanline, (float[,])argb.A, (float[,])argb.R, (float[,])argb.G, (float[,])argb.B);
                }
            }

            return argb;
        }

        /// <summary>reads bytes from the given scanline array into the matrix</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="m">matrix to fill</param>
        private static void Read8Bit(int y, int cols, int samplesPerPixel, byte[] scanline, byte[,] m)
        {
            for (int c = 0; c < cols; c++)
                m[c, y] = scanline[c * samplesPerPixel];
        }

        /// <summary>reads 16bit ushorts from the given scanline array into the matrix (has a unit length of two times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="m">matrix to fill</param>
        private static void Read16Bit(int y, int cols, int samplesPerPixel, byte[] scanline, ushort[,] m)
        {
            // One 16-bit sample takes 2 bytes, so a pixel spans samplesPerPixel * 2 bytes; with 3
            // samples, column 5 starts at byte 30. BitConverter decodes in the machine's byte
            // order.
            int s = samplesPerPixel * 2;
            for (int c = 0; c < cols; c++)
                m[c, y] = BitConverter.ToUInt16(scanline, c * s);
        }

        /// <summary>reads 32bit floatingpoint numbers from the given scanline array into the matrix (has a unit length of four times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="m">matrix to fill</param>
        private static void Read32Bit(int y, int cols, int samplesPerPixel, byte[] scanline, float[,] m)
        {
            // A float sample takes 4 bytes; with 4 samples per pixel, column 2 starts at byte 32.
            int s = samplesPerPixel * 4;
            for (int c = 0; c < cols; c++)
                m[c, y] = BitConverter.ToSingle(scanline, c * s);
        }

        /// <summary>reads bytes from the given scanline array into the three matrices</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="r">first matrix to fill</param>
        /// <param name="g">second matrix to fill</param>
        /// <param name="b">third matrix to fill</param>
        private static void RgbRead8Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                        byte[,] r, byte[,] g, byte[,] b)
        {
            for (int c = 0; c < cols; c++)
            {
                // R, G and B come from offsets 0, 1 and 2 of each pixel. Any samples beyond the
                // third are skipped by the samplesPerPixel stride.
                r[c, y] = scanline[c * samplesPerPixel];
                g[c, y] = scanline[c * samplesPerPixel + 1];
                b[c, y] = scanline[c * samplesPerPixel + 2];
            }
        }

        /// <summary>reads ushorts from the given scanline array into the three matrices (has a unit length of two times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="r">first matrix to fill</param>
        /// <param name="g">second matrix to fill</param>
        /// <param name="b">third matrix to fill</param>
        private static void RgbRead16Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                         ushort[,] r, ushort[,] g, ushort[,] b)
        {
            int s = samplesPerPixel * 2;
            for (int c = 0; c < cols; c++)
            {
                // With 3 samples the stride is 6 bytes, so column 1 takes R, G and B from bytes 6,
                // 8 and 10.
                r[c, y] = BitConverter.ToUInt16(scanline, c * s);
                g[c, y] = BitConverter.ToUInt16(scanline, c * s + 2);
                b[c, y] = BitConverter.ToUInt16(scanline, c * s + 4);
            }
        }

        /// <summary>reads floats from the given scanline array into the three matrices (has a unit length of four times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="r">first matrix to fill</param>
        /// <param name="g">second matrix to fill</param>
        /// <param name="b">third matrix to fill</param>
        private static void RgbRead32Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                         float[,] r, float[,] g, float[,] b)
        {
            int s = samplesPerPixel * 4;
            for (int c = 0; c < cols; c++)
            {
                // R, G and B sit at offsets 0, 4 and 8; with 3 samples a pixel spans 12 bytes.
                r[c, y] = BitConverter.ToSingle(scanline, c * s);
                g[c, y] = BitConverter.ToSingle(scanline, c * s + 4);
                b[c, y] = BitConverter.ToSingle(scanline, c * s + 8);
            }
        }

        /// <summary>reads bytes from the given scanline array into the four matrices</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="a">first matrix to fill</param>
        /// <param name="r">second matrix to fill</param>
        /// <param name="g">third matrix to fill</param>
        /// <param name="b">fourth matrix to fill</param>
        private static void ArgbRead8Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                         byte[,] a, byte[,] r, byte[,] g, byte[,] b)
        {
            for (int c = 0; c < cols; c++)
            {
                // The file stores R, G, B and then alpha, so alpha comes from the fourth sample
                // even though the parameter list puts it first.
                r[c, y] = scanline[c * samplesPerPixel];
                g[c, y] = scanline[c * samplesPerPixel + 1];
                b[c, y] = scanline[c * samplesPerPixel + 2];
                a[c, y] = scanline[c * samplesPerPixel + 3];
            }
        }

        /// <summary>reads ushorts from the given scanline array into the four matrices (has a unit length of two times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="a">first matrix to fill</param>
        /// <param name="r">second matrix to fill</param>
        /// <param name="g">third matrix to fill</param>
        /// <param name="b">fourth matrix to fill</param>
        private static void ArgbRead16Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                          ushort[,] a, ushort[,] r, ushort[,] g, ushort[,] b)
        {
            int s = samplesPerPixel * 2;
            for (int c = 0; c < cols; c++)
            {
                // Alpha is the fourth 16-bit sample, at offset 6; with 4 samples a pixel spans 8
                // bytes.
                r[c, y] = BitConverter.ToUInt16(scanline, c * s);
                g[c, y] = BitConverter.ToUInt16(scanline, c * s + 2);
                b[c, y] = BitConverter.ToUInt16(scanline, c * s + 4);
                a[c, y] = BitConverter.ToUInt16(scanline, c * s + 6);
            }
        }

        /// <summary>reads floats from the given scanline array into the four matrices (has a unit length of four times the samples per pixel)</summary>
        /// <param name="y">row</param>
        /// <param name="cols">number of columns</param>
        /// <param name="samplesPerPixel">number of samples per pixel</param>
        /// <param name="scanline">array to read from</param>
        /// <param name="a">first matrix to fill</param>
        /// <param name="r">second matrix to fill</param>
        /// <param name="g">third matrix to fill</param>
        /// <param name="b">fourth matrix to fill</param>
        private static void ArgbRead32Bit(int y, int cols, int samplesPerPixel, byte[] scanline,
                                          float[,] a, float[,] r, float[,] g, float[,] b)
        {
            int s = samplesPerPixel * 4;
            for (int c = 0; c < cols; c++)
            {
                // Alpha sits at offset 12; with 4 samples a pixel spans 16 bytes.
                r[c, y] = BitConverter.ToSingle(scanline, c * s);
                g[c, y] = BitConverter.ToSingle(scanline, c * s + 4);
                b[c, y] = BitConverter.ToSingle(scanline, c * s + 8);
                a[c, y] = BitConverter.ToSingle(scanline, c * s + 12);
            }
        }
        #endregion

        /// <summary>Paints the thumbnail of the node.</summary>
        /// <param name="g">Graphics object</param>
        /// <param name="area">Area to paint</param>
        /// <param name="pp">Paint properties</param>
        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            RectangleF r = area;
            // The thumbnail is never drawn wider than 64. A wider area is centred, so a width of
            // 112 gives an X offset of 24.
            if (area.Width > CLIENT_SIZE)
            {
                r.X = area.X + (area.Width - CLIENT_SIZE) / 2;
                r.Width = CLIENT_SIZE;
            }

            var bmp = thumb;
            if (bmp != null)
            {
                bool locked = false;
                try
                {
                    // The bitmap's monitor is held while drawing. The locked flag makes the exit
                    // run only if the enter succeeded.
                    Monitor.Enter(bmp, ref locked);
                    if (thumb == bmp)
                        g.DrawImage(bmp, r);
                }
                finally
                {
                    if (locked)
                        Monitor.Exit(bmp);
                }
            }
            else
            {
                // With no thumbnail, the area shows a red frame with a diagonal cross.
                var p = new Pen(Color.Red, 1);
                g.DrawRectangle(p, r.X - 1, r.Y - 1, r.Width + 1, r.Height + 1);
                g.DrawLine(p, r.Left - 1, r.Top - 1, r.Right, r.Bottom);
                g.DrawLine(p, r.Right, r.Top - 1, r.Left - 1, r.Bottom);
                p.Dispose();
            }
        }

        /// <summary>Stores the properties of the node.</summary>
        /// <param name="pw">Property writer</param>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);

            // Only the path is stored; the image is read again from it on restore.
            if (file != null)
                pw.WriteProperty("file", file.FullName);
        }

        /// <summary>Restores the properties of the node.</summary>
        /// <param name="pr">Property reader</param>
        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);

            // A stored path is pushed into the file input as a token, so the next Work call loads
            // it again. Work then checks that the file still exists.
            string fileName = pr.ReadPropertyAsString("file", null);
            if (fileName != null)
                fileIP.UpdateToken(new Token(new System.IO.FileInfo(fileName)));
        }
    }
}
