/*
 * Base class for nodes that generate a colour image of a requested size and show a 64x64 preview
 * of it. The sealed Work method reads width and height (default 256x256) and reallocates the image
 * only when the size changes. It then lets the subclass fill the image through PatternWork,
 * refreshes the preview when a visualization exists, and emits the image on the pattern port.
 */
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Pattern
{
    public abstract class NColorPatternBase : VisualNode
    {
        #region Constants

        private const int WIDTH_DEF = 256;
        private const int HEIGHT_DEF = 256;

        #endregion

        #region Constructors

        protected NColorPatternBase() : base(true)
        {
            widthIP = new InPort(this, "width", typeof (int));
            heightIP = new InPort(this, "height", typeof (int));
            resOP = new OutPort(this, "pattern", typeof (ARGBImage));

            AttachExtension(new InPortPersistenceExt());
        }

        #endregion

        #region Fields

        private readonly InPort widthIP;
        private readonly InPort heightIP;
        private readonly OutPort resOP;

        private ARGBImage pattern;
        private Bitmap preview;

        /// <summary>
        /// Both start at 0, so the first Work allocates unless the requested size is also 0x0, in
        /// which case pattern stays null and null is emitted.
        /// </summary>
        private int width;
        private int height;

        #endregion

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            widthIP.UpdateToken(new Token(WIDTH_DEF));
            heightIP.UpdateToken(new Token(HEIGHT_DEF));
        }

        #region Visualization initialization

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            // The 64x64 client area matches the size of the preview built in UpdatePreview.
            nVis.ClientHeight = 64;
            nVis.ClientWidth = 64;

            widthIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            heightIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }

        #endregion

        #region Work

        public override sealed void Work(TokenSet ts)
        {
            int newWidth, newHeight;

            Token token = ts[widthIP];
            newWidth = token.GetValue(WIDTH_DEF);
            newHeight = ts[heightIP].GetValue(HEIGHT_DEF);

            // The image is reallocated only when the size changes. Otherwise the same image, still
            // holding the last pattern, is passed to PatternWork again and emitted again.
            if (newWidth != width || newHeight != height)
            {
                width = newWidth;
                height = newHeight;
                pattern = new ARGBImage(newWidth, newHeight, 0);
            }

            // A zero or negative width or height skips PatternWork.
            if (width > 0 && height > 0)
            {
                PatternWork(ts, pattern);
            }

            if (NodeVisualization != null)
            {
                UpdatePreview();
            }

            resOP.UpdateToken(pattern, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet);
        }

        protected abstract void PatternWork(TokenSet ts, ARGBImage result);

        private void UpdatePreview()
        {
            if (width > 0 && height > 0)
            {
                // Nearest-neighbour scaling: a 256-wide pattern gives xfac=4, so preview column 10
                // samples column 40. A 32-wide pattern gives 0.5, so each column appears twice.
                // The largest index, (int)(63*xfac), stays below width.
                float xfac = width/64f;
                float yfac = height/64f;

                byte[,] vsrcA = pattern.A;
                byte[,] vsrcR = pattern.R;
                byte[,] vsrcG = pattern.G;
                byte[,] vsrcB = pattern.B;

                var buffer = new ARGBImage(64, 64, 0);
                byte[,] vdstA = buffer.A;
                byte[,] vdstR = buffer.R;
                byte[,] vdstG = buffer.G;
                byte[,] vdstB = buffer.B;

                for (int x = 0; x < 64; x++)
                {
                    for (int y = 0; y < 64; y++)
                    {
                        vdstA[x, y] = vsrcA[(int) (x*xfac), (int) (y*yfac)];
                        vdstR[x, y] = vsrcR[(int) (x*xfac), (int) (y*yfac)];
                        vdstG[x, y] = vsrcG[(int) (x*xfac), (int) (y*yfac)];
                        vdstB[x, y] = vsrcB[(int) (x*xfac), (int) (y*yfac)];
                    }
                }

                preview = buffer.ToBitmap();
            }
            else
            {
                preview = null;
            }

            SafeRepaintCustomArea();
        }

        #endregion

        #region Custom painting

        /// <summary>
        /// Draws the cached preview stretched over the area, or black when there is none.
        /// </summary>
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
