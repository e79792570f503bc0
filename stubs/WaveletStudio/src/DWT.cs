// Stand-in for WaveletStudio (WaveletStudio.Wavelet.Dwt, called DWT by 020): the discrete wavelet
// transform with signal extension and its inverse, computed as MATLAB's dwt/idwt do.
using System;
using System.Collections.Generic;
using WaveletStudio.Functions;
using WaveletStudio.SignalExtension;

namespace WaveletStudio.Wavelet
{
    public static class DWT
    {
        /// <summary>
        /// Decomposes the signal into the given number of levels. Each level extends its input by
        /// filter length - 1 samples per side, convolves it with the decomposition filters (valid
        /// part) and keeps every second sample starting with the second, giving
        /// floor((n + filter length - 1) / 2) coefficients. The next level decomposes the
        /// approximation.
        /// </summary>
        public static List<DecompositionLevel> ExecuteDWT(Signal signal, MotherWavelet motherWavelet, int level, ExtensionMode extensionMode)
        {
            var levels = new List<DecompositionLevel>();
            var current = signal.Samples;
            int lf = motherWavelet.DecompositionLowPassFilter.Length;
            for (int l = 0; l < level; l++)
            {
                var extended = SignalExtender.Extend(current, extensionMode, lf - 1);
                var decLevel = new DecompositionLevel
                {
                    Approximation = ConvolveDown(extended, motherWavelet.DecompositionLowPassFilter),
                    Details = ConvolveDown(extended, motherWavelet.DecompositionHighPassFilter)
                };
                levels.Add(decLevel);
                current = decLevel.Approximation;
            }
            return levels;
        }

        /// <summary>
        /// Reconstructs the signal from the levels, starting at the given level (0 means all
        /// levels). Each step inserts zeros between the coefficients, convolves them with the
        /// reconstruction filters, keeps the central 2n - filter length + 2 samples and adds both
        /// parts. The convolution mode does not change the result.
        /// </summary>
        public static double[] ExecuteIDWT(List<DecompositionLevel> decompositionLevels, MotherWavelet motherWavelet, int level, ConvolutionModeEnum convolutionMode)
        {
            if (level == 0 || level > decompositionLevels.Count)
                level = decompositionLevels.Count;
            if (level <= 0)
                return null;
            double[] approximation = decompositionLevels[level - 1].Approximation;
            for (int l = level - 1; l >= 0; l--)
            {
                var details = decompositionLevels[l].Details;
                int n = Math.Min(approximation.Length, details.Length);
                var a = UpsampleConvolve(approximation, n, motherWavelet.ReconstructionLowPassFilter);
                var d = UpsampleConvolve(details, n, motherWavelet.ReconstructionHighPassFilter);
                for (int i = 0; i < a.Length; i++)
                    a[i] += d[i];
                approximation = a;
            }
            return approximation;
        }

        /// <summary>
        /// Valid convolution of x with f, keeping the samples at odd positions.
        /// </summary>
        private static double[] ConvolveDown(double[] x, double[] f)
        {
            int lf = f.Length;
            int nValid = x.Length - lf + 1;
            var y = new double[nValid / 2];
            for (int k = 0; k < y.Length; k++)
            {
                int pos = 2 * k + 1 + lf - 1; // index in x of the newest sample under the filter
                double sum = 0;
                for (int j = 0; j < lf; j++)
                    sum += f[j] * x[pos - j];
                y[k] = sum;
            }
            return y;
        }

        /// <summary>
        /// Convolution of the zero-inserted coefficients c[0..n-1] (length 2n - 1) with f, keeping
        /// the 2n - lf + 2 samples starting at lf - 2.
        /// </summary>
        private static double[] UpsampleConvolve(double[] c, int n, double[] f)
        {
            int lf = f.Length;
            int len = Math.Max(2 * n - lf + 2, 0);
            var y = new double[len];
            for (int m = 0; m < len; m++)
            {
                int k = m + lf - 2; // index in the full convolution
                double sum = 0;
                // z[k] = sum over coefficients i with 0 <= k - 2i < lf of c[i] * f[k - 2i]
                int iMin = Math.Max(0, (k - lf + 2) / 2);
                int iMax = Math.Min(n - 1, k / 2);
                for (int i = iMin; i <= iMax; i++)
                {
                    int j = k - 2 * i;
                    if (j >= 0 && j < lf) sum += c[i] * f[j];
                }
                y[m] = sum;
            }
            return y;
        }
    }
}
