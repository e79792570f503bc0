/*
 * Lists six simple pattern shapes, cones and pyramids, that callers select by value.
 */
namespace SoltaNor.Lib.Imaging.Pattern {
    public enum SimplePatternTyp {
        CircleCone1,
        CircleCone2,
        Cone,
        SquarePyramid1,
        SquarePyramid2,
        Pyramid
    }
}
