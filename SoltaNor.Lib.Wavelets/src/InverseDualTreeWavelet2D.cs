/*
 * Reconstructs a float matrix from one low band and twelve magnitude/phase high bands with
 * DualTreeComplexWaveletTransform.Reconstruct2 and a biorthonormal wavelet. The input ports mirror
 * the outputs of NDTCWT2D, so those outputs can be wired across one to one. Work reconstructs only
 * when every token in the set is past NotSet and all thirteen band values are matrices; otherwise
 * the result is marked not set.
 */
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Wavelets
{
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NIDTCWT2D : VisualNode
    {
        private const CommonBiorthonormalWaveletNames DEF_WAVELET = CommonBiorthonormalWaveletNames.Antonini;

        private readonly InPort lowIP;
        /// <summary>
        /// Twelve inputs in interleaved pairs, with index 2i for the magnitude and 2i+1 for the
        /// phase of pair i+1, passed to Process in that order.
        /// </summary>
        private readonly InPort[] highIP;
        private readonly InPort waveletIP;

        private readonly OutPort resultOP;

        public NIDTCWT2D()
            : base(true, false)
        {
            lowIP = new InPort(this, "low", typeof(Matrix<float>));
            waveletIP = new InPort(this, "wavelet", typeof(CommonBiorthonormalWaveletNames));
            resultOP = new OutPort(this, "result", typeof(Matrix<float>));

            const int HIGH_PORT_PAIR_COUNT = 6;
            this.highIP = new InPort[HIGH_PORT_PAIR_COUNT * 2];

            for (int i = 0; i < this.highIP.Length / 2; i++)
            {
                this.highIP[i * 2 + 0] = new InPort(this, "high" + (i + 1) + "_magnitude", typeof(Matrix<float>));
                this.highIP[i * 2 + 1] = new InPort(this, "high" + (i + 1) + "_phase", typeof(Matrix<float>));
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
            lowIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            for (int i = 0; i < this.highIP.Length; i++)
                highIP[i].AttachExtension(new PortVisualization(PortOrientation.LEFT, i + 1));

            // The wavelet port sits at slot 100, below the thirteen band ports at slots 0 to 12.
            waveletIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 100));

            resultOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));

        }

        public override void Work(TokenSet ts)
        {
            #region Checks adn Assignment

            var widt = ts[waveletIP];

            var w = WaveletLoader.ToWavelet(widt.GetValue(DEF_WAVELET));

            var tl = ts[lowIP];

            // Passing null as the default makes a missing band show up as null, and the check
            // below then marks the result not set.
            var l = tl.GetValue<Matrix<float>>(null);

            var hs = new Matrix<float>[highIP.Length];
            for (int i = 0; i < highIP.Length; i++)
                hs[i] = ts[highIP[i]].GetValue<Matrix<float>>(null);

            #endregion

            // MinTokenState is tested here, not the MaxTokenState the forward nodes use, so every
            // token in the set must be past NotSet. The result still carries the highest state.
            if (ts.MinTokenState > TokenState.NotSet && l != null
                && hs.All(h => h != null))
            {
                #region Work

                var dest = Process(w, l, hs);

                resultOP.UpdateToken(dest, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);

                #endregion
            }
            else
                resultOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);

        }

        private static Matrix<float> Process(BiorthonormalWavelet wavelet, Matrix<float> low, Matrix<float>[] high)
        {
            var nCols = low.Width;
            var nRows = low.Height;

            if (nCols == 0 || nRows == 0)
                return low;

            var lowtmp = (float[,])low;
            var hightmp = high.Select(h => (float[,])h)
                .ToArray();

            // The low band and every high band are converted to float[,] for the call, and the
            // returned array is converted back to a Matrix<float>.
            return (Matrix<float>)DualTreeComplexWaveletTransform.Reconstruct2(wavelet, lowtmp, hightmp);
        }
    }
}
