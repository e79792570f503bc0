/*
 * Combines two images with a bitwise AND per pixel through cvAnd, optionally limited by a gray
 * byte mask. Work takes both images and the mask from the token set and builds the result from
 * img1 alone, so img2 does not shape it. The result goes out under the set's stream and index. If
 * either image is null, a not-set token is sent for that position instead.
 */
using System;
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvAnd", "OpenCV", "Berechnet eine bitweise Und-Verknüfung je Pixel.")]
    public class NcvAnd : StreamNode
    {
        static NcvAnd()
        {
            ImageConverter.Initialize();
        }

        public NcvAnd()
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
            // Must precede the MinTokenState read so the mask is not counted in the state given to
            // the output.
            ts.ExcludeFromMinMaxCalculation("mask");

            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.img1IP].GetValue<IImage>();
            IImage imgIn2 = ts[this.img2IP].GetValue<IImage>();
            Image<Gray, byte> maskIn = ts[this.maskIP].GetValue<Image<Gray, Byte>>();

            if (imgIn1 != null && imgIn2 != null)
            {

                IImage result = ImageTypeHelper.CreateImage(imgIn1);


                // For byte pixels 12 and 10 the result is 8. Where the mask is zero, the operation
                // leaves result pixels unwritten.
                CvInvoke.cvAnd(imgIn1.Ptr, imgIn2.Ptr, result.Ptr, maskIn != null ? maskIn.Ptr : IntPtr.Zero);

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
