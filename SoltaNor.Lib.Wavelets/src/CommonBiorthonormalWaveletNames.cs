namespace SoltaNor.Lib.Wavelets
{
	/// <summary>
	/// Common biorthonormal wavelet filter sets.
	/// </summary>
	public enum CommonBiorthonormalWaveletNames
		{
			/// <summary>
			/// Each member needs a matching case in WaveletLoader.ToWavelet or loading throws.
			/// </summary>
			Antonini,
			LeGall,
			NearSym_5_7,
			NearSym_13_19
		}
}
