/*
 * Lists the ways two inputs can be combined: a plain copy, arithmetic variants, minimum, maximum
 * and threshold.
 */
namespace SoltaNor.Lib.Imaging.Operators {
    public enum CombineMethod {
        Copy,
        Addition, 
        Addition2, 
        Subtraction, 
        Subtraction2, 
        Product,
        Product2,
        Difference,
        Meanvalue,
        Minimum,
        Maximum,
        Threshold,
    }
}
