/*
 * Fills the pattern with a checkerboard of xN by yN cells, either hard black and white or as a
 * smooth sine wave. The counts and the blur switch come from its own ports, which take slots 3 to
 * 5 after the base's size ports. Only PatternWork does real work. The base class calls it with a
 * matrix that is already sized.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NPatternChecker : NPatternBase
    {
        #region Declarations

        /// <summary>
        /// Cell counts are floats, so fractional counts give a partial cell at the right or bottom
        /// edge.
        /// </summary>
        private const float XN_DEF = 2;
        private const float YN_DEF = 2;

        private const bool BLUR_DEF = false;

        private readonly InPort xnIP;
        private readonly InPort ynIP;

        private readonly InPort blurIP;

        #endregion

        #region Constructors, Destructors

        public NPatternChecker()
        {
            xnIP = new InPort(this, "xN", typeof (float));
            ynIP = new InPort(this, "yN", typeof (float));

            blurIP = new InPort(this, "blur", typeof (bool));
        }
     

        #endregion


        #region INode Members


        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            xnIP.UpdateToken(new Token(XN_DEF));
            ynIP.UpdateToken(new Token(YN_DEF));
            blurIP.UpdateToken(new Token(BLUR_DEF));
        }

        #endregion

        
        #region VisualNode Members

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
           
            xnIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            ynIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));

            blurIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 5));

        }

        protected override void PatternWork(TokenSet ts, Matrix<byte> pattern)
        {
            float xn = ts[xnIP].GetValue(XN_DEF);
            float yn = ts[ynIP].GetValue(YN_DEF);

            bool blur = ts[blurIP].GetValue(BLUR_DEF);

            // Cell size in pixels: a width of 256 with xN 2 gives cells 128 pixels wide.
            float stepX = pattern.Width / xn;
            float stepY = pattern.Height / yn;

            byte[,] data = pattern;

            for (int y = 0; y < pattern.Height; y++)
            {
                for (int x = 0; x < pattern.Width; x++)
                {
                    if (blur)
                    {
                        // The sine product changes sign each cell, giving a soft checker. With
                        // steps of 128, pixel (64, 64) gives sin(π/2)·sin(π/2)·127 + 127 = 254. A
                        // zero crossing gives 127.
                        double val = Math.Sin(x/stepX*Math.PI)*
                                     Math.Sin(y/stepY*Math.PI)*
                                     127 + 127;

                        data[x, y] = (byte)val;
                    }
                    else
                    {
                        // Parity of the cell index on each axis. With step 128, x = 200 is in cell
                        // 1 (odd), so c1 is false.
                        bool c1 = (int)(x / stepX) % 2 == 0;
                        bool c2 = (int)(y / stepY) % 2 == 0;
                        // XOR makes neighbouring cells differ. In the example, y = 10 is in cell
                        // 0, so c2 is true, and (false XOR true) gives 255.
                        data[x, y] = (c1 ^ c2) ? (byte)255 : (byte)0;
                    }
                }
            }
        }

        #endregion
    }
}
