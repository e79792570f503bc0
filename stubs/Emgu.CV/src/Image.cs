// Stand-in for Emgu CV 2 (Emgu.CV.dll): IImage and Image<TColor,TDepth>. The pixels live in the managed
// Data array; Ptr is a weak GCHandle back to the image, which CvInvoke resolves to that array.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Emgu.CV
{
    public interface IImage
    {
        IntPtr Ptr { get; }
        Size Size { get; }
    }

    internal interface IPixelArray
    {
        Array Pixels { get; }
    }

    /// <summary>An image of Height rows and Width columns; Data is indexed [row, column, channel].</summary>
    public class Image<TColor, TDepth> : IImage, IPixelArray
        where TColor : struct, IColor
        where TDepth : new()
    {
        private readonly TDepth[,,] data;
        private GCHandle handle;

        public Image(int width, int height)
        {
            data = new TDepth[height, width, new TColor().Dimension];
            handle = GCHandle.Alloc(this, GCHandleType.Weak);
        }

        ~Image()
        {
            if (handle.IsAllocated)
                handle.Free();
        }

        public TDepth[,,] Data { get { return data; } }

        public int Width { get { return data.GetLength(1); } }

        public int Height { get { return data.GetLength(0); } }

        public Size Size { get { return new Size(Width, Height); } }

        public IntPtr Ptr { get { return GCHandle.ToIntPtr(handle); } }

        Array IPixelArray.Pixels { get { return data; } }

        /// <summary>A new image of the same colour type whose every value is converter(value).</summary>
        public Image<TColor, TOtherDepth> Convert<TOtherDepth>(Converter<TDepth, TOtherDepth> converter)
            where TOtherDepth : new()
        {
            Image<TColor, TOtherDepth> result = new Image<TColor, TOtherDepth>(Width, Height);
            TOtherDepth[,,] dst = result.Data;
            for (int r = 0; r < data.GetLength(0); r++)
                for (int c = 0; c < data.GetLength(1); c++)
                    for (int ch = 0; ch < data.GetLength(2); ch++)
                        dst[r, c, ch] = converter(data[r, c, ch]);
            return result;
        }
    }
}
