// Stand-in for WaveletStudio (WaveletStudio.Functions.ConvolutionModeEnum).
namespace WaveletStudio.Functions
{
    /// <summary>
    /// How the convolutions of a transform are computed. Both give the same result; this stand-in
    /// convolves directly in either mode.
    /// </summary>
    public enum ConvolutionModeEnum
    {
        Normal,
        ManagedFFT
    }
}
