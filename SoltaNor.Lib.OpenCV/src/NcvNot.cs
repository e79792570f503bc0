/*
 * Bitwise-inverts every pixel of an incoming image of any type in ImageTypeHelper.allTypes. Work
 * creates a matching image, applies cvNot and sends the result with the input token's state,
 * stream and index. When no image is present, it sends an unset token with the same stream and
 * index.
 */
using System.Drawing;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.IO;

namespace SoltaNor.Lib.OpenCV
{
    [NodeInfo("cvNot", "OpenCV", "Berechnet die bitweise Negation jedes Pixels.")]
    public class NcvNot : StreamNode
    {
        static NcvNot()
        {
            ImageConverter.Initialize();
        }

        // ===== Felder =====
        private readonly InPort
            iP;
        private readonly OutPort
            oP;
        // =====

        public NcvNot()
        {
            iP = new InPort(this, "img", ImageTypeHelper.allTypes);
            // Passing the input port ties the output's data type to whatever type the input
            // carries.
            oP = new OutPort(this, "result", iP);
        }
        // ===== Funktionen =====
        #region INode Member
        public override void Work(TokenSet ts)
        {
            Token tok = ts[iP];
            IImage imgIn = tok.GetValue<IImage>();
            if (imgIn != null)
            {
                IImage imgOut = ImageTypeHelper.CreateImage(imgIn);
                // For 8-bit pixels each value v becomes 255 − v, e.g. 200 becomes 55.
                CvInvoke.cvNot(imgIn.Ptr, imgOut.Ptr);
                oP.UpdateToken(imgOut, tok.State, tok.Stream, tok.Index);
            }
            else
                oP.UpdateTokenNotSet(tok.Stream, tok.Index);
        }
        #endregion
        // =====
    }
}
