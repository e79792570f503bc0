/*
 * Derives value ranges and histograms from float matrices. Limits finds the smallest and largest
 * cell. IntegerHistogram uses that range to sort every cell into integer bins. FindLimits walks
 * such bin counts in from both ends to pick cropped low and high bin indices. All methods are
 * static and keep no state.
 */
using System;
using System.Linq;
using de.torriren.controls;

namespace de.torriren.controls
{
    internal class DataHelper
    {
        public static Limits Limits(float[,] data)
        {
            int cols = data.GetLength(1);
            int rows = data.GetLength(0);
            float low = float.MaxValue;
            float high = float.MinValue;
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    float v = data[row, col];
                    low = Math.Min(low, v);
                    high = Math.Max(high, v);
                }
            }
            // A flat matrix would give a zero range and a division by zero in IntegerHistogram, so
            // high is raised by one. An empty matrix keeps low at MaxValue and high at MinValue.
            if (Math.Abs(low - high) < float.Epsilon)
                high ++;
            return new Limits(low, high);
        }

        public static Limits FindLimits(long lowCropPixelCount, long highCropPixelCount, long thresholdPixelCount, int[] hist)
        {
            long cnt = 0;
            int size = hist.Length;
            int low = 0;
            int high = size;

            int i = 0;
            bool found = false;
            // Stops at the first bin where the running total has reached lowCropPixelCount and the
            // bin itself holds at least thresholdPixelCount. For example, counts 5,0,10,20,3 with
            // lowCrop 6 and threshold 1 give low 2. With no match, low stays 0.
            for (; i < size && !found; i++)
            {
                cnt += hist[i];
                if (cnt >= lowCropPixelCount && hist[i] >= thresholdPixelCount)
                {
                    low = i;
                    found = true;
                }
            }

            cnt = 0;
            found = false;
            // Runs the same search from the top, stopping before low. With highCrop 2, the example
            // above gives high 4. With no match, high stays at size, one past the last bin.
            for (i = size - 1; i > low && !found; i--)
            {
                cnt += hist[i];
                if (cnt >= highCropPixelCount && hist[i] >= thresholdPixelCount)
                {
                    high = i;
                    found = true;
                }
            }

            return new Limits(low, high);
        }

        public static IntegerHistogram IntegerHistogram(int size, float[,] img)
        {
            int[] n = new int[size];
            Limits limits = Limits(img);
            float min = limits.Low;
            float max = limits.High;
            // Maps min to bin 0 and max to bin size-1. For size 256, min 0 and max 10, a cell of 5
            // gives 127.5, which is truncated to bin 127.
            float scale = (size - 1) / (max - min);
            
            int rows = img.GetLength(0);
            int cols = img.GetLength(1);
            
            // Math.Min returns NaN when either argument is NaN, so any NaN cell makes min NaN and
            // leaves every bin at zero.
            if (!float.IsNaN(min))
            {
                for (int row = 0; row < rows; row++)
                {
                    for (int col = 0; col < cols; col++)
                    {
                        float x = img[row, col];
                        int idx = (int)((x - min) * scale);
                        n[idx]++;
                    }
                }
            }

            return new IntegerHistogram
            {
                Numbers = n,
                PixelCount = (long)rows * (long)cols,
                Minimum = min,
                Maximum = max,
            };
        }
    }

}
