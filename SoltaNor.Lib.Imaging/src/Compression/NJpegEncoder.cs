/*
 * Encodes an image arriving on the "bmp" port into JPEG bytes on the "data" port. The input may be
 * a Bitmap or an RGBImage. The JPEG codec is looked up once when the type loads. Quality is read
 * from the optional "quality" port and falls back to 75. A single EncoderParameters slot is
 * created in the constructor and refilled on every Work call.
 */
using System;
using System.Linq;
using System.Text;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Compression
{
    /// <summary>
    /// Node that encodes an image as JPEG data
    /// </summary>
    [ResourceNodeInfo("Imaging_Compression")]
    public class NJpegEncoder : VisualNode
    {
        /// <summary>
        /// This is static, so the encoder list is scanned once for all instances. GetEncoder yields
        /// null when no installed encoder matches.
        /// </summary>
        private static readonly ImageCodecInfo jpegCodec = GetEncoder(ImageFormat.Jpeg);
        private const int DEF_QUALITY = 75;

        private readonly InPort ipBmp;
        private readonly InPort ipQuality;
        private readonly OutPort opData;
        private readonly System.Drawing.Imaging.Encoder qualityEncoder;
        private readonly EncoderParameters encoderParameters;

        public NJpegEncoder()
            : base(true, false)
        {
            ipBmp = new InPort(this, "bmp", typeof(Bitmap), typeof(RGBImage));
            // The port is optional, so it may carry no value. OnInitPortDefaults seeds it with
            // DEF_QUALITY.
            ipQuality = new InPort(this, "quality", typeof(int)) { IsMandatory = false };
            opData = new OutPort(this, "data", typeof(byte[]));

            AttachExtension(new InPortPersistenceExt());

            qualityEncoder = System.Drawing.Imaging.Encoder.Quality;
            // The one slot is shared across calls, and Work overwrites it each time before saving.
            encoderParameters = new EncoderParameters(1);
        }

        public override void OnInitPortDefaults()
        {
            ipQuality.UpdateToken(new Token(DEF_QUALITY, TokenState.Valid));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            ipBmp.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            ipQuality.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
        }

        public override void Work(TokenSet ts)
        {
            Token dt = ts[ipBmp];
            Bitmap img = null;
            // Only Bitmap and RGBImage values are turned into a bitmap. Any other type, or a null
            // value, leaves img null and produces a not-set output.
            if (dt.Value != null)
            {
                Type type = dt.Value.GetType();
                if (typeof(Bitmap).IsAssignableFrom(type))
                    img = (Bitmap)dt.Value;
                else if (typeof(RGBImage).IsAssignableFrom(type))
                    img = ((RGBImage)dt.Value).ToBitmap();
            }

            if (img != null)
            {
                int quality = ts[ipQuality].GetValue<int>(DEF_QUALITY);
                // The quality is cast to long so the long-valued EncoderParameter constructor is
                // used for the GDI+ Quality setting.
                EncoderParameter encPar = new EncoderParameter(qualityEncoder, (long)quality);
                encoderParameters.Param[0] = encPar;

                MemoryStream ms = new MemoryStream();
                img.Save(ms, jpegCodec, encoderParameters);
                opData.UpdateToken(ms.ToArray(), dt.State, dt.Stream, dt.Index);
                // Only a bitmap created here by ToBitmap is disposed. A Bitmap received on the
                // port is the token's own value and is left alone.
                if (!ReferenceEquals(img, dt.Value)) img.Dispose();
            }
            else
                opData.UpdateTokenNotSet(dt.Stream, dt.Index);
        }

        /// <summary>
        /// The installed encoders are scanned linearly, comparing each FormatID with the format's
        /// Guid. The first match is returned, or null if none matches.
        /// </summary>
        private static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
