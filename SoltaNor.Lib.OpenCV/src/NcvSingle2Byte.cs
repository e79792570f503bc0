/*
 * Converts a float grayscale image to an 8-bit one. Each pixel is optionally transformed with
 * log(x + 1), multiplied by the scale factor, clamped to 0..1 and mapped onto 0..255. Work reads
 * the image, log and scale tokens and sends an unset token if any of them is unset or the image is
 * null. The factor lives in a field that Work sets before calling Convert, because both per-pixel
 * converters read it.
 */
using System;
using System.Linq;
using System.Text;
using SoltaNor.Core;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvSingle2Byte", "OpenCV", "Wandelt Single-Bilder in Byte-Bilder um.")]
    public class NcvSingle2Byte : Node
    {
        static NcvSingle2Byte()
        {
            ImageConverter.Initialize();
        }
        
        private InPort iP;
        private InPort logIP;
        private InPort factorIP;
        private OutPort oP;

        /// <summary>
        /// Written by Work on each run and read by Converter and LogConverter, so it must be set
        /// before either conversion starts.
        /// </summary>
        private float factor = 1.0f;

        public NcvSingle2Byte()
        {
            iP = new InPort(this, "in", typeof(Image<Gray, float>));
            logIP = new InPort(this, "log", typeof(bool));
            factorIP = new InPort(this, "scale", typeof(float));
            oP = new OutPort(this, "out", typeof(Image<Gray, byte>));
            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            logIP.UpdateToken(new Token(false));
            factorIP.UpdateToken(new Token(1.0f));
        }

        public override void Work()
        {
            Token imgTok = iP.CurrentToken;
            Token logTok = logIP.CurrentToken;
            Token factorTok = factorIP.CurrentToken;

            // The output state is the lowest of the three inputs, so an unset log or scale token
            // blocks output just like a missing image.
            TokenState minTS = Token.MinOfAll(imgTok.State, logTok.State, factorTok.State);
            if (minTS == TokenState.NotSet)
            {
                oP.UpdateTokenNotSet(imgTok.Stream, imgTok.Index);
                return;
            }

            bool isLog = logTok.GetValue<bool>(false);
            factor = factorTok.GetValue<float>(1.0f);
            Image<Gray, float> imgFloat = imgTok.GetValue<Image<Gray, float>>(null);

            if (imgFloat == null)
            {
                oP.UpdateTokenNotSet(imgTok.Stream, imgTok.Index);
                return;
            }

            Image<Gray, byte> imgByte;
            if (isLog)
            {
                imgByte = imgFloat.Convert(LogConverter);
            }
            else
            {
                imgByte = imgFloat.Convert(Converter);
            }

            oP.UpdateToken(imgByte, minTS, imgTok.Stream, imgTok.Index);
        }

        private byte Converter(float x)
        {
            x *= factor;
            if (x < 0.0f)
                x = 0;
            if (x > 1.0f)
                x = 1.0f;
            // The cast truncates, e.g. 0.5 gives 127.5 and becomes 127, while 1.0 gives 255.
            return (byte)(x * 255);
        }

        private byte LogConverter(float x)
        {
            // The +1 maps 0 to 0; e.g. x = 1 gives ln 2 ≈ 0.693, which with factor 1 becomes 176.
            x = (float)Math.Log(x+1.0);
            x *= factor;
            if (x < 0.0f)
                x = 0;
            if (x > 1.0f)
                x = 1.0f;
            return (byte)(x * 255);
        }
    }
}
