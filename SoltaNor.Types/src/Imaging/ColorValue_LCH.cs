/*
 * Cylindrical colour value: L with chroma C and hue H, where H is a fraction of a full turn.
 */
using System;

namespace SoltaNor.Types.Imaging
{
    public struct ColorValue_LCH
    {
        public ColorValue_LCH(float l, float c, float h)
        {
            L = l;
            C = c;
            H = h;
        }

        public float L;
        public float C;
        public float H;

        public ColorValue_Lab To_Lab()
        {
            // H = 0.25 gives π/2, so C = 1 yields a = 0.5 and b = 1.0.
            var h = H * Math.PI * 2;
            return new ColorValue_Lab(L, (float) (C * Math.Cos(h) * 0.5 + 0.5), (float) (C * Math.Sin(h) * 0.5 + 0.5));
        }
    }
}
