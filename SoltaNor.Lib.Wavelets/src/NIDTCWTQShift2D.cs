/*
 * A dataflow node that rebuilds an image from one level of Q-shift dual-tree complex wavelet
 * coefficients. It takes a low image, twelve high images as alternating magnitude and phase ports,
 * and a Q-shift wavelet name. It converts these to float arrays and runs
 * DualTreeComplexWaveletTransform.Reconstruct2. It emits the result, or a not-set token when any
 * input is missing.
 */
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Wavelets
{
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NIDTCWTQShift2D : VisualNode
    {
        #region Init

        private const CommonQShiftWaveletNames DEF_WAVELET = CommonQShiftWaveletNames.QShift6;

        readonly InPort lowIP;
        readonly InPort[] highIP;
        readonly InPort waveletIP;
        readonly OutPort resultOP;

        public NIDTCWTQShift2D()
            : base(true, false)
        {
            lowIP = new InPort(this, "low", typeof(Matrix<float>));
            waveletIP = new InPort(this, "wavelet", typeof(CommonQShiftWaveletNames));
            resultOP = new OutPort(this, "result", typeof(Matrix<float>));
            // Port 2i holds high i+1's magnitude and port 2i+1 its phase, the same order
            // Transform2 writes and Reconstruct2 reads.
            highIP = new InPort[12];
            for (int i = 0; i < highIP.Length / 2; i++)
            {
                highIP[i * 2] = new InPort(this, $"high{i + 1}_magnitude", typeof(Matrix<float>));
                highIP[i * 2 + 1] = new InPort(this, $"high{i + 1}_phase", typeof(Matrix<float>));
            }

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            waveletIP.UpdateToken(new Token(DEF_WAVELET, TokenState.Valid));
        }

        #region Visualization

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);
            lowIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 0));
            for (int i = 0; i < highIP.Length; i++)
            {
                highIP[i].AttachExtension(new PortVisualization(PortOrientation.TOP, i + 1));
            }
            waveletIP.AttachExtension(new PortVisualization(PortOrientation.TOP, 100));
            resultOP.AttachExtension(new PortVisualization(PortOrientation.BOTTOM, 0));
        }

        #endregion

        #endregion

        public override void Work(TokenSet ts)
        {
            var waveletT = ts[waveletIP];
            // The wavelet token falls back to DEF_WAVELET. low and each high default to null,
            // which the checks below turn into a not-set output.
            QShiftWavelet? wavelet = WaveletLoader.ToWavelet(waveletT.GetValue(DEF_WAVELET));

            var lowT = ts[lowIP];
            var low = lowT.GetValue<Matrix<float>>(null);
            var high = new Matrix<float>[highIP.Length];

            for (int i = 0; i < highIP.Length; i++)
            {
                high[i] = ts[highIP[i]].GetValue<Matrix<float>>(null);
            }

            // The minimum token state must be above NotSet, and low plus all twelve high matrices
            // must be present. Otherwise result is marked not set for the same stream and set
            // index.
            if (ts.MinTokenState > TokenState.NotSet && low is not null)
            {
                if (high.All(h => h is not null))
                {
                    var res = Process(wavelet!, low, high);
                    // The output takes the highest token state among the inputs.
                    resultOP.UpdateToken(res, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                }
                else resultOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
            else resultOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
        }


        /// <summary>
        /// An empty low image is returned unchanged, with no reconstruction. Otherwise the matrices
        /// are cast to float[,] and the rebuilt array is cast back.
        /// </summary>
        private static Matrix<float> Process(QShiftWavelet wavelet, Matrix<float> low, Matrix<float>[] high)
        {
            var width = low.Width;
            var heigth = low.Height;

            if (width == 0 || heigth == 0)
                return low;

            var lo = (float[,])low;
            var hi = high.Select(h => (float[,])h).ToArray();

            var m = DualTreeComplexWaveletTransform.Reconstruct2(wavelet, lo, hi);
            return (Matrix<float>)m;
        }
    }
}
