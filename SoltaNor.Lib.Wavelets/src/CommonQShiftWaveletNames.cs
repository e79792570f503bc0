namespace SoltaNor.Lib.Wavelets
{
	/// <summary>
	/// Common Qshift filter sets.
	/// </summary>
	public enum CommonQShiftWaveletNames
	{
		/// <summary>
		/// Each member needs a matching case in WaveletLoader.ToWavelet or loading throws.
		/// </summary>
		QShift6,
		QShift32,
		QShiftA,
		QShiftB,
		QShiftC,
		QShiftD,
	}
}
