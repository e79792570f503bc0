/*
 * Applies a TransferFunction received on a port to every pixel of an 8-, 16- or 32-bit image. Work
 * wraps the function in a SpeedTransfer with 1024 samples and the clip flags and stores it in a
 * field. The filter helper then dispatches by pixel type to one of three map methods, all of which
 * read that field. Without a function, the source token is passed through unchanged.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Levels {
    [ResourceNodeInfo("Imaging_Levels")]
    public class NTransfer : VisualNode {
        readonly InPort srcIP;
        readonly InPort transIP;
        readonly InPort clipInIP;
        readonly InPort clipOutIP;

        readonly OutPort resOP;

        /// <summary>
        /// Set in Work before filterHelper.Process runs, which is what lets the three filter
        /// methods share it.
        /// </summary>
        SpeedTransfer speedTransfer;

        readonly ImageFilterHelper filterHelper;

        public NTransfer() : base(true, false) {
            filterHelper = new ImageFilterHelper {
                Filter8Bit = ApplySpeedTransfer8Bit,
                Filter16Bit = ApplySpeedTransfer16Bit,
                Filter32Bit = ApplySpeedTransfer32Bit
            };
            transIP = new InPort(this, "transferFunction", typeof (TransferFunction));
            clipInIP = new InPort(this, "clipIn", typeof (bool));
            clipOutIP = new InPort(this, "clipOut", typeof (bool));
            srcIP = new InPort(this, "source", filterHelper.SupportedTypes);
            resOP = new OutPort(this, "result", srcIP);

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults() {
            base.OnInitPortDefaults();

            // Clipping of input and output defaults to on, matching the fallback used in Work.
            clipInIP.UpdateToken(new Token(true));
            clipOutIP.UpdateToken(new Token(true));
        }

        protected override void InitVisualization(NodeVisualization nVis) {
            srcIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            transIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            clipInIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            clipOutIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
        }

        public override void Work(TokenSet ts) {
            TransferFunction trans = ts[transIP].GetValue<TransferFunction>(null);

            // A missing function passes the source token on as it is, rather than marking the
            // result not set.
            if (trans == null) {
                resOP.UpdateToken(ts[srcIP]);
                return;
            }

            bool clipIn = ts[clipInIP].GetValue(true);
            bool clipOut = ts[clipOutIP].GetValue(true);

            speedTransfer = new SpeedTransfer(trans,1024) {
                ClipIn = clipIn,
                ClipOut = clipOut
            };

            resOP.UpdateToken(filterHelper.Process(ts, srcIP));
        }

        /// <summary>
        /// Each filter maps pixels one by one through the same SpeedTransfer; only the element type
        /// differs between the three.
        /// </summary>
        Matrix<byte> ApplySpeedTransfer8Bit(Matrix<byte> src) {
            return src.Map(speedTransfer.ApplyTo);
        }

        Matrix<ushort> ApplySpeedTransfer16Bit(Matrix<ushort> src) {
            return src.Map(speedTransfer.ApplyTo);
        }

        Matrix<float> ApplySpeedTransfer32Bit(Matrix<float> src) {
            return src.Map(speedTransfer.ApplyTo);
        }
    }
}
