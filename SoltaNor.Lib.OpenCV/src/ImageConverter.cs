/*
 * Moves image data between Emgu CV images and the library's own Matrix, RGBImage and ARGBImage
 * types, and between byte and float images, through small converter objects. Each converter
 * answers CheckSupport for exactly one pair of types or one family of pairs, and DoConversion
 * checks the same condition again before copying pixel by pixel. Emgu stores pixels as Data[row,
 * column, channel], while the library arrays are indexed [x, y], so every copy swaps the first two
 * indices. Byte values 0..255 map to floats 0..1 and back with clamping. Initialize must run once
 * before any conversion, so that DataTypeTools knows these converters.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using Emgu.CV;
using Emgu.CV.Structure;

using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.OpenCV
{
    internal static class ImageConverter
    {
        #region Type-Converter
        /// <summary>
        /// Copies a one-channel Emgu image into a Matrix of the same element type, so no value
        /// changes and only the indexing is swapped.
        /// </summary>
        private class GrayImageToMatrixConverter<T> : ITypeConverter
            where T : new()
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                // Only this exact pair is accepted; a subclass of either type or another depth
                // makes this false.
                return
                    from == typeof(Image<Gray, T>) &&
                    to == typeof(SoltaNor.Types.Base.Matrix<T>);
            }

            public object DoConversion(object o, Type to)
            {
                // The exact runtime type is compared, so CheckSupport and DoConversion accept the
                // same cases, and a null input fails here with NullReferenceException before any
                // copy.
                if (o.GetType() != typeof(Image<Gray, T>) || to != typeof(SoltaNor.Types.Base.Matrix<T>))
                    throw new NotSupportedException();

                Image<Gray, T> inImg = (Image<Gray, T>)o;
                int height = inImg.Height;
                int width = inImg.Width;
                T[,,] dataIn = inImg.Data;

                // The result is sized [width, height], the reverse of the Emgu row-major layout.
                T[,] outArr = new T[inImg.Width,inImg.Height];
                // Channel 0 is the only channel of a gray image. For example, the pixel in row 2,
                // column 5 is stored at outArr[5, 2].
                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                        outArr[w, h] = dataIn[h, w, 0];

                return new SoltaNor.Types.Base.Matrix<T>(outArr);
            }

            #endregion
        }

        /// <summary>
        /// Reverse of GrayImageToMatrixConverter: builds a new gray Emgu image from a Matrix of the
        /// same element type.
        /// </summary>
        private class MatrixToGrayImageConverter<T> : ITypeConverter
            where T : new()
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(SoltaNor.Types.Base.Matrix<T>) &&
                    to == typeof(Image<Gray, T>);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(SoltaNor.Types.Base.Matrix<T>) || to != typeof(Image<Gray, T>))
                    throw new NotSupportedException();

                SoltaNor.Types.Base.Matrix<T> matrix = (SoltaNor.Types.Base.Matrix<T>)o;
                // The explicit cast gives the matrix data as a 2-D array indexed [x, y], matching
                // how the matrix was built above.
                T[,] matData = (T[,])matrix;
                int height = matrix.Height;
                int width = matrix.Width;

                // The Emgu constructor takes width first, then height, and the new image is filled
                // completely by the loop below.
                Image<Gray, T> outImg = new Image<Gray, T>(width, height);
                T[,,] dataOut = outImg.Data;
                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                        dataOut[h, w, 0] = matData[w, h];
                return outImg;
            }

            #endregion
        }

        /// <summary>
        /// Turns a float gray image whose values should lie in 0..1 into a byte Matrix in 0..255.
        /// </summary>
        private class GraySingleToMatrixByteConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(Image<Gray, Single>) &&
                    to == typeof(SoltaNor.Types.Base.Matrix<byte>);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(Image<Gray, Single>) || to != typeof(SoltaNor.Types.Base.Matrix<byte>))
                    throw new NotSupportedException();

                Image<Gray, Single> inImg = (Image<Gray, Single>)o;
                int height = inImg.Height;
                int width = inImg.Width;
                Single[,,] dataIn = inImg.Data;

                byte[,] outArr = new byte[width, height];
                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                    {
                        Single val = dataIn[h, w, 0];
                        // Clamping keeps the product inside 0..255, so the byte cast cannot wrap
                        // around for out-of-range values.
                        if (val < 0f)
                            val = 0f;
                        if (val > 1f)
                            val = 1f;
                        // The cast truncates toward zero, so 0.5 becomes 127 (from 127.5) and only
                        // exactly 1.0 reaches 255.
                        outArr[w, h] = (byte)(val * 255);
                    }

                return new SoltaNor.Types.Base.Matrix<byte>(outArr);
            }

            #endregion
        }

        /// <summary>
        /// Reverse of GraySingleToMatrixByteConverter: scales byte matrix values into floats from 0
        /// to 1.
        /// </summary>
        private class MatrixByteToGraySingleConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(SoltaNor.Types.Base.Matrix<byte>) &&
                    to == typeof(Image<Gray, Single>);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(SoltaNor.Types.Base.Matrix<byte>) || to != typeof(Image<Gray, Single>))
                    throw new NotSupportedException();

                SoltaNor.Types.Base.Matrix<byte> matrix = (SoltaNor.Types.Base.Matrix<byte>)o;
                byte[,] matData = (byte[,])matrix;
                int height = matrix.Height;
                int width = matrix.Width;

                Image<Gray, Single> outImg = new Image<Gray, Single>(width, height);
                Single[,,] dataOut = outImg.Data;
                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                        dataOut[h, w, 0] = matData[w, h] / 255f;
                return outImg;
            }

            #endregion
        }

        /// <summary>
        /// Splits an 8-bit Emgu color image into three separate byte planes wrapped in an RGBImage.
        /// </summary>
        private class BgrImageToRGBImageConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(Image<Bgr, byte>) &&
                    to == typeof(RGBImage);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(Image<Bgr, byte>) || to != typeof(RGBImage))
                    throw new NotSupportedException();

                Image<Bgr, byte> img = (Image<Bgr, byte>)o;
                int height = img.Height;
                int width = img.Width;
                byte[,,] imgData = img.Data;

                byte[,] rArr = new byte[width, height];
                byte[,] gArr = new byte[width, height];
                byte[,] bArr = new byte[width, height];

                // Emgu stores color channels in B, G, R order, so channel 0 goes to the blue plane
                // and channel 2 to the red plane.
                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                    {
                        bArr[w, h] = imgData[h, w, 0];
                        gArr[w, h] = imgData[h, w, 1];
                        rArr[w, h] = imgData[h, w, 2];
                    }

                // The RGBImage constructor receives the planes in R, G, B order.
                return new RGBImage(
                    new SoltaNor.Types.Base.Matrix<byte>(rArr),
                    new SoltaNor.Types.Base.Matrix<byte>(gArr),
                    new SoltaNor.Types.Base.Matrix<byte>(bArr));
            }

            #endregion
        }

        /// <summary>
        /// Reassembles an RGBImage's three byte planes into one interleaved Emgu image with B, G, R
        /// channel order.
        /// </summary>
        private class RGBImageToBgrImageConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(RGBImage) &&
                    to == typeof(Image<Bgr, byte>);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(RGBImage) || to != typeof(Image<Bgr, byte>))
                    throw new NotSupportedException();
                RGBImage prgb = (RGBImage)o;
                // Planes are fetched by name and cast to byte[,] indexed [x, y].
                byte[,] rArr = (byte[,])prgb["R"];
                byte[,] gArr = (byte[,])prgb["G"];
                byte[,] bArr = (byte[,])prgb["B"];
                // Size is taken only from the R plane, so the G and B planes must be at least as
                // large for the loop to stay in bounds.
                int height = prgb["R"].Height;
                int width = prgb["R"].Width;

                Image<Bgr, byte> img = new Image<Bgr, byte>(width, height);
                byte[,,] imgData = img.Data;

                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                    {
                        imgData[h, w, 0] = bArr[w, h];
                        imgData[h, w, 1] = gArr[w, h];
                        imgData[h, w, 2] = rArr[w, h];
                    }

                return img;
            }

            #endregion
        }


        /// <summary>
        /// Like BgrImageToRGBImageConverter, with a fourth alpha plane taken from channel 3.
        /// </summary>
        private class BgraImageToARGBImageConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(Image<Bgra, byte>) &&
                    to == typeof(ARGBImage);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(Image<Bgra, byte>) || to != typeof(ARGBImage))
                    throw new NotSupportedException();

                Image<Bgra, byte> img = (Image<Bgra, byte>)o;
                int height = img.Height;
                int width = img.Width;
                byte[,,] imgData = img.Data;

                byte[,] rArr = new byte[width, height];
                byte[,] gArr = new byte[width, height];
                byte[,] bArr = new byte[width, height];
                byte[,] aArr = new byte[width, height];

                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                    {
                        bArr[w, h] = imgData[h, w, 0];
                        gArr[w, h] = imgData[h, w, 1];
                        rArr[w, h] = imgData[h, w, 2];
                        aArr[w, h] = imgData[h, w, 3];
                    }

                // ARGBImage takes its planes in A, R, G, B order, unlike the B, G, R, A order of
                // the source channels.
                return new ARGBImage(
                    new SoltaNor.Types.Base.Matrix<byte>(aArr),
                    new SoltaNor.Types.Base.Matrix<byte>(rArr),
                    new SoltaNor.Types.Base.Matrix<byte>(gArr),
                    new SoltaNor.Types.Base.Matrix<byte>(bArr));
            }

            #endregion
        }
 
        /// <summary>
        /// Reverse of BgraImageToARGBImageConverter: interleaves the A, R, G and B planes into one
        /// Emgu image.
        /// </summary>
        private class ARGBImageToBgraImageConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                return
                    from == typeof(ARGBImage) &&
                    to == typeof(Image<Bgra, byte>);
            }

            public object DoConversion(object o, Type to)
            {
                if (o.GetType() != typeof(ARGBImage) || to != typeof(Image<Bgra, byte>))
                    throw new NotSupportedException();
                ARGBImage pargb = (ARGBImage)o;
                byte[,] aArr = (byte[,])pargb["A"];
                byte[,] rArr = (byte[,])pargb["R"];
                byte[,] gArr = (byte[,])pargb["G"];
                byte[,] bArr = (byte[,])pargb["B"];
                // As in the RGB case, width and height come from the R plane alone, and the other
                // three planes are read with the same bounds.
                int height = pargb["R"].Height;
                int width = pargb["R"].Width;

                Image<Bgra, byte> img = new Image<Bgra, byte>(width, height);
                byte[,,] imgData = img.Data;

                for (int h = 0; h < height; h++)
                    for (int w = 0; w < width; w++)
                    {
                        // Writes back into the B, G, R, A channel layout that Emgu's Bgra color
                        // uses.
                        imgData[h, w, 0] = bArr[w, h];
                        imgData[h, w, 1] = gArr[w, h];
                        imgData[h, w, 2] = rArr[w, h];
                        imgData[h, w, 3] = aArr[w, h];
                    }

                return img;
            }

            #endregion
        }

        /// <summary>
        /// Converts any Emgu color image from byte depth to float depth and keeps its color type,
        /// scaling each value by 1/255.
        /// </summary>
        private class ByteToSingleConverter : ITypeConverter
        {
            #region ITypeConverter Members

            public bool CheckSupport(Type to, Type from)
            {
                // Accepts a whole family of pairs: both types must be constructed from Image<,>,
                // the source must be byte with a color implementing IColor, and the target must
                // have the same color with Single depth.
                if (from.IsGenericType && from.GetGenericTypeDefinition() == typeof(Image<,>) &&
                    to.IsGenericType && to.GetGenericTypeDefinition() == typeof(Image<,>))
                {
                    Type[] fromT = from.GetGenericArguments();
                    if (typeof(IColor).IsAssignableFrom(fromT[0]) && fromT[1] == typeof(Byte))
                    {
                        Type[] toT = to.GetGenericArguments();
                        if (toT[0] == fromT[0] && toT[1] == typeof(Single))
                            return true;
                    }
                }
                return false;
            }

            public object DoConversion(object o, Type to)
            {
                // Image.Convert needs the color type at compile time, so each supported color gets
                // its own branch with a concrete cast.
                Type toColor = to.GetGenericArguments()[0];
                if (toColor == typeof(Emgu.CV.Structure.Gray))
                {
                    // Convert applies the delegate to every depth value of every channel and
                    // returns a new Image<Gray, Single>.
                    return ((Image<Gray, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Bgr))
                {
                    return ((Image<Bgr, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Bgra))
                {
                    return ((Image<Bgra, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Hls))
                {
                    return ((Image<Hls, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Hsv))
                {
                    return ((Image<Hsv, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Lab))
                {
                    return ((Image<Lab, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Luv))
                {
                    return ((Image<Luv, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Xyz))
                {
                    return ((Image<Xyz, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                if (toColor == typeof(Ycc))
                {
                    return ((Image<Ycc, Byte>)o).Convert<Single>(
                        new Converter<byte, Single>(Convert));
                }
                // A color type that CheckSupport accepts but that has no branch above ends up
                // here.
                throw new NotSupportedException();
            }

            #endregion

            /// <summary>
            /// Maps 0..255 to 0.0..1.0, for example 51 becomes 0.2.
            /// </summary>
            private static Single Convert(byte value)
            {
                return (float)value / 255f;
            }
        }

        /// <summary>
        /// Counterpart of ByteToSingleConverter: converts float Emgu images of any listed color
        /// type to byte depth, clamping to 0..1 first.
        /// </summary>
        private class SingleToByteConverter : ITypeConverter
        {
            #region ITypeConverter Members

            /// <summary>
            /// Same type-shape test as ByteToSingleConverter with the depths swapped: source
            /// Single, target Byte, same color type.
            /// </summary>
            public bool CheckSupport(Type to, Type from)
            {
                if (from.IsGenericType && from.GetGenericTypeDefinition() == typeof(Image<,>) &&
                    to.IsGenericType && to.GetGenericTypeDefinition() == typeof(Image<,>))
                {
                    Type[] fromT = from.GetGenericArguments();
                    if (typeof(IColor).IsAssignableFrom(fromT[0]) && fromT[1] == typeof(Single))
                    {
                        Type[] toT = to.GetGenericArguments();
                        if (toT[0] == fromT[0] && toT[1] == typeof(Byte))
                            return true;
                    }
                }
                return false;
            }

            public object DoConversion(object o, Type to)
            {
                // Dispatch again goes by the target color type. The input is not checked
                // separately, so it must already be the matching Single image for the cast to
                // succeed.
                Type toColor = to.GetGenericArguments()[0];
                if (toColor == typeof(Emgu.CV.Structure.Gray))
                {
                    return ((Image<Gray, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Bgr))
                {
                    return ((Image<Bgr, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Bgra))
                {
                    return ((Image<Bgra, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Hls))
                {
                    return ((Image<Hls, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Hsv))
                {
                    return ((Image<Hsv, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Lab))
                {
                    return ((Image<Lab, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Luv))
                {
                    return ((Image<Luv, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Xyz))
                {
                    return ((Image<Xyz, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                if (toColor == typeof(Ycc))
                {
                    return ((Image<Ycc, Single>)o).Convert<Byte>(
                        new Converter<Single, byte>(Convert));
                }
                // Color types without a branch are rejected here, as in ByteToSingleConverter.
                throw new NotSupportedException();
            }

            #endregion

            /// <summary>
            /// Clamping before scaling keeps the result in 0..255. For example, -0.2 gives 0, 0.999
            /// gives 254 (from 254.745 truncated) and 3.0 gives 255.
            /// </summary>
            private static byte Convert(Single value)
            {
                if (value > 1f)
                    value = 1f;
                if (value < 0f)
                    value = 0f;
                return (byte)(value * 255f);
            }
        }
        #endregion

        /// <summary>
        /// Guards Initialize so that several callers trigger the registration only once.
        /// </summary>
        private static bool init = false;
        /// <summary>
        /// Registers each converter of this class with DataTypeTools. Later calls return at once,
        /// so the converters are not registered twice.
        /// </summary>
        internal static void Initialize()
        {
            if (init)
                return;

            // The generic gray/Matrix converters are registered once for byte depth and once for
            // float depth.
            DataTypeTools.RegisterTypeConverter(new GrayImageToMatrixConverter<Byte>());
            DataTypeTools.RegisterTypeConverter(new MatrixToGrayImageConverter<Byte>());
            DataTypeTools.RegisterTypeConverter(new GrayImageToMatrixConverter<Single>());
            DataTypeTools.RegisterTypeConverter(new MatrixToGrayImageConverter<Single>());
            DataTypeTools.RegisterTypeConverter(new BgrImageToRGBImageConverter());
            DataTypeTools.RegisterTypeConverter(new RGBImageToBgrImageConverter());
            DataTypeTools.RegisterTypeConverter(new BgraImageToARGBImageConverter());
            DataTypeTools.RegisterTypeConverter(new ARGBImageToBgraImageConverter());
            DataTypeTools.RegisterTypeConverter(new ByteToSingleConverter());
            DataTypeTools.RegisterTypeConverter(new SingleToByteConverter());
            DataTypeTools.RegisterTypeConverter(new GraySingleToMatrixByteConverter());
            DataTypeTools.RegisterTypeConverter(new MatrixByteToGraySingleConverter());

            // The flag is set only after every registration has run.
            init = true;
        }
    }
}
