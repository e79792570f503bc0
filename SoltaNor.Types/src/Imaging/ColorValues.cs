using System;

namespace SoltaNor.Types.Imaging
{
    #region RGB color values

    public struct ColorValue_RGB
    {
        const float F_BYTE = 1.0f / 255.0f;
        const float F_USHORT = 1.0f / 65535.0f;
        public float R, G, B;
        
        public ColorValue_RGB(float r, float g, float b)
        {
            this.R = r;
            this.G = g;
            this.B = b;
        }
        public ColorValue_RGB(byte r, byte g, byte b)
        {
            // Channels map 0..255 to 0..1, so 128 gives about 0.502.
            this.R = r * F_BYTE;
            this.G = g * F_BYTE;
            this.B = b * F_BYTE;
        }
        public ColorValue_RGB(UInt16 r, UInt16 g, UInt16 b)
        {
            // Channels map 0..65535 to 0..1, so 65535 gives 1.0.
            this.R = r * F_USHORT;
            this.G = g * F_USHORT;
            this.B = b * F_USHORT;
        }
        /// <summary>
        /// The vector needs at least three elements, and any extra ones are ignored.
        /// </summary>
        public ColorValue_RGB(float[] vector)
        {
            this.R = vector[0];
            this.G = vector[1];
            this.B = vector[2];
        }
        public float[] ToVector()
        {
            return new float[] { this.R, this.G, this.B };
        }
    }

    #endregion

    #region "value" structures

    public struct ColorValue_XYZ
    {
        public float X, Y, Z;
        /// <summary>
        /// Create a new XYZ structure.
        /// </summary>
        /// <param name="x">X value</param>
        /// <param name="y">Y value</param>
        /// <param name="z">Z value</param>
        public ColorValue_XYZ(float x, float y, float z)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
        }
        /// <summary>
        /// Create a new XYZ structure.
        /// </summary>
        /// <param name="vector">Three element vector containing X,Y,Z coordinates</param>
        public ColorValue_XYZ(float[] vector)
        {
            this.X = vector[0];
            this.Y = vector[1];
            this.Z = vector[2];
        }
        /// <summary>
        /// Convert [CIE 1931] XYZ values to [CIE 1931]/[CIE 1960] xyY values.
        /// </summary>
        /// <param name="w">Whitepoint</param>
        /// <returns>xyY structure</returns>
        public ColorValue_xyY To_xyY(Whitepoint w)
        {
            float Sum = this.X + this.Y + this.Z;
            // A zero sum, as for black, gives chromaticity 0,0 instead of dividing by zero.
            if (Math.Abs(Sum) > Single.Epsilon)
                return new ColorValue_xyY(this.X / Sum, this.Y / Sum, this.Y);
            else
                return new ColorValue_xyY(0, 0, this.Y);
        }
        /// <summary>
        /// Convert [CIE 1931] XYZ values to [CIE 1976] L*a*b* values.
        /// </summary>
        /// <param name="w">Whitepoint</param>
        /// <returns>Lab structure</returns>
        public ColorValue_Lab To_Lab(Whitepoint w)
        {
            // Each whitepoint component must be non-zero, or the ratios become infinite or NaN.
            float Xr = this.X / w.Value.X;
            float Yr = this.Y / w.Value.Y;
            float Zr = this.Z / w.Value.Z;

            float fx, fy, fz;
            // Ratios at or below 0.008856 use the linear segment instead of the cube root.
            fx = Xr > 0.008856f
                     ? Convert.ToSingle(Math.Pow(Xr, 1.0 / 3.0))
                     : ((903.3f * Xr + 16.0f) / 116.0f);
            fy = Yr > 0.008856f
                     ? Convert.ToSingle(Math.Pow(Yr, 1.0 / 3.0))
                     : ((903.3f * Yr + 16.0f) / 116.0f);
            fz = Zr > 0.008856f
                     ? Convert.ToSingle(Math.Pow(Zr, 1.0 / 3.0))
                     : ((903.3f * Zr + 16.0f) / 116.0f);
            float L = 116.0f * fy - 16.0f;
            float a = 500.0f * (fx - fy);
            float b = 200.0f * (fy - fz);
            // L is scaled from 0..100 to 0..1, and a and b are scaled by 0.005 and shifted by 0.5,
            // so -100..100 maps to 0..1. For example, a = 40 gives 0.7, and a = 0 gives 0.5.
            return new ColorValue_Lab((L * 0.01f), (a * 0.005f + 0.5f), (b * 0.005f + 0.5f));
        }
        /// <summary>
        /// Transforms the structure into a vector.
        /// </summary>
        /// <returns>A three element vector.</returns>
        public float[] ToVector()
        {
            return new float[] { this.X, this.Y, this.Z };
        }

    }
    
    #endregion
}
