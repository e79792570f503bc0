/*
 * Rebuilds an image from four one-level 2D discrete wavelet bands (HH, HG, GH, GG) through a
 * chosen mother wavelet and convolution mode. Work runs only when a new token arrives and needs
 * all four band inputs to be float matrices. Process first reconstructs along each column's values
 * in two parallel actions: one combines HH with HG and the other combines GH with GG. It then runs
 * a second inverse pass across the columns of those two intermediate results to produce the output
 * matrix.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WaveletStudio.Functions;

namespace SoltaNor.Lib.Wavelets
{
    using SoltaNor.Core;
    using SoltaNor.Ext.Visual;
    using SoltaNor.Types.Base;

    using WaveletStudio.Wavelet;

    /// <summary>
    /// 2D DWT inverse transform
    /// </summary>
    [ResourceNodeInfo("Imaging_Wavelets")]
    public class NIDWT2D : VisualNode
    {
        private const CommonMotherWaveletNames DEF_WAVELET = CommonMotherWaveletNames.haar;
        /// <summary>
        /// Seeded into the convolution port by OnInitPortDefaults and used as the fallback when
        /// that port's value is read.
        /// </summary>
        private const ConvolutionModeEnum DEF_CONVOLUTION = ConvolutionModeEnum.ManagedFFT;

        private readonly InPort waveletIP;
        private readonly InPort convolutionIP;
        /// <summary>
        /// The four band ports are the only ones registered as stream inputs in the constructor.
        /// They are synchronized by index group, while the wavelet and convolution ports are not
        /// registered.
        /// </summary>
        private readonly InPort hhIP;
        private readonly InPort hgIP;
        private readonly InPort ghIP;
        private readonly InPort ggIP;

        private readonly OutPort resultOP;

        public NIDWT2D()
            : base(true, false)
        {
            waveletIP = new InPort(this, "wavelet", typeof(CommonMotherWaveletNames));
            convolutionIP = new InPort(this, "convolution", typeof(ConvolutionModeEnum));

            hhIP = new InPort(this, "HH", typeof(Matrix<float>));
            hgIP = new InPort(this, "HG", typeof(Matrix<float>));
            ghIP = new InPort(this, "GH", typeof(Matrix<float>));
            ggIP = new InPort(this, "GG", typeof(Matrix<float>));

            resultOP = new OutPort(this, "result", typeof(Matrix<float>));

            AttachExtension(new InPortPersistenceExt());

            SynchronizationMode = SynchronizationMode.IndexGroup;
            RegisterStreamInPorts(hhIP, hgIP, ghIP, ggIP);
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            waveletIP.UpdateToken(new Token(DEF_WAVELET, TokenState.Valid));
            convolutionIP.UpdateToken(new Token(DEF_CONVOLUTION, TokenState.Valid));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            base.InitVisualization(nVis);

            hhIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            hgIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            ghIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
            ggIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 3));
            waveletIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            convolutionIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));

            resultOP.AttachExtension(new PortVisualization(PortOrientation.RIGHT, 0));
        }

        public override void Work(TokenSet ts)
        {
            // Return if the token set holds no new token.
            if (!ts.HasNewToken)
                return;

            #region Checks adn Assignment

            var thh = ts[hhIP];
            // The local names are crossed: tgh holds the HG port and thg holds the GH port.
            // Because gh and hg are then passed in the order Process declares hg and gh, the HG
            // port still reaches the hg parameter and the GH port the gh parameter.
            var tgh = ts[hgIP];
            var thg = ts[ghIP];
            var tgg = ts[ggIP];

            var wt = ts[waveletIP];

            var w = Helper.ToMotherWavelet(wt.GetValue(CommonMotherWaveletNames.haar));
            var conv = ts[convolutionIP].GetValue(DEF_CONVOLUTION);

            #endregion

            // Test whether any token is set.
            if (ts.MaxTokenState > TokenState.NotSet
                && hhIP.SupportedDataType == typeof(Matrix<float>))
            {
                #region 

                // A value that is missing or not a Matrix<float> becomes null here. Any null band
                // sends the result to not set instead of calling Process.
                var hh = thh.Value as Matrix<float>;
                var gh = tgh.Value as Matrix<float>;
                var hg = thg.Value as Matrix<float>;
                var gg = tgg.Value as Matrix<float>;

                if (hh != null && gh != null && hg != null && gg != null)
                {
                    var dest = Process(hh, gh, hg, gg, w, conv);

                    resultOP.UpdateToken(dest, ts.MaxTokenState, ts.StreamOfSet, ts.IndexOfSet);
                }
                else resultOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);

                #endregion
            }
            else resultOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
        }

        private static Matrix<float> Process(Matrix<float> hh, Matrix<float> hg, Matrix<float> gh, Matrix<float> gg, MotherWavelet wavelet, ConvolutionModeEnum convolution)
        {
            // Mismatched band sizes are cropped to the smallest common size. For example, bands 64
            // and 60 columns wide give nCols = 60, and the extra columns are ignored.
            int nCols = Math.Min(hh.Width, Math.Min(hg.Width, Math.Min(gh.Width, gg.Width)));
            int nRows = Math.Min(hh.Height, Math.Min(hg.Height, Math.Min(gh.Height, gg.Height)));

            if (nCols == 0 || nRows == 0)
                return new Matrix<float>(0, 0);

            Matrix<double> tmpH = null;
            Matrix<double> tmpG = null;
            int rows = 0;
            // Parallel.Invoke returns only after both actions finish, so the column pass below
            // sees tmpH, tmpG and rows fully written. Both actions write the shared rows variable.
            Parallel.Invoke(() =>
                {
                    #region IDWT on each row of the HP wavelet

                    var currentApprox = new double[nRows];
                    var currentDetail = new double[nRows];
                    var decLevel = new DecompositionLevel
                    {
                        Approximation = currentApprox,
                        Details = currentDetail
                    };
                    // The same approximation and detail arrays are refilled for every column, so
                    // the single DecompositionLevel in this list always describes the current
                    // column.
                    var decompositionLevel = new List<DecompositionLevel> { decLevel };

                    int len = 0;

                    // For each column in HH and HG tranposed.
                    for (int col = 0; col < nCols; col++)
                    {
                        // Prepare the current approximations and detail vectos.
                        for (int row = 0; row < nRows; row++)
                        {
                            // Approximation values are doubled. For example, a stored 0.4 becomes
                            // 0.8.
                            currentApprox[row] = hh[col, row] * 2;
                            // Detail values are shifted down by 0.5 and then doubled. For example,
                            // a stored 0.75 becomes 0.5 and a stored 0.5 becomes 0.
                            currentDetail[row] = (hg[col, row] - 0.5f) * 2;
                        }
                        // Inverse of the DWT with parameter level equal to 0 to make full reconstruction.
                        var idwt = DWT.ExecuteIDWT(decompositionLevel, wavelet, 0, convolution);
                        // tmpH is sized from the first column's result length. Every later column
                        // is copied using that same len.
                        if (tmpH == null)
                        {
                            len = idwt.Length;
                            tmpH = new Matrix<double>(nCols, len);
                        }
                        for (int row = 0; row < len; row++)
                        {
                            tmpH[col, row] = idwt[row];
                        }
                    }

                    // This length becomes the row count of the second pass and the height of the
                    // output.
                    rows = len;

                    #endregion
                },
                () =>
                {
                    #region IDWT on each row of the GP wavelet

                    double[] approximations = new double[nRows];
                    double[] details = new double[nRows];
                    DecompositionLevel decLevel = new DecompositionLevel()
                    {
                        Approximation = approximations,
                        Details = details
                    };
                    List<DecompositionLevel> decompositionLevel = new List<DecompositionLevel>() { decLevel };

                    int len = 0;

                    // For each column in GH and GG tranposed.
                    for (int col = 0; col < nCols; col++)
                    {
                        // Prepare the current approximations and detail vectos.
                        for (int row = 0; row < nRows; row++)
                        {
                            // Here both GH and GG are treated as offset bands. Each value is moved
                            // from around 0.5 to around zero and doubled, so 0.25 becomes -0.5.
                            approximations[row] = (gh[col, row] - 0.5f) * 2;
                            details[row] = (gg[col, row] - 0.5f) * 2;
                        }
                        // Inverse of the DWT with parameter level equal to 0 to make full reconstruction.
                        var idwt = DWT.ExecuteIDWT(decompositionLevel, wavelet, 0, convolution);
                       // tmpG is sized from the first column's result length, the same way tmpH is
                       // in the other action.
                       if (tmpG == null)
                        {
                            len = idwt.Length;
                            tmpG = new Matrix<double>(nCols, len);
                        }
                        for (int row = 0; row < len; row++)
                        {
                            tmpG[col, row] = idwt[row];
                        }
                    }
                    rows = len;

                    #endregion
                });

            Matrix<float> output = null;

            #region IDWT on each columns

            var currApprox = new double[nCols];
            var currDetails = new double[nCols];
            DecompositionLevel decompLevel = new DecompositionLevel()
            {
                Approximation = currApprox,
                Details = currDetails
            };
            var decLevels = new List<DecompositionLevel> { decompLevel };

            int outLen = 0;

            // For each row intmpH and tmpG.
            for (int row = 0; row < rows; row++)
            {
                // Prepare the current approximations and detail vectos.
                for (int col = 0; col < nCols; col++)
                {
                    // For each intermediate row, tmpH supplies the approximation and tmpG the
                    // details. This combines the two half-reconstructions across all nCols
                    // columns.
                    currApprox[col] = tmpH[col, row];
                    currDetails[col] = tmpG[col, row];
                }

                // Inverse of the DWT with parameter level equal to 0 to make full reconstruction.
                var finalArray = DWT.ExecuteIDWT(decLevels, wavelet, 0, convolution);

                // The output is allocated on the first row, with width equal to the first result
                // length and height equal to the intermediate row count.
                if (output == null)
                {
                    outLen = finalArray.Length;
                    output = new Matrix<float>(outLen, rows);
                }

                //Assigning the idwt values rows
                for (int i = 0; i < outLen; i++)
                {
                    // The double result is narrowed to float as it is stored.
                    output[i, row] = (float)finalArray[i];
                }
            }

            #endregion

            return output;
        }
    }
}
