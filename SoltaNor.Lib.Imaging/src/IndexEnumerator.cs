using System.Collections.Generic;

namespace SoltaNor.Lib.Imaging
{
    /// <summary>
    /// Enumerates the items of a sequence together with their position.
    /// </summary>
    internal static class IndexEnumeratorExtension
    {
        public static IEnumerable<(T Item, int Index)> IndexEnumerator<T>(this IEnumerable<T> source)
        {
            int index = 0;
            foreach (T item in source)
            {
                yield return (item, index++);
            }
        }
    }
}
