namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Selects the gamma curve; None = 0 makes a default value mean no mapping, and later values
    /// depend on member order.
    /// </summary>
    public enum GammaCompandingName
    {
        /// <summary>
        /// Represents a simple compander that applies no gamma mapping.
        /// </summary>
        None = 0,

        /// <summary>
        /// Assumes Log_1_8, i.e. a transfer function with exponent 1/1.8.
        /// </summary>
        Log_1_8,

        /// <summary>
        /// Assumes Log_2_2, i.e. a transfer function with exponent 1/2.2.
        /// </summary>
        Log_2_2,

        /// <summary>
        /// Assumes sRGB, i.e. a piecewise function with a near-zero linear and a logarithmic part.
        /// </summary>
        sRGB,

        /// <summary>
        /// Assumes a perceptually uniform transfer function L*.
        /// </summary>
        LStar,
    }
}
