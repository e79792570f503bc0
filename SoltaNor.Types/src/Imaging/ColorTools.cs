/*
 * Helpers for 8-bit grayscale images: converting between Matrix objects of byte, ushort or float
 * pixels and 8bpp indexed GDI+ bitmaps, mean and median filters over a pixel's neighbourhood,
 * gradient drawing, and mapping a BitDepth to its element, matrix and RGB or ARGB image types. A
 * gray palette built once in the static constructor is attached to each bitmap the
 * BitmapFromMatrix overloads create, so index i shows as gray level i. Matrices are indexed [x,
 * y], while bitmap memory is walked row by row with the width rounded up to four bytes. The
 * GetColorValue and SetColorValue extensions present each pixel format as a float from 0 to 1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using SoltaNor.Types.Base;
using System.Collections.Generic;

namespace SoltaNor.Types.Imaging
{
    public static class ColorTools
    {


        /// <summary>
        /// Shared palette mapping index i to opaque gray (i, i, i).
        /// </summary>
        static readonly ColorPalette palette8bpp;

        static ColorTools()
        {
            // ColorPalette has no public constructor, so one is taken from a throwaway 8bpp
            // bitmap, which is disposed once its palette has been read.
            var bmp = new Bitmap(1, 1, PixelFormat.Format8bppIndexed);
            palette8bpp = bmp.Palette;
            bmp.Dispose();

            // An 8bpp indexed palette has 256 entries; filling all of them turns it into a linear
            // gray ramp.
            for (int i = 0; i < 256; i++)
                palette8bpp.Entries[i] = Color.FromArgb(255, i, i, i);
        }

        /// <summary>
        /// Splits area into colors.Length - 1 equal bands along the chosen axis and fills each with
        /// a linear blend from colors[j] to colors[j + 1], e.g. a width of 90 with four colors
        /// gives three bands of 30; with fewer than two colors the loop never runs.
        /// </summary>
        public static void DrawGradient(Graphics g, RectangleF area, Color[] colors, bool vertical)
        {
            float len = (vertical ? area.Height : area.Width) / (colors.Length - 1);
            for (int j = 0; j < colors.Length - 1; j++)
            {
                PointF start;
                PointF end;
                if (vertical)
                {
                    // The 0.001 offsets stretch each band slightly past its share at both ends, so
                    // neighbouring bands overlap a little rather than meeting exactly.
                    start = new PointF(area.X, area.Y - 0.001f + j * len);
                    end = new PointF(area.X, area.Y + 0.001f + (j + 1) * len);
                }
                else
                {
                    start = new PointF(area.X - 0.001f + j * len, area.Y);
                    end = new PointF(area.X + 0.001f + (j + 1) * len, area.Y);
                }
                // Each band needs its own brush for its own endpoints and colors; the brush is
                // disposed straight after its fill.
                var brush = new System.Drawing.Drawing2D.LinearGradientBrush(start, end, colors[j], colors[j + 1]);
                if (vertical)
                    g.FillRectangle(brush, start.X, start.Y, area.Width, end.Y - start.Y);
                else
                    g.FillRectangle(brush, start.X, start.Y, end.X - start.X, area.Height);
                brush.Dispose();
            }
        }

        /// <summary>
        /// The channel's value at (x, y), or missing when the channel is absent or smaller than (x, y).
        /// </summary>
        public static T ChannelValue<T>(bool present, T[,] channel, int x, int y, T missing)
        {
            // GetLength(0) bounds x and GetLength(1) bounds y, matching channel[x, y]; when
            // present is false the bounds test is skipped, so channel may then be null.
            return present && x < channel.GetLength(0) && y < channel.GetLength(1) ? channel[x, y] : missing;
        }

        #region Filters

        /// <summary>
        /// Averages the square window of side 2 * radius + 1 centred on (x, y), skipping positions
        /// outside bmpW by bmpH; radius 0 returns the pixel itself.
        /// </summary>
        public static byte BuildMean(Matrix<byte> bitmap, int radius, int bmpW, int bmpH, int x, int y)
        {
            var bmpMat = (byte[,])bitmap;
            if (radius == 0)
                return bmpMat[x, y];
            var divider = 0;
            var average = 0;
            var min1 = x - radius;
            var max1 = x + radius;
            var min2 = y - radius;
            var max2 = y + radius;
            // The upper bounds are inclusive. With radius 1 at (5,5), i and j each run from 4 to
            // 6, which covers nine pixels.
            for (var i = min1; i <= max1; i++)
            for (var j = min2; j <= max2; j++)
            {
                if (i < 0 || i >= bmpW || j < 0 || j >= bmpH)
                    continue;
                // Only pixels inside the bounds are counted, so edges average fewer values: radius
                // 1 at (0, 0) uses four pixels.
                divider++;
                average += bmpMat[i, j];
            }
            // Integer division truncates, e.g. a sum of 10 over 4 pixels gives 2.
            return Convert.ToByte(average / divider);
        }

        /// <summary>
        /// Median over the same clipped square window as BuildMean, returned as a float so that an
        /// even count can give a half value.
        /// </summary>
        public static float BuildMedian(Matrix<byte> bitmap, int radius, int bmpW, int bmpH, int x, int y)
        {
            var bmpMat = (byte[,])bitmap;
            var pixels = new List<byte>();
            var min1 = x - radius;
            var max1 = x + radius;
            var min2 = y - radius;
            var max2 = y + radius;
            for (var i = min1; i <= max1; i++)
            for (var j = min2; j <= max2; j++)
            {
   	            if (i < 0 || i >= bmpW || j < 0 || j >= bmpH)
       	            continue;
           	    pixels.Add(bmpMat[i, j]);
            }

            // After sorting, the middle value sits at index Count / 2, and for even counts the
            // other middle value at Count / 2 - 1.
            pixels.Sort();
            var len = pixels.Count/2;
            var med = (float)pixels[len];
            // With an even count the two middle values are averaged in float arithmetic, e.g. [2,
            // 3] gives 2.5 and [1, 3, 5, 7] gives 4.
            if (0 == (pixels.Count & 1)) // case of even number
                med = (pixels[len - 1] + med) / 2;
            return med;
        }
        
        #endregion

        #region Image Transformation Methods
        
        /// <summary>
        /// Copies the matrix into a new 8bpp indexed bitmap, one byte per pixel, and attaches the
        /// gray palette so that byte values show as gray levels.
        /// </summary>
        public static unsafe Bitmap BitmapFromMatrix(Matrix<byte> mat)
        {
	        var bmp = new Bitmap(mat.Width, mat.Height, PixelFormat.Format8bppIndexed);
            var bitmapData = bmp.LockBits(new Rectangle(0, 0, mat.Width, mat.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            	    
            try
            {
            	var width = mat.Width;
        	    var height = mat.Height;
        	    var stride = mat.Width; // Stride ist die aufgerundete Breite
        	    // Rows are padded to a multiple of four bytes, e.g. width 10 gives a stride of 12,
        	    // and pixel (i, j) lives at stride * j + i.
        	    if ((stride % 4) > 0) stride += 4-(stride % 4);   
        	    var matd = (byte[,])mat;
        	    var bitmap = (byte*)bitmapData.Scan0;   	    
	    		for (int j = 0; j < height; ++j)
                	for (int i = 0; i < width; ++i)
                    	bitmap[stride * j + i] = matd[i, j];		     
            }
            finally
            {
            	bmp.UnlockBits(bitmapData);
            }
            // Bitmap.Palette hands out a copy, so the ramp reaches the image only through this
            // assignment, made once the bits are unlocked.
            bmp.Palette = palette8bpp;	
            return bmp;
        }


        public static unsafe Bitmap BitmapFromMatrix(Matrix<ushort> mat)
        {
	        var bmp = new Bitmap(mat.Width, mat.Height, PixelFormat.Format8bppIndexed);
            var bitmapData = bmp.LockBits(new Rectangle(0, 0, mat.Width, mat.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            
            try
            {
            	var width = mat.Width;
        	    var height = mat.Height;
        	    var stride = mat.Width; // Stride ist die aufgerundete Breite
        	    if ((stride % 4) > 0) stride += 4-(stride % 4);   
        	    var matd = (ushort[,])mat;
        	    var bitmap = (byte*)bitmapData.Scan0;     
				// Keeps only the high byte of each 16-bit value, e.g. 65535 gives 255 and 0x1234
				// gives 0x12; values below 256 become 0.
				for (int j = 0; j < height; ++j)
                	for (int i = 0; i < width; ++i)
                    	bitmap[stride * j + i] = (byte)(matd[i, j] >> 8);
		     
            }
            finally
            {
            	bmp.UnlockBits(bitmapData);
            }
            bmp.Palette = palette8bpp;
            return bmp;
        }
        
        public static unsafe Bitmap BitmapFromMatrix(Matrix<float> mat)
        {
	        var bmp = new Bitmap(mat.Width, mat.Height, PixelFormat.Format8bppIndexed);
            var bitmapData = bmp.LockBits(new Rectangle(0, 0, mat.Width, mat.Height), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
            
            try
            {
            	var width = mat.Width;
        	    var height = mat.Height;
        	    var stride = mat.Width; // Stride ist die aufgerundete Breite
        	    if ((stride % 4) > 0) stride += 4-(stride % 4);   
        	    var matd = (float[,])mat;
        	    var bitmap = (byte*)bitmapData.Scan0;     
				// Values are clamped to 0 to 1 and scaled by 255 with truncation, e.g. 0.5 gives
				// 127 and 1.2 gives 255.
				for (int j = 0; j < height; ++j)
                	for (int i = 0; i < width; ++i)
                    	bitmap[stride * j + i] = (byte)(Math.Min(1f, Math.Max(0f, matd[i, j])) * 255f);
		     
            }
            finally
            {
            	bmp.UnlockBits(bitmapData);
            }
            bmp.Palette = palette8bpp;
            return bmp;
        }

        /// <summary>
        /// Reads the index bytes of an 8bpp bitmap back into a byte matrix using the same padded
        /// stride as BitmapFromMatrix; the palette colors themselves are not consulted.
        /// </summary>
        public static unsafe Matrix<byte> MatrixFromBitmap(Bitmap bmp)
        {
        	var width = bmp.Width;
        	var height = bmp.Height;
        	var mat = new Matrix<byte>(width, height, 0);
        	var bitmapData = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format8bppIndexed);

        	try
            {
        	    var stride = width; // Stride ist die aufgerundete Breite
        	    if ((stride % 4) > 0) stride += 4-(stride % 4);   
        	    var matd = (byte[,])mat;
        	    var bitmap = (byte*)bitmapData.Scan0;     
				for (int j = 0; j < height; ++j)
                	for (int i = 0; i < width; ++i)
                    	matd[i, j] = (bitmap[stride * j + i]);
            }
            finally
            {
            	bmp.UnlockBits(bitmapData);
            }
                		
			return mat;
		}

        
        #endregion
        

        #region Interfaces zu anderen DataTypes

        /// <summary>
        /// Maps each BitDepth to its per-channel element type, and any other value throws
        /// ArgumentOutOfRangeException; the three methods below follow the same order of byte,
        /// ushort and float.
        /// </summary>
        public static Type GetElementType(BitDepth precision)
        {
            switch (precision)
            {
                case BitDepth.Low8Bit:
                    return typeof(byte);
                case BitDepth.Mid16Bit:
                    return typeof(ushort);
                case BitDepth.High32BitFloat:
                    return typeof(float);
                default:
                    throw new ArgumentOutOfRangeException("precision");
            }
        }

        public static Type GetMatrixType(BitDepth precision)
        {
            switch (precision)
            {
                case BitDepth.Low8Bit:
                    return typeof(Matrix<byte>);
                case BitDepth.Mid16Bit:
                    return typeof(Matrix<ushort>);
                case BitDepth.High32BitFloat:
                    return typeof(Matrix<float>);
                default:
                    throw new ArgumentOutOfRangeException("precision");
            }
        }

        public static Type GetRGBType(BitDepth precision)
        {
            switch (precision)
            {
                case BitDepth.Low8Bit:
                    return typeof (RGBImage);
                case BitDepth.Mid16Bit:
                    return typeof (RGBImage16);
                case BitDepth.High32BitFloat:
                    return typeof (RGBImage32);
                default:
                    throw new ArgumentOutOfRangeException("precision");
            }
        }

        public static Type GetARGBType(BitDepth precision)
        {
            switch (precision)
            {
                case BitDepth.Low8Bit:
                    return typeof(ARGBImage);
                case BitDepth.Mid16Bit:
                    return typeof(ARGBImage16);
                case BitDepth.High32BitFloat:
                    return typeof(ARGBImage32);
                default:
                    throw new ArgumentOutOfRangeException("precision");
            }
        }

        /// <summary>
        /// The float overloads pass values through unchanged, without the clamping that the byte
        /// and ushort setters apply.
        /// </summary>
        public static float GetColorValue(this Matrix<float> m, int x, int y)
        {
            return m[x, y];
        }

        public static void SetColorValue(this Matrix<float> m, int x, int y, float value)
        {
            m[x, y] = value;
        }
        /// <summary>
        /// Normalises to the range 0 to 1, e.g. 255 gives 1 and 51 gives 0.2.
        /// </summary>
        public static float GetColorValue(this Matrix<byte> m, int x, int y)
        {
            return m[x, y] * (1f / 255f);
        }

        /// <summary>
        /// Clamps to 0 to 1 before scaling and then truncates, e.g. 0.5 gives 127 and -0.3 gives 0.
        /// </summary>
        public static void SetColorValue(this Matrix<byte> m, int x, int y, float value)
        {
            m[x, y] = (byte) (Math.Min(1, Math.Max(0, value)) * 255);
        }

        /// <summary>
        /// Normalises by 65535, so 65535 reads as 1 and 32768 as about 0.5.
        /// </summary>
        public static float GetColorValue(this Matrix<ushort> m, int x, int y)
        {
            return m[x, y] * (1f / 65535f);
        }

        /// <summary>
        /// Same clamping as the byte setter, scaled to 65535, e.g. 0.5 gives 32767.
        /// </summary>
        public static void SetColorValue(this Matrix<ushort> m, int x, int y, float value)
        {
            m[x, y] = (ushort) (Math.Min(1, Math.Max(0,value)) * ushort.MaxValue);
        }

        #endregion

    }
}
