/*
 * Splits a float matrix into one low band and twelve high bands with a two-dimensional dual-tree
 * complex wavelet transform, using a q-shift wavelet. Work resolves the wavelet choice, checks the
 * incoming token and passes the matrix to Process. Process converts it to a float[,], calls
 * DualTreeComplexWaveletTransform.Transform2 and wraps each result back into a Matrix<float>.
 * Every output carries the token set's highest state, stream and index.
 */
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Wavelets
{
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NDTCWTQShift2D : VisualNode
    {
        /// <summary>
        /// OnInitPortDefaults writes this into the wavelet port, and Work passes it to GetValue as
        /// the fallback value.
        /// </summary>
        private const CommonQShiftWaveletNames DEF_WAVELET = CommonQShiftWaveletNames.QShift6;

        private readonly InPort sourceIP;
        private readonly InPort waveletIP;

        private readonly OutPort lowOP;
        /// <summary>
        /// Twelve ports in magnitude/phase pairs, interleaved so pair i+1 sits at indices 2i and
        /// 2i+1. For example, high3_magnitude is at index 4 and high3_phase at index 5.
        /// </summary>
        private readonly OutPort[] highOP;

        public NDTCWTQShift2D()
            : base(true, false)
        {
            sourceIP = new InPort(this, "source", typeof(Matrix<float>));
            waveletIP = new InPort(this, "wavelet", typeof(CommonQShiftWaveletNames));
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
            // The high ports take right-side slots 1 to 12, after the low port at slot 0, and keep
            // the interleaved pair order.
            for (int i = 0; i < this.highOP.Length; i++)
                highOP[i].AttachExtension(new PortVisualization(PortOrientation.RIGHT, i + 1));
        }

        public override void Work(TokenSet ts)
        {
            var src = ts[sourceIP];

            // The wavelet is resolved before any state check, so this runs on every call,
            // including calls that end with not-set outputs.
            var wavelet = WaveletLoader.ToWavelet(ts[waveletIP].GetValue(DEF_WAVELET));

            // When the source exists but is not a float matrix, every output is marked not set.
            if (ts.MaxTokenState > TokenState.NotSet)
            {
                if (sourceIP.SupportedDataType == typeof(Matrix<float>)
                    && src.Value is Matrix<float>)
                {
                    Process((Matrix<float>)src.Value, wavelet, out var lowpass, out var highpass);
                    lowOP.UpdateToken(lowpass, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                    // highpass[i] feeds highOP[i] one to one, so the order of the transform's high
                    // array decides which band lands on which named port.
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

        private static void Process(Matrix<float> src, QShiftWavelet wavelet, out Matrix<float> low, out Matrix<float>[] high)
        {
            var nCols = src.Width;
            var nRows = src.Height;

            // An empty source skips the transform. Twelve high entries are still produced to match
            // the port count, and all of them refer to the same empty low matrix.
            if (nCols == 0 || nRows == 0)
            {
                low = new Matrix<float>(0, 0);
                high = new Matrix<float>[12];
                for (int i = 0; i < high.Length; i++)
                    high[i] = low;
                return;
            }

            // The explicit cast turns the matrix into a float[,] for the transform. Each returned
            // array is wrapped again before it leaves the node.
            DualTreeComplexWaveletTransform.Transform2((float[,])src, wavelet, out var lowtmp, out var hightmp);
            low = new Matrix<float>(lowtmp);
            high = hightmp.Select(m => new Matrix<float>(m))
                .ToArray();
        }
    }
}
