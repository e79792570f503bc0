/*
 * Chromaticity x, y with luminance Y, converted to XYZ.
 */
using System;

namespace SoltaNor.Types.Imaging
{
    public struct ColorValue_xyY
    {
        public ColorValue_xyY(float x, float y, float Y)
        {
            this.x = x;
            this.y = y;
            this.Y = Y;
        }

        public float x;

        public float y;

        public float Y;

        public ColorValue_XYZ To_XYZ()
        {
            // Returns black when y is about zero, avoiding division by zero. For example, x =
            // 0.25, y = 0.5, Y = 1 gives XYZ (0.5, 1, 0.5).
            if (!(Math.Abs(y) > float.Epsilon)) return new ColorValue_XYZ(0f, 0f, 0f);
            return new ColorValue_XYZ((x*Y/ y), Y, ((1 - x - y)*Y/ y) );
        }
    }
}
