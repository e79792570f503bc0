namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Lists some well known white point names.
    /// </summary>
    /// <since version="1.0" />
    public enum WhitePointName
    {
        /// <summary>
        /// Values run from 0 in declaration order, so new members belong at the end.
        /// </summary>
        A = 0,
        B,
        C,
        D50,
        D55,
        D65,
        D75,
        E,
        F2,
        F7,
        F11
    }
}
