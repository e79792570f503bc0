/*
 * Lists two function types, Linear and Cosinus, that callers choose by value.
 */
namespace SoltaNor.Lib.Imaging.Levels {
    public enum SFunctionTyp {
        Linear,
        Cosinus
    }
}
