using System;

namespace SoltaNor.Tools.Mathematics
{
    /// <summary>
    /// Builds convolution kernels from the standard normal curve; all builders scale so that the
    /// entries sum to the kernel size, not to one.
    /// </summary>
    public static class GaussianDistribution
    {
        /// <summary>
        /// Normalising constant of the standard normal density, about 0.3989.
        /// </summary>
        static readonly double bellFactor = 1 / Math.Sqrt(2 * Math.PI);

        /// <summary>
        /// Computes a distribution value under the bell curve which has a sigma of 1.
        /// </summary>
        public static double BellCurve(double x)
        {
            return bellFactor * Math.Exp(-0.5 * x * x);
        }

        /// <summary>
        /// Generates a Gaussian kernel for convolution.
        /// </summary>
        public static double[] BuildDoubleKernel(double s)
        {
            // Zero or negative sigma would make mq infinite or negative and the size meaningless,
            // so it is rejected.
            if (s <= 0)
                throw new ArgumentOutOfRangeException("s");

            // Indexmodification mq=1/s.
            // The kernel reaches 2.5*sigma away from the curve center,
            // the width is then twice this value.
            double mq = 1.0 / s;
            // Radius rounds up, so sigma 1 gives centerIndex 3 and size 7; sigma 0.1 still gives
            // radius 1 and size 3.
            int centerIndex = (int)Math.Ceiling(s * 2.5);
            int kernelSize = centerIndex * 2 + 1;
            double[] kernel = new double[kernelSize];

            // Create kernel by summing up the bell curve function.
            // i - centerIndex is the distance from the center.
            double ksum = 0;
            for (int i = 0; i < kernelSize; i++)
            {
                double value = BellCurve((i - centerIndex) * mq);
                kernel[i] = value;
                ksum += value;
            }

            // Normalize kernel so that its mean value is unity.
            double f = kernelSize / ksum;
            for (int i = 0; i < kernelSize; i++)
                kernel[i] *= f;

            return kernel;
        }

        /// <summary>
        /// Generates a Gaussian kernel for convolution.
        /// </summary>
        public static float[] BuildSingleKernel(float s)
        {
            if (s <= 0)
                throw new ArgumentOutOfRangeException("s");

            // Indexmodification mq=1/s.
            // The kernel reaches 2.5*sigma away from the curve center,
            // the width is then twice this value.
            double mq = 1.0 / s;
            int centerIndex = (int)Math.Ceiling(s * 2.5);
            int kernelSize = centerIndex * 2 + 1;
            float[] kernel = new float[kernelSize];

            // Create kernel by summing up the bell curve function.
            // i - centerIndex is the distance from the center.
            float ksum = 0;
            for (int i = 0; i < kernelSize; i++)
            {
                // Evaluated in double and only narrowed per entry, so the float and double kernels
                // differ only by rounding.
                float value = (float)BellCurve((i - centerIndex) * mq);
                kernel[i] = value;
                ksum += value;
            }

            // Normalize kernel so that its mean value is unity.
            float f = kernelSize / ksum;
            for (int i = 0; i < kernelSize; i++)
                kernel[i] *= f;

            return kernel;
        }

        /// <summary>
        /// Generates a Gaussian kernel for convolution.
        /// </summary>
        public static double[,] BuildDoubleKernel2D(double s)
        {
            if (s <= 0)
                throw new ArgumentOutOfRangeException("s");

            // Indexmodification mq=1/s.
            // The kernel reaches 3*sigma away from the curve center,
            // the width is then twice this value.
            double mq = 1.0 / s;
            // The 2D kernels reach 3 sigma rather than 2.5, so sigma 1 gives a 7x7 kernel here but
            // size 7 in 1D only through rounding; sigma 2 gives 13x13 versus 11.
            int centerIndex = (int)Math.Ceiling(s * 3.0);
            int kernelSize = centerIndex * 2 + 1;
            double[,] kernel = new double[kernelSize, kernelSize];

            // Create kernel by summing up the bell curve function.
            // d is the distance from the center.
            double ksum = 0;
            for (int x = 0; x < kernelSize; x++)
            {
                int dx = x - centerIndex;
                for (int y = 0; y < kernelSize; y++)
                {
                    int dy = y - centerIndex;
                    // Radial distance, so the kernel is rotationally symmetric and corners are
                    // weighted by their true distance.
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    double value = BellCurve(d * mq);
                    kernel[x, y] = value;
                    ksum += value;
                }
            }

            // Normalize kernel so that its sum equals the kernel size.
            double f = kernelSize / ksum;
            for (int x = 0; x < kernelSize; x++)
                for (int y = 0; y < kernelSize; y++)
                    kernel[x, y] *= f;

            return kernel;
        }

        /// <summary>
        /// Generates a Gaussian kernel for convolution.
        /// </summary>
        public static float[,] BuildSingleKernel2D(float s)
        {
            if (s <= 0)
                throw new ArgumentOutOfRangeException("s");

            // Indexmodification mq=1/s.
            // The kernel reaches 3*sigma away from the curve center,
            // the width is then twice this value.
            double mq = 1.0 / s;
            int centerIndex = (int)Math.Ceiling(s * 3f);
            int kernelSize = centerIndex * 2 + 1;
            float[,] kernel = new float[kernelSize, kernelSize];

            // Create kernel by summing up the bell curve function.
            // d is the distance from the center.
            float ksum = 0;
            for (int x = 0; x < kernelSize; x++)
            {
                int dx = x - centerIndex;
                for (int y = 0; y < kernelSize; y++)
                {
                    int dy = y - centerIndex;
                    double d = Math.Sqrt(dx * dx + dy * dy);
                    float value = (float)BellCurve(d * mq);
                    kernel[x, y] = value;
                    ksum += value;
                }
            }

            // Normalize kernel so that its sum equals the kernel size.
            float f = kernelSize / ksum;
            for (int x = 0; x < kernelSize; x++)
                for (int y = 0; y < kernelSize; y++)
                    kernel[x, y] *= f;

            return kernel;
        }
    }
}
