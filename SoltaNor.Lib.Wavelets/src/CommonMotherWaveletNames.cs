namespace SoltaNor.Lib.Wavelets
{
	/// <summary>
	/// Common mother wavelet names in bank and other libraries.
	/// </summary>
	public enum CommonMotherWaveletNames
	{
		// orthogonal
		haar,
		/// <summary>
		/// Names are lowercase, matching the wavelet library's naming, so Helper can convert them
		/// to mother wavelets.
		/// </summary>
		db2,
		db3,
		db4,
		db5,
		db6,
		db7,
		db8,
		db9,
		db10,
		coif1,
		coif2,
		coif3,
		coif4,
		coif5,
		dmeyer,
		sym2,
		sym3,
		sym4,
		sym5,
		sym6,
		sym7,
		sym8,
	}
}
