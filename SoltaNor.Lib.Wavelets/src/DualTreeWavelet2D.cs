/*
 * Performs the same dual-tree complex wavelet decomposition as NDTCWTQShift2D, but takes a
 * biorthonormal wavelet choice. Work reads the source matrix and the wavelet port, then Process
 * runs DualTreeComplexWaveletTransform.Transform2. The low band and twelve magnitude/phase high
 * bands go out under the token set's highest state, stream and index, or every output is marked
 * not set.
 */
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Wavelets
{
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NDTCWT2D : VisualNode
    {
        /// <summary>
        /// Seeded into the wavelet port by OnInitPortDefaults and given to GetValue in Work as the
        /// fallback choice.
        /// </summary>
        private const CommonBiorthonormalWaveletNames DEF_WAVELET = CommonBiorthonormalWaveletNames.Antonini;

        private readonly InPort sourceIP;
        private readonly InPort waveletIP;

        private readonly OutPort lowOP;
        /// <summary>
        /// Interleaved magnitude/phase pairs: even indices hold magnitudes and odd indices hold
        /// phases. For example, high2_magnitude is at index 2 and high2_phase at index 3.
        /// </summary>
        private readonly OutPort[] highOP;

        public NDTCWT2D()
            : base(true, false)
        {
            sourceIP = new InPort(this, "source", typeof(Matrix<float>));
            waveletIP = new InPort(this, "wavelet", typeof(CommonBiorthonormalWaveletNames));
            lowOP = new OutPort(this, "low", typeof(Matrix<float>));

            const int HIGH_PORT_PAIR_COUNT = 6;
            this.highOP = new OutPort[HIGH_PORT_PAIR_COUNT * 2];

            for (int i = 0; i < this.highOP.Length / 2; i++)
            {
                this.highOP[i * 2 + 0] = new OutPort(this, "high" + (i + 1) + "_magnitude", typeof(Matrix<float>));
                this.highOP[i * 2 + 1] = new OutPort(this, "high" + (i + 1) + "_phase", typeof(Matrix<float>));
            }

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            waveletIP.UpdateToken(new Token(DEF_WAVELET, TokenState.Valid));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));

            waveletIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));

            lowOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            // Slots 1 to 12 on the right follow the low port at slot 0, in the same order the high
            // array is filled.
            for (int i = 0; i < this.highOP.Length; i++)
                highOP[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i + 1));
        }

        public override void Work(TokenSet ts)
        {
            var src = ts[sourceIP];

            // The biorthonormal name is resolved before the token state is tested, so it is
            // resolved even when the outputs end up not set.
            var wavelet = WaveletLoader.ToWavelet(ts[waveletIP].GetValue(DEF_WAVELET));

            // A source that is set but not a float matrix marks every output not set.
            if (ts.MaxTokenState > TokenState.NotSet)
            {
                if (sourceIP.SupportedDataType == typeof(Matrix<float>)
                    && src.Value is Matrix<float>)
                {
                    Process((Matrix<float>)src.Value, wavelet, out var lowpass, out var highpass);
                    lowOP.UpdateToken(lowpass, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                    // highpass[i] goes to highOP[i] without remapping, so the transform's high
                    // array order must match the interleaved port order.
                    for (int i = 0; i < highpass.Length; i++)
                        highOP[i].UpdateToken(highpass[i], ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                }
                else
                {
                    lowOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                    foreach (var item in highOP)
                        item.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                }
            }
            else
            {
                lowOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                foreach (var item in highOP)
                    item.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        private static void Process(Matrix<float> src, BiorthonormalWavelet wavelet, out Matrix<float> low, out Matrix<float>[] high)
        {
            var nCols = src.Width;
            var nRows = src.Height;

            // With zero width or height, no transform runs. The twelve high entries all point at
            // the single empty low matrix, one per output port.
            if (nCols == 0 || nRows == 0)
            {
                low = new Matrix<float>(0, 0);
                high = new Matrix<float>[12];
                for (int i = 0; i < high.Length; i++)
                    high[i] = low;
                return;
            }

            // The float[,] conversion feeds the transform, and each returned array is wrapped in a
            // new Matrix<float>.
            DualTreeComplexWaveletTransform.Transform2((float[,])src, wavelet, out var lowtmp, out var hightmp);
            low = new Matrix<float>(lowtmp);
            high = hightmp.Select(m => new Matrix<float>(m))
                .ToArray();
        }
    }
}
