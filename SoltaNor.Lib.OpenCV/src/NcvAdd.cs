/*
 * Adds two images pixel by pixel with OpenCV's cvAdd, optionally limited by a gray byte mask. The
 * static constructor runs ImageConverter.Initialize once, before the class is first used. Work
 * reads both images and the mask from the token set and builds the result from the first image. It
 * sends the result under the set's stream and index, or a not-set token if either image is
 * missing.
 */
using System;
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvAdd", "OpenCV", "Berechnet die Summe je Pixel.")]
    public class NcvAdd : StreamNode
    {
        static NcvAdd()
        {
            ImageConverter.Initialize();
        }

        public NcvAdd()
        {
            InPortDataTypeGroup alltypes = new InPortDataTypeGroup(ImageTypeHelper.allTypes);

            img1IP = new InPort(this, "img1", alltypes);
            img2IP = new InPort(this, "img2", alltypes);
            maskIP = new InPort(this, "mask", typeof(Image<Gray, byte>));

            oP = new OutPort(this, "result", alltypes);
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            // Runs before MinTokenState is read, so the optional mask port is left out of that
            // calculation.
            ts.ExcludeFromMinMaxCalculation("mask");

            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.img1IP].GetValue<IImage>();
            IImage imgIn2 = ts[this.img2IP].GetValue<IImage>();
            Image<Gray, byte> maskIn = ts[this.maskIP].GetValue<Image<Gray, Byte>>();

            if (imgIn1 != null && imgIn2 != null)
            {
                IImage result = ImageTypeHelper.CreateImage(imgIn1);

                 
                // Byte sums saturate, so 200 + 100 gives 255. With a mask, only pixels where the
                // mask is nonzero are written. IntPtr.Zero processes the whole image.
                CvInvoke.cvAdd(imgIn1.Ptr, imgIn2.Ptr, result.Ptr, maskIn != null ? maskIn.Ptr : IntPtr.Zero);

                

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private readonly InPort img1IP;
        private readonly InPort img2IP;
        private readonly InPort maskIP;
        private readonly OutPort oP;
    }



}
