// Stand-in for WaveletStudio (WaveletStudio.Wavelet.MotherWavelet): an orthogonal wavelet given by
// its scaling (low-pass) filter, with the four filters of a DWT derived from it.
using System;

namespace WaveletStudio.Wavelet
{
    public class MotherWavelet
    {
        public string Name { get; private set; }

        /// <summary>Reconstruction low-pass filter: the scaling filter (sum = sqrt(2)).</summary>
        public double[] ReconstructionLowPassFilter { get; private set; }
        /// <summary>Reconstruction high-pass filter: g[k] = (-1)^k h[N-1-k].</summary>
        public double[] ReconstructionHighPassFilter { get; private set; }
        /// <summary>Decomposition low-pass filter: the reversed reconstruction low-pass filter.</summary>
        public double[] DecompositionLowPassFilter { get; private set; }
        /// <summary>Decomposition high-pass filter: the reversed reconstruction high-pass filter.</summary>
        public double[] DecompositionHighPassFilter { get; private set; }

        public MotherWavelet(string name, double[] scalingFilter)
        {
            Name = name;
            int n = scalingFilter.Length;
            var loR = (double[])scalingFilter.Clone();
            var hiR = new double[n];
            for (int k = 0; k < n; k++)
                hiR[k] = (k % 2 == 0 ? 1 : -1) * loR[n - 1 - k];
            var loD = (double[])loR.Clone();
            Array.Reverse(loD);
            var hiD = (double[])hiR.Clone();
            Array.Reverse(hiD);
            ReconstructionLowPassFilter = loR;
            ReconstructionHighPassFilter = hiR;
            DecompositionLowPassFilter = loD;
            DecompositionHighPassFilter = hiD;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
