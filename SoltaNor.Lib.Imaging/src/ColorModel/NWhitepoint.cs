/*
 * Node that looks up a named standard white point and sends it out together with its name and
 * description as strings. Work reads the name, using D50 when it is absent, and resolves it. It
 * keeps the result in a field, updates all three outputs from that one object and requests a
 * repaint. PaintCustomArea then draws the stored name centered in the node's small custom area.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.ColorModel
{
    using System.Drawing;

    [ResourceNodeInfo("Imaging_ColorModel")]
    public class NWhitepoint : VisualNode
    {
        #region Constants

        /// <summary>
        /// Serves both as the port's initial token and as the fallback when the name token has no
        /// value.
        /// </summary>
        private const WhitePointName DEF_WHITEPOINT = WhitePointName.D50;

        #endregion


        private readonly InPort nameIp;
        private readonly OutPort whitepointOp;
        private readonly OutPort captionOp;
        private readonly OutPort descriptionOp;

        /// <summary>
        /// Holds the last resolved white point for painting. It stays null until Work first runs,
        /// and until then nothing is drawn.
        /// </summary>
        private Whitepoint whitePoint;

        public NWhitepoint()
            : base(true, false)
        {
            #region Port initialization

            nameIp = new InPort(this, "name", typeof(WhitePointName));
            whitepointOp = new OutPort(this, "whitePoint", typeof(Whitepoint));
            captionOp = new OutPort(this, "caption", typeof(string));
            descriptionOp = new OutPort(this, "description", typeof(string));
            AttachExtension(new InPortPersistenceExt());

            #endregion
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();

            nameIp.UpdateToken(new Token { Value = DEF_WHITEPOINT });
        }

        public override void Work(TokenSet ts)
        {
            // Uses D50 when the token carries no value.
            WhitePointName name = ts[nameIp].GetValue(DEF_WHITEPOINT);

            TokenState minState = ts.MinTokenState;
            Stream stream = ts.StreamOfSet;
            long setIndex = ts.IndexOfSet;

            // The lookup result feeds all three outputs, so the object, caption and description
            // always describe the same white point.
            whitePoint = Whitepoint.ByName[name];

            whitepointOp.UpdateToken(whitePoint, minState, stream, setIndex);
            captionOp.UpdateToken(whitePoint.Name, minState, stream, setIndex);
            descriptionOp.UpdateToken(whitePoint.Description, minState, stream, setIndex);

            // Redraws the node so the custom area shows the newly chosen name.
            SafeRepaintCustomArea();
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            // The client area is sized for a single line of text and no picture.
            nVis.ClientWidth = 64;
            nVis.ClientHeight = 18;

            whitepointOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            captionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            descriptionOp.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
        }

        protected override void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            if (whitePoint != null)
            {
                // NoWrap and ellipsis trimming keep long names on one line inside the 64x18 area,
                // centered both ways.
                g.DrawString(whitePoint.Name, pp.GetFont(ThemeFont.CustomArea), pp.GetBrush(ThemeColor.CustomAreaForeground), area,
                        new StringFormat() { FormatFlags = StringFormatFlags.NoWrap, Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter });
            }
        }
    }
}
