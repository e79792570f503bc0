using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Persistence;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.IO
{
    /// <summary>
    /// Node that takes a bitmap and a file and writes the bitmap into the file in the given format.
    /// </summary>
    [ResourceNodeInfo("Imaging_IO")]
    public class NFileDrain : VisualNode
    {
        #region Enums
        /// <summary>
        /// Each value maps to one MIME type in GetMIME, which in turn selects the encoder.
        /// </summary>
        public enum FileTyp { JPG, PNG, BMP, TIF, GIF }
        #endregion

        #region Constants
        /// <summary>
        /// The default file type.
        /// </summary>
        private const FileTyp TYP = FileTyp.PNG;

        /// <summary>
        /// The default quality.
        /// </summary>
        private const int QUALITY = 95;
        #endregion

        #region Members
        #region Static Members

        /// <summary>
        /// Fetched once, when the class is first used, and searched by MIME type on every save.
        /// </summary>
        private static readonly ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
        #endregion

        #region Ports

        /// <summary>
        /// Incoming port for the trigger signal.
        /// </summary>
        private readonly TriggerInPort triggerIP;

        /// <summary>
        /// Outgoing port to emit the trigger signal.
        /// </summary>
        private readonly TriggerOutPort triggerOP;

        /// <summary>
        /// Incoming port for the file.
        /// </summary>
        private readonly InPort fileIP;

        /// <summary>
        /// Incoming port for the type of the file.
        /// </summary>
        private readonly InPort typIP;

        /// <summary>
        /// Incoming port for the quality factor.
        /// </summary>
        private readonly InPort qualityIP;

        /// <summary>
        /// Incoming port for an image.
        /// </summary>
        private readonly InPort imageIP;
        #endregion

        #region Dynamic Members

        /// <summary>
        /// The resulting file to be stored.
        /// </summary>
        private FileInfo file;

        #endregion
        #endregion
        #region Constructor and Helpers

        public NFileDrain()
            : base(true, false)
        {
            this.triggerIP = new TriggerInPort(this);
            this.triggerOP = new TriggerOutPort(this);

            this.fileIP = new InPort(this, "file", typeof(FileInfo));
            this.typIP = new InPort(this, "typ", typeof(FileTyp));
            // Optional. A missing type or quality falls back to PNG and 95 in Work.
            this.typIP.IsMandatory = false;
            this.qualityIP = new InPort(this, "quality", typeof(int));
            this.qualityIP.IsMandatory = false;

            // The image may be colour with or without alpha, or an 8-bit gray matrix. The first
            // non-null of these, in that order, is saved.
            this.imageIP = new InPort(this, "image", typeof(ARGBImage), typeof(RGBImage),typeof(Matrix<byte> ));

            this.AttachExtension(new InPortPersistenceExt());
        }

        #region Default Ports Handling

        /// <summary>
        /// Initializes the default port values.
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            this.typIP.UpdateToken(new Token(FileTyp.PNG));
            this.qualityIP.UpdateToken(new Token(QUALITY));
        }
        #endregion
        

        #region Visualization
        protected override void InitVisualization(NodeVisualization nVis)
        {
            this.imageIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            this.fileIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            this.typIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            this.qualityIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
        }
        #endregion
        #region Working

        public override void Work(TokenSet ts)
        {
            // Nothing happens until the trigger input allows work.
            if (!triggerIP.IsWorkingAllowed)
            {
                return;
            }

            var state = ts.MinTokenState;
            // The file is read before the token check, so OnStore keeps the last path given even
            // when nothing was saved.
            this.file = ts[this.fileIP].GetValue(null as FileInfo);
            FileTyp typ;
            int quality;
            Bitmap bmp;
            ImageCodecInfo encoder;
            EncoderParameters eParams;
            // Saving needs every input token to be valid.
            if (state == TokenState.Valid)
            {
                var typToken = ts[this.typIP];
                typ = typToken.GetValue(TYP);
                var qualityToken = ts[this.qualityIP];
                quality = qualityToken.GetValue(QUALITY);
                var imageToken = ts[this.imageIP];
                bmp = GetBitmapFromImage(imageToken.Value as ARGBImage, ts[this.imageIP].Value as RGBImage, ts[this.imageIP].Value as Matrix<byte>);
                // With no file or no usable image, nothing is written, traced or triggered.
                if (this.file != null && bmp != null)
                {
                    encoder = GetCodecInfo(GetMIME(typ));
                    eParams = GetEncParams(quality);
                    if (encoder != null)
                    {
                        try
                        {
                            bmp.Save(this.file.FullName, encoder, eParams);
                            // Downstream nodes are triggered only after a successful save. A
                            // failed save is traced instead.
                            this.triggerOP.Trigger(ts);
                        }
                        catch (Exception ex)
                        {
                            TraceError(424, SoltaNor.Lib.Imaging.Properties.Resources.NFileDrain_SaveError, ex);
                        }
                    }
                    else
                    {
                        // No installed encoder matches the MIME type, and the trace names that
                        // type.
                        TraceError(425, SoltaNor.Lib.Imaging.Properties.Resources.NFileDrain_CodecFailure + "\n" + SoltaNor.Lib.Imaging.Properties.Resources.MIMEType + ": " + GetMIME(typ));
                    }
                    eParams.Dispose();
                }
                if (bmp != null)
                {
                    bmp.Dispose();
                }
            }
        }

        /// <summary>
        /// Convert from ARGBImage, RGBImage or gray value Matrix to Bitmap.
        /// </summary>
        /// <param name="argb">The image given as an ARGBImage.</param>
        /// <param name="rgb">The image given as an RGBImage.</param>
        /// <param name="gray">The image given as a gray value Matrix.</param>
        /// <returns>A Bitmap image in the right format.</returns>
        private static Bitmap GetBitmapFromImage(ARGBImage argb, RGBImage rgb, Matrix<byte> gray)
        {
            if (argb != null)
            {
                return argb.ToBitmap();
            }
            else if (rgb != null)
            {
                return rgb.ToBitmap();
            }
            else if (gray != null)
            {
                return BuildGrayBitmap(gray);
            }
            return null;
        }

        /// <summary>
        /// Build a gray value Bitmap from a byte matrix.
        /// </summary>
        private static Bitmap BuildGrayBitmap(Matrix<byte> gray)
        {
            // An 8-bit indexed bitmap stores one byte per pixel, so gray values can be copied
            // without conversion once the palette maps index i to gray i.
            var bmp = new System.Drawing.Bitmap(gray.Width, gray.Height, PixelFormat.Format8bppIndexed);

            // grayscale
            var pal = bmp.Palette;
            var ents = pal.Entries;
            for (var i = 0; i < ents.Length; ++i)
                ents[i] = System.Drawing.Color.FromArgb(i, i, i);

            // Palette returns a copy, so the edited palette has to be assigned back to take
            // effect.
            bmp.Palette = pal;

            // write image data
            var width = gray.Width;
            var height = gray.Height;
            var bmData = new BitmapData();
            // This overload fills the given BitmapData, whose Scan0 points to the first row.
            bmp.LockBits(new Rectangle(0, 0, width, height),
                         ImageLockMode.WriteOnly,
                         PixelFormat.Format8bppIndexed, bmData);

            try
            {
                var ptrToFirstPixel = bmData.Scan0;
                // Bitmap rows start at 4-byte boundaries, so a width of 10 gives a stride of 12.
                var stride = gray.Width;
                if (stride % 4 > 0)
                {
                    stride += 4 - stride % 4;
                }

                for (var y = 0; y < gray.Height; y++)
                {
                    // The long product keeps the row offset from overflowing int on large images.
                    // Only width bytes per row are copied, and the padding stays as it is.
                    Marshal.Copy(
                        (byte[])gray.CopyXVector(y),
                        0,
                        new IntPtr(ptrToFirstPixel.ToInt64() + (long)y * stride),
                        width);
                }
            }
            finally
            {
                // The bitmap is unlocked even if a copy fails, so it is not left locked.
                bmp.UnlockBits(bmData);
            }

            return bmp;
        }

        /// <summary>
        /// Convert the filetype to a MIME type string.
        /// </summary>
        /// <param name="typ">The filetype to convert.</param>
        /// <returns>The MIME string of the file type.</returns>
        private static string GetMIME(FileTyp typ)
        {
            switch (typ)
            {
                case FileTyp.JPG:
                    return "image/jpeg";
                case FileTyp.PNG:
                    return "image/png";
                case FileTyp.BMP:
                    return "image/bmp";
                case FileTyp.TIF:
                    return "image/tiff";
                case FileTyp.GIF:
                    return "image/gif";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Find encoder for the given MIME type.
        /// </summary>
        /// <param name="mime">The MIME type the encoder is needed for.</param>
        /// <returns>The encoder for the given type if found, null otherwise.</returns>
        private static ImageCodecInfo GetCodecInfo(string mime)
        {
            if (mime != null)
            {
                foreach (var codec in codecs)
                {
                    // Exact, case-sensitive comparison. The first matching encoder is used.
                    if (codec.MimeType.Equals(mime))
                    {
                        return codec;
                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Build the encoder for the given quality.
        /// </summary>
        /// <param name="quality">The quality of the file.</param>
        /// <returns>The encoder for the given quality.</returns>
        private static EncoderParameters GetEncParams(int quality)
        {
            // clip at 0 and 100
            if (quality < 0) quality = 0;
            if (quality > 100) quality = 100;
            // build encoder
            var eParams = new EncoderParameters(1);
            // Quality is clamped to 0..100 above, so 150 becomes 100 and -5 becomes 0. It is
            // passed as a long, the value type GDI+ uses for this parameter.
            eParams.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
            return eParams;
        }

        #endregion
        #region Persistence

        /// <summary>
        /// Stores the path of the file in the node description.
        /// </summary>
        /// <param name="pw">The PropertyWriter to write the path to.</param>
        public override void OnStore(IPropertyWriter pw)
        {
            base.OnStore(pw);
            if (this.file != null)
            {
                // The full path is stored, so a restored graph points to the same absolute
                // location.
                pw.WriteProperty("file", this.file.FullName);
            }
        }

        /// <summary>
        /// Restores the path of the file from the node description.
        /// </summary>
        /// <param name="pr">The PropertyReader to read the path from.</param>
        public override void OnRestore(IPropertyReader pr)
        {
            base.OnRestore(pr);
            var file = pr.ReadPropertyAsString("file", null);
            if (file != null)
            {
                // The restored path goes to the file port, not the field. Work copies it into the
                // field when it runs.
                this.fileIP.UpdateToken(new Token(new FileInfo(file)));
            }
        }
        #endregion
        #endregion

    }
}
