using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Wavelets.Properties;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using WaveletStudio;
using WaveletStudio.SignalExtension;
using WaveletStudio.Wavelet;

namespace SoltaNor.Lib.Wavelets
{
    /// <summary>
    /// Implements a single-level, separable 2D discrete wavelet transform (DWT).
    /// </summary>
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NDWT2D : VisualNode
    {
        /// <summary>
        /// The default decomposition wavelet
        /// </summary>
        private const CommonMotherWaveletNames DEF_WAVELET = CommonMotherWaveletNames.haar;

        /// <summary>
        /// The default extension mode
        /// </summary>
        private const ExtensionMode DEF_EXTENSION = ExtensionMode.SymmetricHalfPoint;

        //
        // Ports
        //

        private readonly InPort sourceIP;
        private readonly InPort waveletIP;
        private readonly InPort extensionIP;
        private readonly OutPort hhOP;
        private readonly OutPort hgOP;
        private readonly OutPort ghOP;
        private readonly OutPort ggOP;

        public NDWT2D()
            : base(true, false) //have OP changed 
        {
            // Port names and types are the node's external contract; the four outputs are the 2D
            // sub-bands, H meaning low-pass and G high-pass, first letter along rows, second along
            // columns.
            sourceIP = new InPort(this, "source", typeof(Matrix<float>));
            waveletIP = new InPort(this, "wavelet", typeof(CommonMotherWaveletNames));
            extensionIP = new InPort(this, "extension", typeof(ExtensionMode));
            hhOP = new OutPort(this, "HH", typeof(Matrix<float>));
            hgOP = new OutPort(this, "HG", typeof(Matrix<float>));
            ghOP = new OutPort(this, "GH", typeof(Matrix<float>));
            ggOP = new OutPort(this, "GG", typeof(Matrix<float>));

            // Keeps the wavelet and extension inputs stored with the node so a chosen setting
            // survives reload.
            AttachExtension(new InPortPersistenceExt());
        }

        /// <summary>
        /// Defines port initialization in non-collection event case. Should be invoked before adding event handlers.
        /// </summary>
        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            // Same value as DEF_WAVELET; both must change together or an unset token and a fresh
            // node disagree.
            waveletIP.UpdateToken(new Token(CommonMotherWaveletNames.haar));
            extensionIP.UpdateToken(new Token(DEF_EXTENSION));
        }

        /// <summary>
	    /// Assign general visualization properties.
	    /// </summary>
	    protected override void InitVisualization(NodeVisualization nVis)
        {
            // first call base to handle constraints
            base.InitVisualization(nVis);

            sourceIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            waveletIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            extensionIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
            hhOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
            hgOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 1));
            ghOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 2));
            ggOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 3));
        }

        /// <summary>
        /// Defines the node's behavior when activated.
        /// </summary>
        /// <param name="ts">The token set of the activation.</param>
        public override void Work(TokenSet ts)
        {
            Token srcTok = ts[sourceIP];

            //get wavelet name code
            Token wavelTok = ts[waveletIP];
            MotherWavelet wavelet = Helper.ToMotherWavelet(wavelTok.GetValue(DEF_WAVELET));

            //get extension mode
            ExtensionMode extension = ts[extensionIP].GetValue(DEF_EXTENSION);

            // When no input token carries a set state, every output is marked not set for this
            // stream and index so downstream nodes waiting on this activation can proceed.
            if ((int)ts.MaxTokenState <= (int)TokenState.NotSet)
            {
                // any network is waiting on this idle node so update all output tokens
                hhOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                hgOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                ghOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                ggOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                return;
            }

            // A source that is not a float matrix marks every output not set for this
            // activation.
            if (sourceIP.SupportedDataType == typeof(Matrix<float>) && srcTok.Value is Matrix<float>)
            {
                Matrix<float> hh;
	            Matrix<float> hg;
	            Matrix<float> gh;
	            Matrix<float> gg;
	            Process((Matrix<float>)srcTok.Value, wavelet, extension,
                    out hh, out hg, out gh, out gg);
                hhOP.UpdateToken(hh, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                hgOP.UpdateToken(hg, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                ghOP.UpdateToken(gh, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                ggOP.UpdateToken(gg, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
            }
            else
            {
                hhOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                hgOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                ghOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
                ggOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        /// <summary>
        /// Separable transform: one DWT level per source row, then one per column of each
        /// intermediate band. Output width and height come from the wavelet library's coefficient
        /// lengths, so they depend on filter length and extension mode, not simply half the input.
        /// </summary>
        private static void Process(Matrix<float> src, MotherWavelet wavelet, ExtensionMode extension,
            out Matrix<float> hh, out Matrix<float> hg, out Matrix<float> gh, out Matrix<float> gg)
        { 
            int nCols = src.Width;
            int nRows = src.Height;
            hh = hg = gh = gg = null;

            //handle the situation of zero sizes
            if (nCols == 0 || nRows == 0)
            {
                // An empty source yields four shared empty matrices instead of reaching the DWT,
                // which would get a zero-length signal.
                hh = hg = gh = gg = new Matrix<float>(0, 0);
                return;
            }

            // write each row DWT into the corresponding row of tmpH and tmpG
            Matrix<double> tmpH = null; // first intialized within loop in iteration 1
            Matrix<double> tmpG = null;

            // One buffer is reused for every row; the Signal wraps it once, and each row
            // overwrites it before the transform.
            double[] rowValues = new double[nCols];
	        Signal signal = new Signal(rowValues);
	        int nNewCols = 0;
            for (int jj = 0; jj < nRows; jj++) // loop through source rows
            {
                for (int ii = 0; ii < nCols; ii++) // extract source row to signal
                    rowValues[ii] = src[ii, jj];
                
                DecompositionLevel decLev = DWT.ExecuteDWT(signal, wavelet, 1, extension)[0];
		        double[] rowCoeffH = decLev.Approximation; // low frequv. to average 
                double[] rowCoeffG = decLev.Details; // high frequ. to differences

                // Every row has the same length, so the first row's coefficient count fixes tmpH
                // and tmpG's width for all rows.
                nNewCols = rowCoeffH.Length;
                // initialize on the fly when correct number of columns is known
                if (tmpH == null)
                {
                    tmpH = new Matrix<double>(nNewCols, nRows);
                    tmpG = new Matrix<double>(nNewCols, nRows);
                }
                // Approximation and Details are assumed equal in length; the loop indexes both
                // with the approximation count.
                for (int ii = 0; ii < nNewCols; ii++)
                { // write coefficients to the result matrixes
                    tmpH[ii, jj] = rowCoeffH[ii];
                    tmpG[ii, jj] = rowCoeffG[ii];
                }
            }

            // Transform intermediate values to result rows
            Matrix<float> retHH = null;
	        Matrix<float> retHG = null; // first intialized within loop in iteration 1
            Matrix<float> retGH = null;
	        Matrix<float> retGG = null;
            // The low and high row bands are column-transformed concurrently. Each branch writes
            // only its own two result matrices and has its own buffer, so they share only
            // read-only data.
            Parallel.Invoke(
                () => 
                {
                    double[] colValues = new double[nRows];
                    Signal colSignal = new Signal(colValues);
                    // Here jj walks columns of the intermediate band (its first index) and ii
                    // walks rows, transposing the row pass's layout.
                    for (int jj = 0; jj < nNewCols; jj++)
                    { // loop through tmpH rows
                        for (int ii = 0; ii < nRows; ii++) // copy tmpH row to colValues
                            colValues[ii] = tmpH[jj, ii];
                
                        DecompositionLevel decLev = DWT.ExecuteDWT(colSignal, wavelet, 1, extension)[0];
                        double[] colCoeffH = decLev.Approximation;
                        double[] colCoeffG = decLev.Details;
                        int nFinalCols = colCoeffH.Length;

                        if (retHH == null)
                        { // on first column-wave initialize retHH, retHG
                            retHH = new Matrix<float>(nNewCols, nFinalCols);
                            retHG = new Matrix<float>(nNewCols, nFinalCols);
                        }

                        for (int ii = 0; ii < nFinalCols; ii++)
                        { // write coefficients to the result matrixes
                            // Low-low coefficients are halved only; the three detail bands are
                            // halved and offset by 0.5 so a zero coefficient shows mid-grey, e.g.
                            // a detail of -0.4 becomes 0.3.
                            retHH[jj, ii] = 0.5f * (float)colCoeffH[ii];
                            retHG[jj, ii] = 0.5f * (float)colCoeffG[ii] + 0.5f; 
                        }
                    }
                },
                () =>
                {
                    double[] colValues = new double[nRows];
                    Signal colSignal = new Signal(colValues);
                    for (int jj = 0; jj < nNewCols; jj++)
                    { // loop through tmpG rows
                        for (int ii = 0; ii < nRows; ii++) // copy tmpG row to colValues
                            colValues[ii] = tmpG[jj, ii];
                
                        DecompositionLevel decLev = DWT.ExecuteDWT(colSignal, wavelet, 1, extension)[0];
                        double[] colCoeffH = decLev.Approximation;
                        double[] colCoeffG = decLev.Details;
                        int nFinalCols = colCoeffH.Length;

                        if (retGH == null)
                        { // on first column-wave initialize retGH, retGG
                            retGH = new Matrix<float>(nNewCols, nFinalCols);
                            retGG = new Matrix<float>(nNewCols, nFinalCols);
                        }

                        for (int ii = 0; ii < nFinalCols; ii++)
                        { // write coefficients to the result matrixes
                            // GH gets the offset even though it is a column approximation, because
                            // its row pass was already high-pass.
                            retGH[jj, ii] = 0.5f * (float)colCoeffH[ii] + 0.5f;
                            retGG[jj, ii] = 0.5f * (float)colCoeffG[ii] + 0.5f; 
                        }
                    }
                }
            );

            // Empty-size output was returned earlier, so with nRows and nCols above zero both
            // loops ran at least once and these are non-null.
            hh = retHH;
            hg = retHG;
            gh = retGH;
            gg = retGG;
        }
    }
}
