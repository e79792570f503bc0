/*
 * Crops a rectangle out of an 8-bit, 16-bit or float image. The constructor registers one
 * CalculateResult overload per pixel type with an ImageFilterHelper, and the helper's supported
 * types define what the source port accepts. Work stores the rect input in a field before calling
 * Process, because the callbacks receive only the matrix and read the region from that field.
 */
using System.Drawing;

using SoltaNor.Core;
using SoltaNor.Ext.Visual;

using SoltaNor.Types.Base;
using SoltaNor.Lib.Imaging.Filter;

namespace SoltaNor.Lib.Imaging
{
    [ResourceNodeInfo("Imaging")]
    public class NImagePart : VisualNode
    {
        private readonly InPort srcIP;
        private readonly InPort rectIP;
        private readonly OutPort resOP;

        private Rectangle rect;

        private readonly ImageFilterHelper filterHelper;

        public NImagePart()
            : base(true, false)
        {
            #region ImageFilterHelper generation

            filterHelper = new ImageFilterHelper();
            filterHelper.Filter8Bit = new ImageFilterHelper.ImageFilter<byte>(CalculateResult);
            filterHelper.Filter16Bit = new ImageFilterHelper.ImageFilter<ushort>(CalculateResult);
            filterHelper.Filter32Bit = new ImageFilterHelper.ImageFilter<float>(CalculateResult);

            #endregion

            rectIP = new InPort(this, "rect", typeof(Rectangle));

            srcIP = new InPort(this, "source", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "result", srcIP);

            AttachExtension(new InPortPersistenceExt());
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            rectIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
        }

        public override void Work(TokenSet ts)
        {
            // Without a rect token the empty rectangle at the origin is used, so the requested
            // region has width and height 0.
            rect = ts[rectIP].GetValue<Rectangle>(new Rectangle(0, 0, 0, 0));

            resOP.UpdateToken(filterHelper.Process(ts, srcIP));
        }

        /// <summary>
        /// The three overloads are identical apart from element type. Each copies the rect region
        /// out of the source with CopyRegion.
        /// </summary>
        private Matrix<byte> CalculateResult(Matrix<byte> source)
        {
            return source.CopyRegion(rect.X, rect.Y, rect.Width, rect.Height);
        }

        private Matrix<ushort> CalculateResult(Matrix<ushort> source)
        {
            return source.CopyRegion(rect.X, rect.Y, rect.Width, rect.Height);
        }

        private Matrix<float> CalculateResult(Matrix<float> source)
        {
            return source.CopyRegion(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
