/*
 * Emits one of two bundled bitmaps, chosen by an enum port, as an ARGB image together with its
 * width and height, and shows a 64x64 preview. Work maps the enum to a resource bitmap, converts
 * it, updates the three outputs and then rebuilds the preview. An unhandled enum value throws.
 * When the resource is null, all three outputs are marked not set and the preview area paints
 * black.
 */
using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Properties;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Pattern
{
    [ResourceNodeInfo("Imaging_Pattern")]
    public class NDemoPicture : VisualNode
    {
        #region Constants

        /// <summary>
        /// This value is both the port's initial token and the fallback when the token carries no
        /// value.
        /// </summary>
        private const DemoPicture DEF_NAME = DemoPicture.ColorChart;

        #endregion

        #region Fields

        private readonly InPort nameIP;
        private readonly OutPort imgOP;
        private readonly OutPort widthOP;
        private readonly OutPort heightOP;

        private ARGBImage image;
        private Bitmap preview;

        #endregion

        #region Construtors

        public NDemoPicture() : base(true)
        {
            nameIP = new InPort(this, "name", typeof (DemoPicture));
            imgOP = new OutPort(this, "pattern", typeof (ARGBImage));
            widthOP = new OutPort(this, "width", typeof (int));
            heightOP = new OutPort(this, "height", typeof (int));

            AttachExtension(new InPortPersistenceExt());
        }

        #endregion

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            nameIP.UpdateToken(new Token(DEF_NAME));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            nVis.ClientHeight = 64;
            nVis.ClientWidth = 64;

            imgOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            widthOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            heightOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
        }

        public override sealed void Work(TokenSet ts)
        {
            var name = ts[nameIP].GetValue(DEF_NAME);

            Bitmap src;

            switch (name)
            {
                case DemoPicture.Lena:
                    src = Resources.img_lena;
                    break;
                case DemoPicture.ColorChart:
                    src = Resources.img_demo_chart;
                    break;
                default:
                    // Any enum value other than the two handled cases, such as an integer cast to
                    // the enum, throws before any output is updated.
                    throw new System.ArgumentOutOfRangeException();
            }

            if (src != null)
            {
                // A new ARGBImage is built from the bitmap on every Work call, even when the
                // selection has not changed.
                image = new ARGBImage(src);
                imgOP.UpdateToken(image);
                widthOP.UpdateToken(image.Width);
                heightOP.UpdateToken(image.Height);
            }
            else
            {
                // Clearing image makes UpdatePreview drop the preview, so the custom area is
                // filled black.
                image = null;
                imgOP.UpdateTokenNotSet();
                widthOP.UpdateTokenNotSet();
                heightOP.UpdateTokenNotSet();
            }

            // Unlike in the pattern base class, the preview is rebuilt whether or not a
            // visualization exists.
            UpdatePreview();
        }

        private void UpdatePreview()
        {
            if (image != null && image.Width > 0 && image.Height > 0)
            {
                // This is nearest-neighbour sampling: a 512x512 image gives factors of 8, so
                // preview pixel (3, 5) reads source pixel (24, 40).
                float xfac = image.Width/64f;
                float yfac = image.Height/64f;

                byte[,] vsrcA = image.A;
                byte[,] vsrcR = image.R;
                byte[,] vsrcG = image.G;
                byte[,] vsrcB = image.B;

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

        /// <summary>
        /// Stretches the preview over the area, or fills the area black when there is no preview.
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
    }
}
