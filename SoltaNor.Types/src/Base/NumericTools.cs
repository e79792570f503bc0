/*
 * Computes neighbourhood and whole-object statistics (median, minimum, maximum, mean) over
 * multidimensional objects, and halves two-dimensional matrices. The IMDO overloads branch on
 * DimensionCount. With zero dimensions they return the single value; with one or two they scan
 * with explicit loops using the 1-based GetSize; with more they hand off to a recursive *Part
 * helper, which fixes one coordinate per level and reads a size array from MDOTools.GetSize
 * indexed by dimension from 0. A window of a given radius spans addr−radius to addr+radius on each
 * axis and is clipped to the object's bounds, so edge cells use fewer samples. The Matrix
 * overloads read the converted two-dimensional array directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SoltaNor.Types.Base
{
    public static class NumericTools
    {
        #region Medianfilter

        /// <summary>
        /// Returns the median of all values in the clipped window of the given radius around addr;
        /// addr needs at least as many entries as the object has dimensions. Example: on a 1D
        /// object of size 5 with addr {0} and radius 2, indices −2..2 are tried and only 0, 1 and 2
        /// are collected.
        /// </summary>
        public static T Median<T>(IMDO<T> mdo, int radius, params int[] addr) where T : IComparable
        {
            // A zero-dimensional object holds just one value, so that value is the median whatever
            // addr holds.
            if (mdo.DimensionCount == 0)
                return mdo.GetValue();

            List<T> list = new List<T>();

            if (mdo.DimensionCount == 1)
            {
                // GetSize counts dimensions from 1 here, unlike the size array that MedianPart
                // indexes from 0.
                int cnt = mdo.GetSize(1);
                for (int i = addr[0] - radius; i <= addr[0] + radius; i++)
                {
                    // Indices outside 0..cnt−1 are skipped rather than clamped, so windows at the
                    // edges hold fewer values.
                    if (i >= 0 && i < cnt)
                        list.Add(mdo.GetValue(i));
                }
            }
            else if (mdo.DimensionCount == 2)
            {
                int cntX = mdo.GetSize(1);
                int cntY = mdo.GetSize(2);
                // A window row outside the object skips its whole inner loop; radius 1 at the
                // corner (0,0) collects only the four cells with coordinates 0..1.
                for (int x = addr[0] - radius; x <= addr[0] + radius; x++)
                {
                    if (x >= 0 && x < cntX)
                    {
                        for (int y = addr[1] - radius; y <= addr[1] + radius; y++)
                        {
                            if (y >= 0 && y < cntY)
                                list.Add(mdo.GetValue(x, y));
                        }
                    }
                }
            }
            else
            {
                // For three or more dimensions the window is enumerated recursively, one
                // coordinate per recursion level, starting at dimension 0.
                int[] size = MDOTools.GetSize(mdo);
                MedianPart(mdo, radius, size, list, 0, addr);
            }
            // Sorting uses T's IComparable ordering. If no window cell lies inside the object, the
            // list stays empty and the indexing below throws.
            list.Sort();
            // Count / 2 picks the middle element for odd counts and the upper of the two middle
            // ones for even counts: sorted {1, 1, 3, 4} gives index 2 and thus 3.
            int index = list.Count / 2;
            return list[index];
        }

        /// <summary>
        /// At level dim this tries every clipped coordinate of that dimension and recurses to dim +
        /// 1. Once dim reaches DimensionCount, addr is a full address and its value is appended to
        /// the shared list. Coordinates of dimensions not yet visited keep the caller's values
        /// until their level replaces them.
        /// </summary>
        private static void MedianPart<T>(IMDO<T> mdo, int radius, int[] size, List<T> list, int dim, int[] addr) where T : IComparable
        {
            if (dim < mdo.DimensionCount)
            {
                int cnt = size[dim];
                for (int i = addr[dim] - radius; i <= addr[dim] + radius; i++)
                {
                    if (i >= 0 && i < cnt)
                    {
                        // A fresh copy per step leaves the caller's addr unchanged, so each loop
                        // iteration starts from the same base coordinates.
                        int[] newAddr = new int[addr.Length];
                        addr.CopyTo(newAddr, 0);
                        newAddr[dim] = i;
                        MedianPart(mdo, radius, size, list, dim + 1, newAddr);
                    }
                }
            }
            else
            {
                T value = mdo.GetValue(addr);
                list.Add(value);
            }
        }

        /// <summary>
        /// Computes the median from the raw array instead of going through IMDO. The window is
        /// clipped the same way; px is the first array index and py the second.
        /// </summary>
        public static T Median<T>(Matrix<T> source, int radius, int px, int py) where T : IComparable
        {
            // The capacity is the unclipped window area, (2·radius+1)², e.g. 25 for radius 2;
            // clipped windows use less of it.
            int size = radius * 2 + 1;
            List<T> list = new List<T>(size * size);

            int w = source.Width;
            int h = source.Height;
            T[,] matrix = (T[,])source;
            for (int y = py - radius; y <= py + radius; y++)
            {
                if (y >= 0 && y < h)
                {
                    for (int x = px - radius; x <= px + radius; x++)
                    {
                        if (x >= 0 && x < w)
                            list.Add(matrix[x, y]);
                    }
                }
            }
            list.Sort();
            int index = list.Count / 2;
            return list[index];
        }

        #endregion Medianfilter

        #region Min

        /// <summary>
        /// Returns the minimum over the clipped window around addr, with the same dimension
        /// branching as Median. A running minimum replaces the list, so no sorting is needed.
        /// </summary>
        public static T Min<T>(IMDO<T> mdo, int radius, params int[] addr) where T : IComparable
        {
            // With zero dimensions the single value is the result.
            if (mdo.DimensionCount == 0)
                return mdo.GetValue(addr);

            // The running minimum starts at the centre value. The centre lies inside its own
            // window, so when it is in bounds this seed never undercuts the true window minimum.
            T min = mdo.GetValue(addr);

            if (mdo.DimensionCount == 1)
            {
                int cnt = mdo.GetSize(1);
                for (int i = addr[0] - radius; i <= addr[0] + radius; i++)
                {
                    if (i >= 0 && i < cnt)
                    {
                        T value = mdo.GetValue(i);
                        // Only strictly smaller values replace the minimum, so among equal values
                        // the first one found is kept.
                        if (value.CompareTo(min) < 0)
                            min = value;
                    }
                }
            }
            else if (mdo.DimensionCount == 2)
            {
                int cntX = mdo.GetSize(1);
                int cntY = mdo.GetSize(2);
                for (int x = addr[0] - radius; x <= addr[0] + radius; x++)
                {
                    if (x >= 0 && x < cntX)
                    {
                        for (int y = addr[1] - radius; y <= addr[1] + radius; y++)
                        {
                            if (y >= 0 && y < cntY)
                            {
                                T value = mdo.GetValue(x, y);
                                if (value.CompareTo(min) < 0)
                                    min = value;
                            }
                        }
                    }
                }
            }
            else
            {
                int[] size = MDOTools.GetSize(mdo);
                // min is passed by ref, so every leaf of the recursion updates the same running
                // value.
                MinPart(mdo, radius, size, ref min, 0, addr);
            }
            return min;
        }

        /// <summary>
        /// Walks the window recursively like MedianPart, but each leaf compares its value with the
        /// shared running minimum instead of collecting it.
        /// </summary>
        private static void MinPart<T>(IMDO<T> mdo, int radius, int[] size, ref T min, int dim, int[] addr) where T : IComparable
        {
            if (dim < mdo.DimensionCount)
            {
                int cnt = size[dim];
                for (int i = addr[dim] - radius; i <= addr[dim] + radius; i++)
                {
                    if (i >= 0 && i < cnt)
                    {
                        int[] newAddr = new int[addr.Length];
                        addr.CopyTo(newAddr, 0);
                        newAddr[dim] = i;
                        MinPart(mdo, radius, size, ref min, dim + 1, newAddr);
                    }
                }
            }
            else
            {
                T value = mdo.GetValue(addr);
                if (value.CompareTo(min) < 0)
                    min = value;
            }
        }

        /// <summary>
        /// Returns the minimum over every cell of the object, without a window.
        /// </summary>
        public static T Min<T>(IMDO<T> mdo) where T : IComparable
        {
            if (mdo.DimensionCount == 0)
                return mdo.GetValue();

            // The seed is read with an empty address. For the Vector and Matrix3D types shown,
            // that reads index 0 in every dimension, or their default value when that index is out
            // of range, e.g. for an empty vector.
            T min = mdo.GetValue();

            if (mdo.DimensionCount == 1)
            {
                int size = mdo.GetSize(1);
                for (int i = 0; i < size; i++)
                {
                    T value = mdo.GetValue(i);
                    if (value.CompareTo(min) < 0)
                        min = value;
                }
            }
            else if (mdo.DimensionCount == 2)
            {
                int sizeX = mdo.GetSize(1);
                int sizeY = mdo.GetSize(2);
                for (int x = 0; x < sizeX; x++)
                {
                    for (int y = 0; y < sizeY; y++)
                    {
                        T value = mdo.GetValue(x, y);
                        if (value.CompareTo(min) < 0)
                            min = value;
                    }
                }
            }
            else
            {
                int[] size = MDOTools.GetSize(mdo);
                // No starting address is passed; MinPart builds each address from scratch, one
                // coordinate per level.
                MinPart(mdo, size, ref min, 0);
            }
            return min;
        }

        /// <summary>
        /// Gibt das kleinste Element zurück.
        /// </summary>
        public static T Min<T>(Matrix<T> mat) where T : IComparable
        {
            T[,] matrix = mat;
            int w = mat.Width;
            int h = mat.Height;
            // Needs at least one cell: with zero width or height the read of [0,0] throws.
            T min = matrix[0, 0];
            // Here y runs over the width and indexes the first array dimension, and x runs over
            // the height and the second, so all w·h cells are visited.
            for (int y = 0; y < w; y++)
            {
                for (int x = 0; x < h; x++)
                {
                    if (matrix[y, x].CompareTo(min) < 0)
                        min = matrix[y, x];
                }
            }
            return min;
        }

        /// <summary>
        /// A Matrix&lt;byte&gt; argument binds to this non-generic overload rather than the generic
        /// one. Comparing with &lt; avoids the CompareTo(object) call, which boxes its argument for
        /// value types.
        /// </summary>
        public static byte Min(Matrix<byte> mat)
        {
            byte[,] matrix = mat;
            int w = mat.Width;
            int h = mat.Height;
            byte min = matrix[0, 0];
            // The outer loop runs over the second index and the inner over the first; the cells
            // visited are the same as in the generic overload.
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (matrix[x, y] < min)
                        min = matrix[x, y];
                }
            }
            return min;
        }

        /// <summary>
        /// Each level appends one coordinate, so newAddr grows from length 1 up to DimensionCount
        /// and the leaf reads a complete address. Example for sizes {2, 3, 2}: addresses run
        /// {0,0,0}, {0,0,1}, {0,1,0} … {1,2,1}, 12 reads in total.
        /// </summary>
        private static void MinPart<T>(IMDO<T> mdo, int[] size, ref T min, int dim, params int[] addr) where T : IComparable
        {
            if (dim < mdo.DimensionCount)
            {
                for (int i = 0; i < size[dim]; i++)
                {
                    // At this level only the first dim coordinates of addr are set, so just those
                    // are copied before the new coordinate is added.
                    int[] newAddr = new int[dim + 1];
                    for (int j = 0; j < dim; j++)
                        newAddr[j] = addr[j];
                    newAddr[dim] = i;
                    MinPart(mdo, size, ref min, dim + 1, newAddr);
                }
            }
            else
            {
                T value = mdo.GetValue(addr);
                if (value.CompareTo(min) < 0)
                    min = value;
            }
        }

        #endregion Min

        #region Max

        /// <summary>
        /// Returns the maximum over the clipped window around addr. It is built like the windowed
        /// Min with the comparison reversed.
        /// </summary>
        public static T Max<T>(IMDO<T> mdo, int radius, params int[] addr) where T : IComparable
        {
            if (mdo.DimensionCount == 0)
                return mdo.GetValue(addr);

            // Seeded with the centre value, which belongs to its own window.
            T max = mdo.GetValue(addr);

            if (mdo.DimensionCount == 1)
            {
                int cnt = mdo.GetSize(1);
                for (int i = addr[0] - radius; i <= addr[0] + radius; i++)
                {
                    if (i >= 0 && i < cnt)
                    {
                        T value = mdo.GetValue(i);
                        if (value.CompareTo(max) > 0)
                            max = value;
                    }
                }
            }
            else if (mdo.DimensionCount == 2)
            {
                int cntX = mdo.GetSize(1);
                int cntY = mdo.GetSize(2);
                for (int x = addr[0] - radius; x <= addr[0] + radius; x++)
                {
                    if (x >= 0 && x < cntX)
                    {
                        for (int y = addr[1] - radius; y <= addr[1] + radius; y++)
                        {
                            if (y >= 0 && y < cntY)
                            {
                                T value = mdo.GetValue(x, y);
                                if (value.CompareTo(max) > 0)
                                    max = value;
                            }
                        }
                    }
                }
            }
            else
            {
                int[] size = MDOTools.GetSize(mdo);
                MaxPart(mdo, radius, size, ref max, 0, addr);
            }
            return max;
        }

        private static void MaxPart<T>(IMDO<T> mdo, int radius, int[] size, ref T max, int dim, int[] addr) where T : IComparable
        {
            if (dim < mdo.DimensionCount)
            {
                int cnt = size[dim];
                for (int i = addr[dim] - radius; i <= addr[dim] + radius; i++)
                {
                    if (i >= 0 && i < cnt)
                    {
                        int[] newAddr = new int[addr.Length];
                        addr.CopyTo(newAddr, 0);
                        newAddr[dim] = i;
                        MaxPart(mdo, radius, size, ref max, dim + 1, newAddr);
                    }
                }
            }
            else
            {
                T value = mdo.GetValue(addr);
                if (value.CompareTo(max) > 0)
                    max = value;
            }
        }

        /// <summary>
        /// Returns the maximum over every cell, with the same empty-address seed and dimension
        /// branching as the whole-object Min.
        /// </summary>
        public static T Max<T>(IMDO<T> mdo) where T : IComparable
        {
            if (mdo.DimensionCount == 0)
                return mdo.GetValue();

            T max = mdo.GetValue();

            if (mdo.DimensionCount == 1)
            {
                int size = mdo.GetSize(1);
                for (int i = 0; i < size; i++)
                {
                    T value = mdo.GetValue(i);
                    if (value.CompareTo(max) > 0)
                        max = value;
                }
            }
            else if (mdo.DimensionCount == 2)
            {
                int sizeX = mdo.GetSize(1);
                int sizeY = mdo.GetSize(2);
                for (int x = 0; x < sizeX; x++)
                {
                    for (int y = 0; y < sizeY; y++)
                    {
                        T value = mdo.GetValue(x, y);
                        if (value.CompareTo(max) > 0)
                            max = value;
                    }
                }
            }
            else
            {
                int[] size = MDOTools.GetSize(mdo);
                MaxPart(mdo, size, ref max, 0);
            }
            return max;
        }

        /// <summary>
        /// Gibt das größte Element zurück.
        /// </summary>
        public static T Max<T>(Matrix<T> mat) where T : IComparable
        {
            // Works like the generic Min over a matrix: it needs at least one cell, y spans the
            // width as the first index and x the height as the second.
            T[,] matrix = mat;
            int w = mat.Width;
            int h = mat.Height;
            T max = matrix[0, 0];
            for (int y = 0; y < w; y++)
            {
                for (int x = 0; x < h; x++)
                {
                    if (matrix[y, x].CompareTo(max) > 0)
                        max = matrix[y, x];
                }
            }
            return max;
        }

        /// <summary>
        /// Byte overload that compares with &gt; directly, mirroring the byte Min.
        /// </summary>
        public static byte Max(Matrix<byte> mat)
        {
            byte[,] matrix = mat;
            int w = mat.Width;
            int h = mat.Height;
            byte max = matrix[0, 0];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    if (matrix[x, y] > max)
                        max = matrix[x, y];
                }
            }
            return max;
        }

        /// <summary>
        /// Recurses over the full object like the matching MinPart, keeping the largest value seen
        /// in the shared ref max.
        /// </summary>
        private static void MaxPart<T>(IMDO<T> mdo, int[] size, ref T max, int dim, params int[] addr) where T : IComparable
        {
            if (dim < mdo.DimensionCount)
            {
                for (int i = 0; i < size[dim]; i++)
                {
                    int[] newAddr = new int[dim + 1];
                    for (int j = 0; j < dim; j++)
                        newAddr[j] = addr[j];
                    newAddr[dim] = i;
                    MaxPart(mdo, size, ref max, dim + 1, newAddr);
                }
            }
            else
            {
                T value = mdo.GetValue(addr);
                if (value.CompareTo(max) > 0)
                    max = value;
            }
        }

        #endregion Max

        #region Mean

        /// <summary>
        /// Averages the byte values in the clipped window around addr, for any number of
        /// dimensions. The sum is kept in an int, so it cannot overflow a byte. Example: a 1D
        /// object {10, 20, 31}, addr {1}, radius 1 gives sum 61 and count 3, so 20 after integer
        /// division.
        /// </summary>
        public static byte Mean(IMDO<byte> mdo, int radius, params int[] addr)
        {
            int[] size = MDOTools.GetSize(mdo);
            int sum = 0, cnt = 0;
            MeanPart(mdo, radius, size, ref sum, ref cnt, addr, 0);
            // Integer division truncates, and a mean of bytes lies within 0..255, so
            // Convert.ToByte accepts it. If no cell lies inside the object, cnt stays 0 and the
            // division throws.
            return Convert.ToByte(sum / cnt);
        }

        /// <summary>
        /// Walks the window recursively like MedianPart; each leaf adds its value to sum and raises
        /// cnt by one. For a zero-dimensional object the first call is already a leaf, so the mean
        /// is the single value.
        /// </summary>
        private static void MeanPart(IMDO<byte> mdo, int radius, int[] size, ref int sum, ref int cnt, int[] addr, int dim)
        {
            if (dim < mdo.DimensionCount)
            {
                int rcnt = size[dim];
                for (int i = addr[dim] - radius; i <= addr[dim] + radius; i++)
                {
                    if (i >= 0 && i < rcnt)
                    {
                        // Copies addr with only coordinate dim replaced, leaving the caller's
                        // array untouched for its next iteration.
                        int[] newAddr = new int[addr.Length];
                        for (int j = 0; j < addr.Length; j++)
                            newAddr[j] = (j == dim)  ? i : addr[j];
                        MeanPart(mdo, radius, size, ref sum, ref cnt, newAddr, dim + 1);
                    }
                }
            }
            else
            {
                sum += mdo.GetValue(addr);
                cnt++;
            }
        }

        /// <summary>
        /// Computes the two-dimensional byte mean over the clipped (2·radius+1)² window at (px,
        /// py), reading the array directly; px is the first index.
        /// </summary>
        public static byte Mean(Matrix<byte> source, int radius, int px, int py)
        {
            byte[,] matrix = (byte[,])source;
            int w = source.Width;
            int h = source.Height;

            int sum = 0, cnt = 0;
            for (int y = py - radius; y <= py + radius; y++)
            {
                if (y >= 0 && y < h)
                {
                    for (int x = px - radius; x <= px + radius; x++)
                    {
                        if (x >= 0 && x < w)
                        {
                            sum += matrix[x, y];
                            cnt++;
                        }
                    }
                }
            }

            // Truncating division: at a corner with radius 1, the four cells {1, 2, 3, 5} give 11
            // / 4 = 2.
            return (byte)(sum / cnt);
        }

        #endregion Mean

        #region Scaling

        /// <summary>
        /// Halves a byte matrix in both directions by averaging each 2×2 block. Odd sizes drop the
        /// last column or row: 5×3 becomes 2×1, built from source columns 0..3 and rows 0..1.
        /// </summary>
        public static Matrix<byte> ScaleDownBy2(Matrix<byte> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (source.Width == 0 || source.Height == 0)
                throw new ArgumentException("Die Quellmatrix ist leer.", "source");
            // Only a 1×1 source is rejected here. A source with one side of length 1 is halved
            // along the other side only.
            if (source.Width < 2 && source.Height < 2)
                throw new ArgumentException("Die Quellmatrix muss mindestens eine Kantenlänge von 2 besitzen.", "source");

            int srcW = source.Width;
            int srcH = source.Height;
            // Integer halving turns a side of length 1 into 0, which selects the one-dimensional
            // branches below; Math.Max still gives the result a side of 1.
            int dstW = srcW / 2;
            int dstH = srcH / 2;

            Matrix<byte> result = new Matrix<byte>(Math.Max(1, dstW), Math.Max(1, dstH));
            byte[,] matrixSrc = (byte[,])source;
            byte[,] matrixDst = (byte[,])result;

            if (dstW > 0)
            {
                if (dstH > 0)
                {
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        for (int y = 0; y < dstH; y++)
                        {
                            int k = y * 2;
                            // The four bytes are summed as int (at most 1020) and shifted right by
                            // 2, a truncating divide by 4: 10 + 11 + 12 + 13 = 46 gives 11.
                            matrixDst[x, y] = (byte)((matrixSrc[i, k] + matrixSrc[i + 1, k] + matrixSrc[i, k + 1] + matrixSrc[i + 1, k + 1]) >> 2);
                        }
                    }
                }
                else
                {
                    // Source height 1: neighbouring column pairs in row 0 are averaged with a
                    // shift by 1.
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        matrixDst[x, 0] = (byte)((matrixSrc[i, 0] + matrixSrc[i + 1, 0]) >> 1);
                    }
                }
            }
            else
            {
                // Source width 1: neighbouring row pairs in column 0 are averaged.
                if (dstH > 0)
                {
                    for (int y = 0; y < dstH; y++)
                    {
                        int k = y * 2;
                        matrixDst[0, y] = (byte)((matrixSrc[0, k] + matrixSrc[0, k + 1]) >> 1);
                    }
                }
                else
                    matrixDst[0, 0] = matrixSrc[0, 0];
            }

            return result;
        }

        /// <summary>
        /// Halves a ushort matrix the same way as the byte overload; the sum of four values, at
        /// most 262140, fits in int before the shift.
        /// </summary>
        public static Matrix<ushort> ScaleDownBy2(Matrix<ushort> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (source.Width == 0 || source.Height == 0)
                throw new ArgumentException("Die Quellmatrix ist leer.", "source");
            if (source.Width < 2 && source.Height < 2)
                throw new ArgumentException("Die Quellmatrix muss mindestens eine Kantenlänge von 2 besitzen.", "source");

            int srcW = source.Width;
            int srcH = source.Height;
            int dstW = srcW / 2;
            int dstH = srcH / 2;

            Matrix<ushort> result = new Matrix<ushort>(Math.Max(1, dstW), Math.Max(1, dstH));
            ushort[,] matrixSrc = (ushort[,])source;
            ushort[,] matrixDst = (ushort[,])result;

            if (dstW > 0)
            {
                if (dstH > 0)
                {
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        for (int y = 0; y < dstH; y++)
                        {
                            int k = y * 2;
                            matrixDst[x, y] = (ushort)((matrixSrc[i, k] + matrixSrc[i + 1, k] + matrixSrc[i, k + 1] + matrixSrc[i + 1, k + 1]) >> 2);
                        }
                    }
                }
                else
                {
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        matrixDst[x, 0] = (ushort)((matrixSrc[i, 0] + matrixSrc[i + 1, 0]) >> 1);
                    }
                }
            }
            else
            {
                if (dstH > 0)
                {
                    for (int y = 0; y < dstH; y++)
                    {
                        int k = y * 2;
                        matrixDst[0, y] = (ushort)((matrixSrc[0, k] + matrixSrc[0, k + 1]) >> 1);
                    }
                }
                else
                    matrixDst[0, 0] = matrixSrc[0, 0];
            }

            return result;
        }

        /// <summary>
        /// Halves a float matrix with the same block layout as the integer overloads.
        /// </summary>
        public static Matrix<float> ScaleDownBy2(Matrix<float> source)
        {
            if (source == null)
                throw new ArgumentNullException("source");
            if (source.Width == 0 || source.Height == 0)
                throw new ArgumentException("Die Quellmatrix ist leer.", "source");
            if (source.Width < 2 && source.Height < 2)
                throw new ArgumentException("Die Quellmatrix muss mindestens eine Kantenlänge von 2 besitzen.", "source");

            int srcW = source.Width;
            int srcH = source.Height;
            int dstW = srcW / 2;
            int dstH = srcH / 2;

            Matrix<float> result = new Matrix<float>(Math.Max(1, dstW), Math.Max(1, dstH));
            float[,] matrixSrc = (float[,])source;
            float[,] matrixDst = (float[,])result;

            if (dstW > 0)
            {
                if (dstH > 0)
                {
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        for (int y = 0; y < dstH; y++)
                        {
                            int k = y * 2;
                            // Multiplying by 0.25f gives the block mean without the integer
                            // shift's truncation: 1, 2, 2 and 2 average to 1.75.
                            matrixDst[x, y] = (matrixSrc[i, k] + matrixSrc[i + 1, k] + matrixSrc[i, k + 1] + matrixSrc[i + 1, k + 1]) * 0.25f;
                        }
                    }
                }
                else
                {
                    for (int x = 0; x < dstW; x++)
                    {
                        int i = x * 2;
                        matrixDst[x, 0] = (matrixSrc[i, 0] + matrixSrc[i + 1, 0]) * 0.5f;
                    }
                }
            }
            else
            {
                if (dstH > 0)
                {
                    for (int y = 0; y < dstH; y++)
                    {
                        int k = y * 2;
                        matrixDst[0, y] = (matrixSrc[0, k] + matrixSrc[0, k + 1]) * 0.5f;
                    }
                }
                else
                    matrixDst[0, 0] = matrixSrc[0, 0];
            }

            return result;
        }
        #endregion Scaling
    }
}
