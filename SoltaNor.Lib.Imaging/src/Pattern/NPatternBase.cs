/*
 * Shared base for the nodes that make a byte pattern of a chosen size and show a 64 by 64 preview
 * of it. Work is sealed. It reads the width and height ports and makes a new matrix only when the
 * size changes. It calls the subclass's PatternWork to fill the matrix when both sides are
 * positive. Then it rebuilds the preview if the node is shown and sends the matrix out with the
 * input set's state, stream and index. Subclasses add their ports from slot 3 on.
 */
using System.Drawing;
using System.Drawing.Imaging;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Pattern
{ 
    public abstract class NPatternBase : VisualNode
    {
        #region Declarations

        private const int WIDTH_DEF = 256;
        private const int HEIGHT_DEF = 256;

        private readonly InPort widthIP;
        private readonly InPort heightIP;

        private readonly OutPort resOP;
        
        /// <summary>
        /// Kept between runs; when the size is unchanged, the same matrix instance is filled again
        /// in place.
        /// </summary>
        private Matrix<byte> pattern;
        private Bitmap preview;
        /// <summary>
        /// Start at 0, so the first run with any other size makes the matrix.
        /// </summary>
        private int width;
        private int height;

        #endregion 

        protected NPatternBase() : base(true, false)
        {
            widthIP = new InPort(this, "width", typeof(int));
            heightIP = new InPort(this, "height", typeof(int));

            resOP = new OutPort(this, "pattern", typeof(Matrix<byte>));

            AttachExtension(new InPortPersistenceExt());
        }

        #region INode Members


        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            widthIP.UpdateToken(new Token(WIDTH_DEF));
            heightIP.UpdateToken(new Token(HEIGHT_DEF));
        }

        #endregion

        #region VisualNode Members

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            nVis.ClientHeight = 64;
            nVis.ClientWidth = 64;


            // Slots 1 and 2 are taken here; subclasses place their own ports from slot 3.
            widthIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            heightIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));

            // A blank 64 by 64 placeholder that is shown until the first Work call builds a real
            // preview.
            preview = new Bitmap(64, 64, PixelFormat.Format8bppIndexed);
        }

        public sealed override void Work(TokenSet ts)
        {


            // A missing value falls back to the 256 default.
            Token t = ts[widthIP];
            int w = t.GetValue(WIDTH_DEF);

            int h = ts[heightIP].GetValue(HEIGHT_DEF);

            // Makes a new matrix only on a size change. This keeps the allocation when the same
            // size runs again.
            if (w != width || h != height)
            {
                width = w;
                height = h;
                pattern = new Matrix<byte>(w, h, 0);
            }

            // PatternWork is skipped for a zero or negative size, so subclasses never get an empty
            // matrix.
            if (width > 0 && height > 0)
            {
                PatternWork(ts, pattern);
            }

            if (NodeVisualization != null)
            {
                UpdatePreview();
            }

            // Stream and index of the input set are passed on, so the output lines up with the set
            // that caused it.
            resOP.UpdateToken(pattern, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet);
        }

        protected abstract void PatternWork(TokenSet ts, Matrix<byte> result);

        /// <summary>
        /// Builds the preview by nearest-neighbour sampling. With width 256, dx is 4, so preview
        /// column 10 takes source column 40. With width 32, dx is 0.5, so column 63 takes column
        /// 31.
        /// </summary>
        private void UpdatePreview()
        {
            if (width > 0 && height > 0)
            {
                float dx = width/64f;
                float dy = height/64f;

                byte[,] d = pattern;

                Matrix<byte> preM = new Matrix<byte>(64, 64, 0);
                byte[,] preD = preM;

                for (int x = 0; x < 64; x++)
                {
                    for (int y = 0; y < 64; y++)
                    {
                        preD[x, y] = d[(int)(x * dx), (int)(y * dy)];
                    }
                }

                preview = ColorTools.BitmapFromMatrix(preM);
            }
            else
            {
                // With no valid size, PaintCustomArea fills the area with black.
                preview = null;
            }

            SafeRepaintCustomArea();
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            if (preview != null)
            {
                g.DrawImage(preview, area);
            }
            else
            {
                g.FillRectangle(Brushes.Black, area);
            }
                
        } 
        #endregion
    }
}
