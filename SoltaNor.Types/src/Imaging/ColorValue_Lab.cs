/*
 * Lab colour value with L in 0–1 and a, b centred on 0.5. It converts to XYZ against a white
 * point, or to LCH.
 */
using System;

namespace SoltaNor.Types.Imaging
{
    public struct ColorValue_Lab
    {
        public ColorValue_Lab(float l, float a, float b)
        {
            L = l;
            this.a = a;
            this.b = b;
        }

        public float L;
        public float a;
        public float b;

        public ColorValue_XYZ To_XYZ(Whitepoint w)
        {
            // L is scaled to 0–100 and a, b to ±100 around 0.5. For example, L = 1 with a = b =
            // 0.5 gives fx = fz = 1 and Y = 1, so the result equals the white point itself.
            float thrL = L * 100;

            float whiRel = (thrL + 16) / 116;

            float Y = thrL > 7.999625f ? (float) Math.Pow((thrL + 16) / 116, 3) : thrL / 903.3f;

            float fx = (a - 0.5f) * 200 / 500 + whiRel;
            float fz = whiRel - (b - 0.5f) * 200 / 200;

            var xxx = (float) Math.Pow(fx, 3);
            var zzz = (float) Math.Pow(fz, 3);

            float X = xxx > 0.008856f ? xxx : (116 * fx - 16) / 903.3f;
            float Z = zzz > 0.008856f ? zzz : (116 * fz - 16) / 903.3f;


            return new ColorValue_XYZ(X * w.Value.X, Y*w.Value.Y, Z* w.Value.Z);
        }

        public ColorValue_LCH To_LCH()
        {
            var a = (this.a - 0.5f)*2;
            var b = (this.b - 0.5f)*2;
            // Atan2 returns a value from -π to π, so H ends up between -0.5 and 0.5.
            var radHue = Math.Atan2(b, a);
            return new ColorValue_LCH(L, (float)Math.Sqrt(a*a + b*b), (float)( radHue / (2 * Math.PI) ));
        }
    }
}
