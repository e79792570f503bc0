// Stand-in for Emgu CV 2 (Emgu.CV.dll): access to the pixels behind an image pointer, reading every
// depth as double and writing with OpenCV's saturation (round to nearest, clamp to the depth's range).
using System;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    internal sealed unsafe class PixelArray
    {
        public readonly int Rows, Cols, Channels;
        private readonly byte[,,] u8;
        private readonly sbyte[,,] s8;
        private readonly float[,,] f32;
        private readonly double[,,] f64;

        private PixelArray(Array pixels)
        {
            Rows = pixels.GetLength(0);
            Cols = pixels.GetLength(1);
            Channels = pixels.GetLength(2);
            u8 = pixels as byte[,,];
            s8 = pixels as sbyte[,,];
            f32 = pixels as float[,,];
            f64 = pixels as double[,,];
            if (u8 == null && s8 == null && f32 == null && f64 == null)
                throw new NotSupportedException("Unsupported image depth " + pixels.GetType().GetElementType());
        }

        /// <summary>The pixels of the image behind ptr; null for IntPtr.Zero.</summary>
        public static PixelArray Of(IntPtr ptr)
        {
            if (ptr == IntPtr.Zero)
                return null;
            IPixelArray img = GCHandle.FromIntPtr(ptr).Target as IPixelArray;
            if (img == null)
                throw new ArgumentException("The pointer leads to no image.");
            return new PixelArray(img.Pixels);
        }

        public bool IsByte { get { return u8 != null; } }

        public bool IsInteger { get { return u8 != null || s8 != null; } }

        /// <summary>v as this depth would store it.</summary>
        public double Cast(double v)
        {
            if (u8 != null) return Saturate(v, 0, 255);
            if (s8 != null) return Saturate(v, -128, 127);
            if (f32 != null) return (float)v;
            return v;
        }

        public bool SameSize(PixelArray o)
        {
            return o.Rows == Rows && o.Cols == Cols;
        }

        public double this[int r, int c, int ch]
        {
            get
            {
                if (u8 != null) return u8[r, c, ch];
                if (s8 != null) return s8[r, c, ch];
                if (f32 != null) return f32[r, c, ch];
                return f64[r, c, ch];
            }
            set
            {
                if (u8 != null) u8[r, c, ch] = (byte)Saturate(value, 0, 255);
                else if (s8 != null) s8[r, c, ch] = (sbyte)Saturate(value, -128, 127);
                else if (f32 != null) f32[r, c, ch] = (float)value;
                else f64[r, c, ch] = value;
            }
        }

        private static double Saturate(double v, double min, double max)
        {
            if (double.IsNaN(v)) return 0;
            v = Math.Round(v);
            return v < min ? min : v > max ? max : v;
        }

        /// <summary>The bit pattern of a stored value, for the bitwise operations.</summary>
        public long Bits(int r, int c, int ch)
        {
            if (u8 != null) return u8[r, c, ch];
            if (s8 != null) return (byte)s8[r, c, ch];
            if (f32 != null) { float f = f32[r, c, ch]; return *(int*)&f; }
            double d = f64[r, c, ch]; return *(long*)&d;
        }

        public void SetBits(int r, int c, int ch, long bits)
        {
            if (u8 != null) u8[r, c, ch] = (byte)bits;
            else if (s8 != null) s8[r, c, ch] = (sbyte)(byte)bits;
            else if (f32 != null) { int i = (int)bits; f32[r, c, ch] = *(float*)&i; }
            else f64[r, c, ch] = *(double*)&bits;
        }

        /// <summary>The bit pattern of v once saturated to this depth (how OpenCV converts a scalar).</summary>
        public long ToBits(double v)
        {
            if (u8 != null) return (byte)Saturate(v, 0, 255);
            if (s8 != null) return (byte)(sbyte)Saturate(v, -128, 127);
            if (f32 != null) { float f = (float)v; return *(int*)&f; }
            return *(long*)&v;
        }
    }
}
