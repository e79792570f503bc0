/*
 * Lists the two demo picture choices that callers select by value.
 */
namespace SoltaNor.Lib.Imaging.Pattern {
    public enum DemoPicture {
        Lena,
        ColorChart
    }
}
