namespace SoltaNor.Types.Imaging
{
    /// <summary>
    /// Lists some well known RGB color space names for use which defines
    /// similar transfer functions and chromaticity primaries.
    /// </summary>
    /// <since version="1.0" />
    public enum RgbColorSpaceName
    {
        /// <summary>
        /// Values start at 0 and follow this order; inserting a member shifts every later value.
        /// </summary>
        Adobe1998 = 0,
        Apple,
        Best,
        Beta,
        Bruce,
        CIE,
        ColorMatch,
        Don4,
        ECIv2,
        EktaSpacePS5,
        NTSC,
        PAL_SECAM,
        ProPhoto,
        SMPTE_C,
        sRGB,
        WideGamut,
    }
}
