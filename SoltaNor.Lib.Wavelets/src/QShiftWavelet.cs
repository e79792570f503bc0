/*
 * Holds the eight tap arrays of a Q-shift wavelet: decomposition (H) and reconstruction (G),
 * low-pass (0) and high-pass (1), each in an A and a B form.
 */
namespace SoltaNor.Lib.Wavelets
{
    /// <summary>
    /// Q-Shift wavelet filter taps
    /// </summary>
    /// <remarks>
    /// see https://ieeexplore.ieee.org/abstract/document/915384
    /// </remarks>
    public class QShiftWavelet
    {
        public double[] H0A { get; set; }
        public double[] H0B { get; set; }
        public double[] H1A { get; set; }
        public double[] H1B { get; set; }
        public double[] G0A { get; set; }
        public double[] G0B { get; set; }
        public double[] G1A { get; set; }
        public double[] G1B { get; set; }
    }
}
