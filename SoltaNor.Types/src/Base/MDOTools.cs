/*
 * Collects the extent of every dimension of an MDO into an array, asking GetSize with one-based
 * dimension numbers and storing each answer in the zero-based slot below it.
 */
namespace SoltaNor.Types.Base
{
    public static class MDOTools
    {
        public static int[] GetSize<T>(IMDO<T> mdo)
        {
            var res = new int[mdo.DimensionCount];
            for (int d = 0; d < mdo.DimensionCount; d++)
                res[d] = mdo.GetSize(d+1);
            return res;
        }
    }
}
