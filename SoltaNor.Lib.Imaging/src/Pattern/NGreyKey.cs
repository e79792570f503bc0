/*
 * Draws a horizontal grey ramp with gamma correction into a byte matrix and also paints it on the
 * node. Work reads the gamma, width and height ports and fills every column with one brightness.
 * It sends the matrix to the bitmap port, or sends NotSet when any input is NotSet, and then asks
 * for a repaint. PaintCustomArea draws the same ramp across the node's custom area with vertical
 * lines. It uses the gamma that the last Work call stored in a field.
 */
using System;
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NGreyKey : VisualNode
    {

        #region Declarations

        /// <summary>
        /// Used only as the gamma port's initial token; Work falls back to 1.0 when the port gives
        /// no value.
        /// </summary>
        private const double GAMMA_DEF = 2.2;
        private const int WIDTH_DEF = 256;
        private const int HEIGHT_DEF = 64;

        private readonly InPort gammaIP;
        private readonly InPort widthIP;
        private readonly InPort heightIP;

        private readonly OutPort bitmapOP;

        /// <summary>
        /// Written by Work and read by PaintCustomArea, so the painted preview shows the gamma of
        /// the most recent run.
        /// </summary>
        private double gamma;
        private int width;
        private int height;


        #endregion

        #region Constructors, Destructors

        public NGreyKey()
            :base(true, false)
        {
            gammaIP = new InPort(this, "gamma", typeof(double));
            widthIP = new InPort(this, "width", typeof(int));
            heightIP = new InPort(this, "height", typeof(int));

            bitmapOP = new OutPort(this, "bitmap", typeof(Matrix<byte>));

            AttachExtension(new InPortPersistenceExt());
        }

        #endregion

        #region INode Members

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            gammaIP.UpdateToken(new Token(GAMMA_DEF));
            widthIP.UpdateToken(new Token(WIDTH_DEF));
            heightIP.UpdateToken(new Token(HEIGHT_DEF));
        }

        #endregion

        #region VisualNode Members

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The custom area is a small 48 by 16 strip that shows the ramp without the node name.
            nVis.ClientWidth = 48;
            nVis.ClientHeight = 16;
            nVis.ShowName = false;

            // The number gives the slot order of the ports on the left edge.
            gammaIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            widthIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            heightIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
        }

        public override void Work(TokenSet ts)
        {
            TokenState minState = ts.MinTokenState;
            // When the lowest state among the inputs is NotSet, the output is marked NotSet and no
            // matrix is built.
            if (minState == TokenState.NotSet)
            {
                bitmapOP.UpdateTokenNotSet();
                return;
            }

            gamma = gammaIP.GetCurrentValue(1.0);

            width = widthIP.GetCurrentValue(WIDTH_DEF);
            height = heightIP.GetCurrentValue(HEIGHT_DEF);

            Matrix<byte> res = new Matrix<byte>(width, height, 0);
            byte[,] resData = res;

            for (int x = 0; x < width; x++)
            {
                // Position across the width, from 0 up to but never reaching 1, so the last column
                // stays below full white.
                double val = (double)x / width;

                // Raising to 1/gamma brightens the mid tones: with gamma 2.2 and width 256, x = 64
                // gives 0.25^0.4545 ≈ 0.532, times 255 ≈ 135.8, stored as 135.
                val = Math.Pow(val, 1/gamma) * 255;

                // Every row of a column gets the same value, so the ramp varies only along x.
                for (int y = 0; y < height; y++)
                {
                    resData[x, y] = (byte)val;
                }
            }

            // The result carries the lowest input state, so a partly stale input marks the output
            // the same way.
            bitmapOP.UpdateToken(res, minState);
            SafeRepaintCustomArea();
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            // Skips painting when the area is empty, so a zero width never reaches the division
            // below.
            if (area.Width > 0 && area.Height > 0)
            {
                for (int x = 0; x < area.Width; x++)
                {
                    // Same formula as Work, scaled to the pixel width of the area instead of the
                    // matrix width.
                    double val = (double)x / area.Width;

                    val = Math.Pow(val, 1/gamma) * 255;

                    // A new pen is made and disposed for each one-pixel column, in the colour of
                    // that column's grey.
                    using (Pen p = new Pen(Color.FromArgb((int)val,
                                                          (int)val,
                                                          (int)val)))
                    {
                        g.DrawLine(p, area.Left + x, area.Top, area.Left + x, area.Bottom);
                    }
                }
            }
        }

        #endregion
    }
}
