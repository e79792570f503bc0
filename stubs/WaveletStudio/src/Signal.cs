// Stand-in for WaveletStudio (WaveletStudio.Signal): a signal over a sample array.
namespace WaveletStudio
{
    /// <summary>
    /// Holds the sample array by reference: a caller may refill the array between transforms.
    /// </summary>
    public class Signal
    {
        public double[] Samples { get; set; }

        public Signal(double[] samples)
        {
            Samples = samples;
        }
    }
}
