// Stand-in for WaveletStudio (WaveletStudio.Wavelet.DecompositionLevel): one level of a DWT.
namespace WaveletStudio.Wavelet
{
    public class DecompositionLevel
    {
        /// <summary>Low-pass (approximation) coefficients.</summary>
        public double[] Approximation { get; set; }
        /// <summary>High-pass (detail) coefficients.</summary>
        public double[] Details { get; set; }
    }
}
