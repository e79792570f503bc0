/*
 * Turns an 8-bit grayscale image from the input port into a float grayscale image with pixel
 * values between 0 and 1. The result goes out with the input token's stream and index. An unset
 * input token, or a null image value, yields an unset output token instead.
 */
using System;
using System.Linq;
using System.Text;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvByte2Single", "OpenCV", "Wandelt Byte-Bilder in Single-Bilder um.")]
    public class NcvByte2Single : Node
    {
        static NcvByte2Single()
        {
            ImageConverter.Initialize();
        }

        private InPort iP;
        private OutPort oP;

        public NcvByte2Single()
        {
            iP = new InPort(this, "in", typeof(Image<Gray, byte>));
            oP = new OutPort(this, "out", typeof(Image<Gray, float>));
        }

        public override void Work()
        {
            Token imgTok = iP.CurrentToken;
            if (imgTok.State == TokenState.NotSet)
            {
                oP.UpdateTokenNotSet(imgTok.Stream, imgTok.Index);
                return;
            }

            Image<Gray, byte> imgByte = imgTok.GetValue<Image<Gray, byte>>(null);
            // A null image is handled the same way as an unset token, so downstream nodes still
            // receive the stream and index.
            if (imgByte == null)
            {
                oP.UpdateTokenNotSet(imgTok.Stream,imgTok.Index);
                return;
            }

            Image<Gray, float> imgFloat  = imgByte.Convert(Converter);

            oP.UpdateToken(imgFloat, imgTok.Stream, imgTok.Index);
        }

        private static float Converter(byte x)
        {
            // Divides by 255, so 0 maps to 0.0, 255 to 1.0 and 128 to about 0.502.
            return x / 255.0f;
        }
    }
}
