/*
 * Builds one of several radial or pyramid-shaped greyscale shapes, chosen by the typ port, with an
 * invert switch. PatternWork reads both ports and sends the matrix to one builder. The cone
 * builders scale the distance from the centre into 0 to 255 and clamp it. The square variants work
 * out a bounding box and pass it to the general BuildPyramid. Without invert, every shape is
 * bright at its centre and dark at its edges.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]    
    public class NPatternSimple : NPatternBase
    {

        #region Declarations

        private const SimplePatternTyp PTYP_DEF = SimplePatternTyp.CircleCone1;
        private const bool INVERT_DEF = false;

        private readonly InPort pTypIP;
        private readonly InPort invertIP;

        #endregion

        #region Constructors, Destructors
        
        public NPatternSimple()
        {
            pTypIP = new InPort(this, "typ", typeof (SimplePatternTyp));
            invertIP = new InPort(this, "invert", typeof (bool));
        }
        #endregion

        #region INode Members


        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            
            pTypIP.UpdateToken(new Token(PTYP_DEF));
            invertIP.UpdateToken(new Token(INVERT_DEF));
        }

        #endregion

        #region VisualNode Members

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            pTypIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            invertIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 4));
        }

        protected override void PatternWork(TokenSet ts, Matrix<byte> pattern)
        {
            SimplePatternTyp pTyp = ts[pTypIP].GetValue(PTYP_DEF);
            bool invert = ts[invertIP].GetValue(INVERT_DEF);

            int width = pattern.Width;
            int height = pattern.Height;

            byte[,] data = pattern;

            switch (pTyp)
            {
                case SimplePatternTyp.CircleCone1:
                    BuildCircleCone1(data, width, height, invert);
                    break;
                case SimplePatternTyp.CircleCone2:
                    BuildCircleCone2(data, width, height, invert);
                    break;
                case SimplePatternTyp.Cone:
                    BuildCone(data, width, height, invert);
                    break;
                case SimplePatternTyp.SquarePyramid1:
                    BuildSquarePyramid1(data, width, height, invert);
                    break;
                case SimplePatternTyp.SquarePyramid2:
                    BuildSquarePyramid2(data, width, height, invert);
                    break;
                case SimplePatternTyp.Pyramid:
                    BuildPyramid(data, width, height, invert);
                    break;
                default:
                    // Thrown for any enum value that has no builder, so a new SimplePatternTyp
                    // member needs its own case.
                    throw new ArgumentOutOfRangeException();
            }

        }

        #endregion

        /// <summary>
        /// The distance is divided by the shorter half-side, so the circle touches the nearer
        /// edges. For 256 by 64, mX = 128 and mY = 32; centre (128, 32) gives 0, written as 255.
        /// Point (160, 32) reaches 255, written as 0.
        /// </summary>
        private void BuildCircleCone1(byte[,] data, int w, int h, bool invert)
        {
            int mX = w/2;
            int mY = h/2;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double val = Math.Sqrt(Math.Pow(mX - x, 2) +
                                           Math.Pow(mY - y, 2))/Math.Min(mX, mY)*255;

                    if (val < 0)
                    {
                        val = 0;
                    }

                    if (val > 255)
                    {
                        val = 255;
                    }

                    // The distance rises outward, so without invert it is flipped to make the
                    // centre bright.
                    data[x, y] = (byte)(invert ? val : 255 - val);
                }
            }
        }

        /// <summary>
        /// Divides by the longer half-side, so the circle reaches the farther edges and is cropped
        /// along the shorter axis.
        /// </summary>
        private void BuildCircleCone2(byte[,] data, int w, int h, bool invert)
        {
            int mX = w/2;
            int mY = h/2;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double val = Math.Sqrt(Math.Pow(mX - x, 2) +
                                           Math.Pow(mY - y, 2))/Math.Max(mX, mY)*255;

                    if (val < 0)
                    {
                        val = 0;
                    }

                    if (val > 255)
                    {
                        val = 255;
                    }

                    data[x, y] = (byte)(invert ? val : 255 - val);
                }
            }
        }

        /// <summary>
        /// The y distance is stretched by w/h, so the circle becomes an ellipse that fits both
        /// sides. For 256 by 64 the ratio is 4, and (128, 0) gives 32·4/128·255 = 255, written as
        /// 0.
        /// </summary>
        private void BuildCone(byte[,] data, int w, int h, bool invert)
        {
            int mX = w/2;
            int mY = h/2;

            double ratio = (double) w/h;

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    double val = Math.Sqrt(Math.Pow(mX - x, 2) +
                                           Math.Pow((mY - y)*ratio, 2))/mX*255;

                    if (val < 0)
                    {
                        val = 0;
                    }

                    if (val > 255)
                    {
                        val = 255;
                    }

                    data[x, y] = (byte)(invert ? val : 255 - val);
                }
            }
        }

        /// <summary>
        /// Fits a square pyramid, sized to the shorter side, in the middle of the image. For 256 by
        /// 64, x0 = 96 and x1 = 160, so the box is 64 by 64. The rest is filled with the
        /// background.
        /// </summary>
        private void BuildSquarePyramid1(byte[,] data, int w, int h, bool invert)
        {
            if (w >= h)
            {
                BuildPyramid(data, w, h, invert, (w - h)/2, 0, w - (w - h)/2, h);
            }
            else
            {
                BuildPyramid(data, w, h, invert, 0, (h - w)/2, w, h - (h - w)/2);
            }
        }

        /// <summary>
        /// Uses the opposite branches of BuildSquarePyramid1, so the square is sized to the longer
        /// side. For 256 by 64, y0 = -96 and y1 = 160: a centred 256 by 256 box of which only the
        /// middle band is drawn.
        /// </summary>
        private void BuildSquarePyramid2(byte[,] data, int w, int h, bool invert)
        {
            if (w >= h)
            {
                BuildPyramid(data, w, h, invert, 0, (h - w)/2, w, h - (h - w)/2);
            }
            else
            {
                BuildPyramid(data, w, h, invert, (w - h)/2, 0, w - (w - h)/2, h);
            }
        }

        private void BuildPyramid(byte[,] data, int w, int h, bool invert)
        {
            BuildPyramid(data, w, h, invert, 0, 0, w, h);
        }

        /// <summary>
        /// The box runs from (x0, y0) inclusive to (x1, y1) exclusive and may extend past the
        /// image. Inside it, u and v are the relative coordinates and the value is the distance to
        /// the nearest box edge times 510, so it peaks at 255 in the centre.
        /// </summary>
        private void BuildPyramid(byte[,] data, int w, int h, bool invert, int x0, int y0, int x1, int y1)
        {
            int pw = x1 - x0;
            int ph = y1 - y0;

            double dw = 1.0/pw;
            double dh = 1.0/ph;

            Random r = new Random();

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {

                    // Pixels outside the box get the background: 0, or 255 when inverted.
                    if (y < y0 || y >= y1 || x < x0 || x >= x1)
                    {
                        data[x, y] = (byte)(invert ? 255 : 0);
                    }
                    else
                    {
                        double val = r.NextDouble() * 255;

                        // Top triangle, where u ≥ v and u + v ≤ 1. Brightness follows v; with a
                        // 100 pixel box, offset (25, 10) gives 0.1·510 = 51.
                        if ((x-x0)*dw >= (y-y0)*dh  && (x-x0)*dw + (y-y0)*dh <= 1)
                        {
                            val = (y - y0)*dh*510;
                        }
                        else if ((x - x0) * dw >= 1 - (y - y0) * dh && (x - x0) * dw + (1 - (y - y0) * dh) <= 1)
                        {
                            val = (1 - (y - y0) * dh) * 510;
                        }
                        else if ((y - y0) * dh >= ( x - x0) * dw && (y - y0) * dh + (x - x0) * dw <= 1)
                        {
                            val = (x - x0) * dw * 510;
                        }
                        else if ((y - y0) * dh >= 1 - ( x - x0) * dw && (1- ( x - x0) * dw + (y - y0) * dh) <= 1)
                        {
                            val = (1 - ( x - x0) * dw) * 510;
                        }

                        data[x, y] = (byte)(invert ? 255-val : val);
                    }
                }
            }
        }
    }
}
