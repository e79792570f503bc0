/*
 * Lists the neighbourhood choices Median, Minimum, Maximum, Random and RandomSlow for selection by
 * value.
 */
namespace SoltaNor.Lib.Imaging {
    public enum NeighbourMethod {
        Median,
        Minimum,
        Maximum,
        Random,
        RandomSlow
    }
}
