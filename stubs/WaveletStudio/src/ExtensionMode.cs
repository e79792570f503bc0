// Stand-in for WaveletStudio (SignalExtension.ExtensionMode and the extension of a signal before
// the DWT). 020 imports WaveletStudio.SignalExtension as a namespace.
using System;

namespace WaveletStudio.SignalExtension
{
    /// <summary>
    /// Signal extension modes at the borders (MATLAB names in brackets).
    /// </summary>
    public enum ExtensionMode
    {
        /// <summary>Mirror including the border sample: x2 x1 | x1 x2 ... (symh).</summary>
        SymmetricHalfPoint,
        /// <summary>Mirror about the border sample: x3 x2 | x1 x2 x3 ... (symw).</summary>
        SymmetricWholePoint,
        /// <summary>Negated mirror including the border sample: -x2 -x1 | x1 x2 ... (asymh).</summary>
        AntisymmetricHalfPoint,
        /// <summary>Point reflection about the border sample: 2x1-x3 2x1-x2 | x1 x2 ... (asymw).</summary>
        AntisymmetricWholePoint,
        /// <summary>Zeros outside the signal (zpd).</summary>
        ZeroPadding,
        /// <summary>The signal repeated periodically (ppd).</summary>
        PeriodicPadding,
        /// <summary>The border samples repeated (sp0).</summary>
        SmoothPadding0,
        /// <summary>Linear continuation of the first and last two samples (sp1).</summary>
        SmoothPadding1
    }

    public static class SignalExtender
    {
        /// <summary>
        /// Returns the signal with length samples added on each side by the given mode.
        /// </summary>
        public static double[] Extend(double[] x, ExtensionMode mode, int length)
        {
            int n = x.Length;
            var y = new double[n + 2 * length];
            for (int i = 0; i < y.Length; i++)
                y[i] = Sample(x, i - length, mode);
            return y;
        }

        private static double Sample(double[] x, int i, ExtensionMode mode)
        {
            int n = x.Length;
            if (i >= 0 && i < n) return x[i];
            switch (mode)
            {
                case ExtensionMode.SymmetricHalfPoint:
                    return i < 0 ? Sample(x, -1 - i, mode) : Sample(x, 2 * n - 1 - i, mode);
                case ExtensionMode.SymmetricWholePoint:
                    if (n == 1) return x[0];
                    return i < 0 ? Sample(x, -i, mode) : Sample(x, 2 * n - 2 - i, mode);
                case ExtensionMode.AntisymmetricHalfPoint:
                    return i < 0 ? -Sample(x, -1 - i, mode) : -Sample(x, 2 * n - 1 - i, mode);
                case ExtensionMode.AntisymmetricWholePoint:
                    if (n == 1) return x[0];
                    return i < 0 ? 2 * x[0] - Sample(x, -i, mode) : 2 * x[n - 1] - Sample(x, 2 * n - 2 - i, mode);
                case ExtensionMode.ZeroPadding:
                    return 0;
                case ExtensionMode.PeriodicPadding:
                    return x[((i % n) + n) % n];
                case ExtensionMode.SmoothPadding0:
                    return i < 0 ? x[0] : x[n - 1];
                case ExtensionMode.SmoothPadding1:
                    if (n == 1) return x[0];
                    return i < 0 ? x[0] + i * (x[1] - x[0]) : x[n - 1] + (i - n + 1) * (x[n - 1] - x[n - 2]);
                default:
                    throw new ArgumentOutOfRangeException("mode");
            }
        }
    }
}
