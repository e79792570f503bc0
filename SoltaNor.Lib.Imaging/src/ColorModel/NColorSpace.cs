/*
 * Publishes a predefined RGB color space chosen by name, with its white point, gamma companding,
 * name and description on separate outputs. The name input starts with sRGB as its default. Work
 * looks up the space and sends each part with the set's minimum state, stream and index. It then
 * keeps the space in a field and requests a repaint, so the custom area displays its name.
 */
#region

using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

#endregion

namespace SoltaNor.Lib.Imaging.ColorModel {
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NColorSpace : VisualNode {
        #region ctor

        /// <summary>
        /// Serves both as the initial port value and as the fallback when the input token holds no
        /// value.
        /// </summary>
        private const RgbColorSpaceName DEF_COLORSPACE = RgbColorSpaceName.sRGB;

        public NColorSpace() : base(true, false) {
            //  nameIp
            nameIp = new InPort(this, "name", new[] {typeof(RgbColorSpaceName)});

            //  spaceOp
            spaceOp = new OutPort(this, "colorSpace", typeof(RgbColorSpace));

            //  whitepointOp
            whitepointOp = new OutPort(this, "whitePoint", typeof(Whitepoint));

            //  gammaOp
            gammaOp = new OutPort(this, "gamma", typeof(GammaCompanding));

            //  captionOp
            captionOp = new OutPort(this, "caption", typeof(string));

            //  descriptionOp
            descriptionOp = new OutPort(this, "description", typeof(string));

            // attach extension for default port value persistence
            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            nameIp.UpdateToken(new Token(DEF_COLORSPACE));
        }

        #endregion

        #region prop

        private readonly InPort nameIp;

        private readonly OutPort spaceOp;

        private readonly OutPort whitepointOp;

        private readonly OutPort gammaOp;

        private readonly OutPort captionOp;

        private readonly OutPort descriptionOp;

        /// <summary>
        /// Holds the space from the last Work run, which PaintCustomArea reads. It is null until
        /// Work first runs.
        /// </summary>
        private RgbColorSpace space;

        #endregion

        public override void Work(TokenSet ts) {
            RgbColorSpaceName name = ts[nameIp].GetValue(DEF_COLORSPACE);
            TokenState tStateMin = ts.MinTokenState;
            Stream os = ts.StreamOfSet;
            long index = ts.IndexOfSet;

            // Resolves the enum value to the predefined space object through ByName.
            space = RgbColorSpace.ByName[name];

            spaceOp.UpdateToken(space, tStateMin, os, index);
            whitepointOp.UpdateToken(space.WhitePoint, tStateMin, os, index);
            gammaOp.UpdateToken(space.Gamma, tStateMin, os, index);
            captionOp.UpdateToken(space.Name, tStateMin, os, index);
            descriptionOp.UpdateToken(space.Description, tStateMin, os, index);

            // The repaint is requested after the field is updated, so the displayed name matches
            // the outputs.
            SafeRepaintCustomArea();
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            // size
            nVis.ClientWidth = 100;
            nVis.ClientHeight = 18;

            // port captions
            spaceOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            // Caption positions follow the output order, from 0 for colorSpace to 4 for
            // description.
            whitepointOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            gammaOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
            captionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 3));
            descriptionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 4));
        }


        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
            if (space != null) {
                // Draws the name centered on one line and cuts it with an ellipsis when it is too
                // wide for the area.
                g.DrawString(space.Name, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), area, new StringFormat {
                    FormatFlags = StringFormatFlags.NoWrap,
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                });
            }
        }
    }
}
