/*
 * Takes the per-pixel minimum of two single-channel images with cvMin. Work needs both images and
 * builds the result from the first. It sends the result under the set's stream and index, while a
 * missing image produces a not-set token. There is no mask port, so no port is excluded before the
 * minimum token state is read.
 */
using System;
using SoltaNor.Core;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvMin", "OpenCV", "Bildet das Minimum zweier Bilder.")]
    public class NcvMin : StreamNode
    {
        static NcvMin()
        {
            ImageConverter.Initialize();
        }

        public NcvMin()
        {
            // Limited to four gray types rather than ImageTypeHelper.allTypes.
            InPortDataTypeGroup alltypes = new InPortDataTypeGroup(
                typeof(Image<Gray, Byte>),
                typeof(Image<Gray, float>),
                typeof(Image<Gray, double>),
                typeof(Image<Gray, sbyte>));

            img1IP = new InPort(this, "img1", alltypes);
            img2IP = new InPort(this, "img2", alltypes);

            oP = new OutPort(this, "result", alltypes);
        }

        //Actual working procedure of the node.
        public override void Work(TokenSet ts)
        {
            TokenState state = ts.MinTokenState;

            IImage imgIn1 = ts[this.img1IP].GetValue<IImage>();
            IImage imgIn2 = ts[this.img2IP].GetValue<IImage>();

            if (imgIn1 != null && imgIn2 != null)
            {
                IImage result = ImageTypeHelper.CreateImage(imgIn1);


                // For pixels 30 and 200, the result pixel is 30.
                CvInvoke.cvMin(imgIn1.Ptr, imgIn2.Ptr, result.Ptr);

                this.oP.UpdateToken(result, state, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                this.oP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private readonly InPort img1IP;
        private readonly InPort img2IP;
        private readonly OutPort oP;
    }
}
