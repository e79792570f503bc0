/*
 * Publishes a predefined gamma companding chosen by name, together with its name and description.
 * The name input starts with sRGB as its default. Work resolves the name and sends all three
 * outputs with the set's minimum state, stream and index. It then keeps the companding in a field
 * and requests a repaint, so the custom area shows its name.
 */
#region

using System.Drawing;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

#endregion

namespace SoltaNor.Lib.Imaging.ColorModel {
    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NGammaCompanding : VisualNode {

        #region ctor

        /// <summary>
        /// Serves both as the initial port value and as the fallback when the input token holds no
        /// value.
        /// </summary>
        private const GammaCompandingName DEF_GAMMA = GammaCompandingName.sRGB;

        public NGammaCompanding() : base(true, false) {
            //  nameIp
            nameIp = new InPort(this, "name", new[] {typeof(GammaCompandingName)});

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

            // The name input receives its sRGB default after the base defaults are set.
            nameIp.UpdateToken(new Token(DEF_GAMMA));
        }

        #endregion

        #region prop

        private readonly InPort nameIp;

        private readonly OutPort gammaOp;

        private readonly OutPort captionOp;

        private readonly OutPort descriptionOp;

        /// <summary>
        /// Holds the companding from the last Work run, which PaintCustomArea reads. It is null
        /// until Work first runs, and nothing is drawn before then.
        /// </summary>
        private GammaCompanding gamma;

        #endregion

        public override void Work(TokenSet ts) {
            GammaCompandingName name = ts[nameIp].GetValue(DEF_GAMMA);
            TokenState tStateMin = ts.MinTokenState;
            Stream os = ts.StreamOfSet;
            long index = ts.IndexOfSet;


            // Resolves the enum value to the predefined companding object through ByName.
            gamma = GammaCompanding.ByName[name];

            gammaOp.UpdateToken(gamma, tStateMin, os, index);
            captionOp.UpdateToken(gamma.Name, tStateMin, os, index);
            descriptionOp.UpdateToken(gamma.Description, tStateMin, os, index);

            // The repaint is requested after the field is updated, so the displayed name matches
            // the outputs.
            SafeRepaintCustomArea();
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            base.InitVisualization(nVis);

            // size
            nVis.ClientWidth = 64;
            nVis.ClientHeight = 18;

            // port captions
            gammaOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            // Caption positions follow the output order, from 0 for gamma to 2 for description.
            captionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            descriptionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
        }


        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp) {
            if (gamma != null) {
                // Draws the name centered on one line and cuts it with an ellipsis when it is too
                // wide for the area.
                g.DrawString(gamma.Name, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), area, new StringFormat {
                    FormatFlags = StringFormatFlags.NoWrap,
                    Alignment = StringAlignment.Center,
                    LineAlignment = StringAlignment.Center,
                    Trimming = StringTrimming.EllipsisCharacter
                });
            }
        }
    }
}
