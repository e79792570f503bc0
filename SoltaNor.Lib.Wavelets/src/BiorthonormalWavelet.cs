namespace SoltaNor.Lib.Wavelets
{
    /// <summary>
    /// Biorthonormal wavelet
    /// </summary>
    public class BiorthonormalWavelet
    {
        /// <summary>
        /// Scaling function coefficients for the decomposition low-pass filter
        /// </summary>
        public double[] H0 { get; set; }

        /// <summary>
        /// Scaling function coefficients for the decomposition high-pass filter
        /// </summary>
        public double[] H1 { get; set; }

        /// <summary>
        /// Scaling function coefficients for the reconstruction low-pass filter
        /// </summary>
        public double[] G0 { get; set; }

        /// <summary>
        /// Scaling function coefficients for the reconstruction high-pass filter
        /// </summary>
        public double[] G1 { get; set; }
    }
}
