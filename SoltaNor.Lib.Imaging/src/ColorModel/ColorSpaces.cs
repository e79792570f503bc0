/*
 * Names RGB color spaces, each paired with a white point such as D50, D65, E or C, so callers can
 * select one by value.
 */
namespace SoltaNor.Lib.Imaging.ColorModel {
    public enum ColorSpaces {
        CIE_RGB_D50,
        CIE_RGB_E,
        sRGB_D50,
        sRGB_D65,
        AdobeRGB_D50,
        AdobeRGB_D65,
        AppleRGB_D50,
        AppleRGB_D65,
        ECI_D50,
        WideGamut_D50,
        ProPhoto_D50,
        ColorMatch_D50,
        PAL_SECAM_D50,
        PAL_SECAM_D65,
        NTSC_D50,
        NTSC_C
    }
}
