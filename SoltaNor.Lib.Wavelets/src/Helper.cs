/*
 * Maps a CommonMotherWaveletNames value to a WaveletStudio mother wavelet by looking up its name,
 * returning null when the name is absent; also holds one shared static sync object.
 */
using WaveletStudio;

namespace SoltaNor.Lib.Wavelets
{
    internal static class Helper
    {
        public static WaveletStudio.Wavelet.MotherWavelet? ToMotherWavelet(this CommonMotherWaveletNames name)
        {
            if (WaveletStudio.Wavelet.CommonMotherWavelets.Wavelets.TryGetValue(name.ToString(), out object[] parts))
            {
                return new WaveletStudio.Wavelet.MotherWavelet((string)parts[0], (double[])parts[1]);
            }
            return null;
        }

        public static readonly object ManagedFFTSync = new object();
    }
}
