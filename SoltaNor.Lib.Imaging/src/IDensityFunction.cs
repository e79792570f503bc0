/*
 * Maps an integer position to a Point and exposes the minimum and maximum X and Y bounds.
 */
using System.Drawing;

namespace SoltaNor.Lib.Imaging {
    public interface IDensityFunction {
        Point TransferPosition(int x, int y);

        int MinX { get; }
        int MaxX { get; }
        int MinY { get; }
        int MaxY { get; }
    }
}
