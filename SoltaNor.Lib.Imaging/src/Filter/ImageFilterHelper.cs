/*
 * Applies user-supplied per-channel filter delegates to a token's image or matrix. The delegate is
 * chosen by element type: byte, ushort or float. A multi-channel image has each channel filtered
 * in parallel, and the results are reassembled into a new image of the same type. SupportedTypes
 * lists only the types whose depth has a delegate assigned, so a node can declare its accepted
 * port types from whichever filters it set. Process gives back the source token untouched when any
 * token in the set is not set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoltaNor.Core;
using SoltaNor.Types;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using System.Threading.Tasks;

namespace SoltaNor.Lib.Imaging.Filter
{
    class ImageFilterHelper
    {
        /// <summary>
        /// Each set groups the matrix type and the image types whose channels are matrices of one
        /// element type. SupportedTypes merges these sets.
        /// </summary>
        private static readonly HashSet<Type> types8Bit
            = new HashSet<Type>() { typeof(Matrix<byte>), typeof(RGBImage), typeof(ARGBImage) };
        private static readonly HashSet<Type> types16Bit
            = new HashSet<Type>() { typeof(Matrix<ushort>), typeof(RGBImage16), typeof(ARGBImage16) };
        private static readonly HashSet<Type> types32Bit
            = new HashSet<Type>() { typeof(Matrix<float>), typeof(RGBImage32), typeof(ARGBImage32), typeof(XYZImage32), typeof(LabImage32) };

        public ImageFilter<byte> Filter8Bit { get; set; }
        public ImageFilter<ushort> Filter16Bit { get; set; }
        public ImageFilter<float> Filter32Bit { get; set; }
        /// <summary>
        /// A new array is built on every read. For example, with only Filter8Bit and Filter32Bit
        /// set it holds 3 + 5 = 8 types and no 16-bit ones. Array order follows the HashSet and is
        /// not fixed.
        /// </summary>
        public Type[] SupportedTypes
        {
            get
            {
                HashSet<Type> types = new HashSet<Type>();
                if (Filter8Bit != null)
                    types.UnionWith(types8Bit);
                if (Filter16Bit != null)
                    types.UnionWith(types16Bit);
                if (Filter32Bit != null)
                    types.UnionWith(types32Bit);
                return types.ToArray<Type>();
            }
        }

        /// <summary>
        /// The delegate receives one channel matrix and returns the filtered channel. For
        /// multi-channel images it is invoked on several channels at the same time.
        /// </summary>
        public delegate Matrix<T> ImageFilter<T>(Matrix<T> src);

        public Token Process(TokenSet ts, InPort srcIP)
        {
            Token dt = ts[srcIP];
            // A NotSet minimum means at least one port in the set lacks a value. Then no filtering
            // happens and the source token is returned as it is.
            if (ts.MinTokenState == TokenState.NotSet)
                return dt;

            Object obj = dt.Value;
            Object res = null;

            // Branches are tested in order with is, and the first match wins.
            if (obj is ARGBImage)
            {
                ARGBImage img = (ARGBImage)obj;
                Matrix<byte> a = null;
                Matrix<byte> r = null;
                Matrix<byte> g = null;
                Matrix<byte> b = null;

                // Parallel.Invoke blocks until all four delegates have returned, so every channel
                // variable is assigned before the image is built. An exception from any delegate
                // comes out wrapped in an AggregateException.
                Parallel.Invoke(
                    () => a = Filter8Bit(img.A),
                    () => r = Filter8Bit(img.R),
                    () => g = Filter8Bit(img.G),
                    () => b = Filter8Bit(img.B)
                );

                res = new ARGBImage(a, r, g, b);
            }
            else if (obj is RGBImage)
            {
                RGBImage img = (RGBImage)obj;
                Matrix<byte> r = null;
                Matrix<byte> g = null;
                Matrix<byte> b = null;

                Parallel.Invoke(
                        () => r = Filter8Bit(img.R),
                        () => g = Filter8Bit(img.G),
                        () => b = Filter8Bit(img.B)
                 );

                res = new RGBImage(r, g, b);
            }
            else if (obj is Matrix<byte>)
                res = Filter8Bit((Matrix<byte>)obj);

            // 16 bit
            else if (obj is ARGBImage16)
            {
                ARGBImage16 img = (ARGBImage16)obj;
                Matrix<ushort> a = null;
                Matrix<ushort> r = null;
                Matrix<ushort> g = null;
                Matrix<ushort> b = null;

                Parallel.Invoke(
                    () => a = Filter16Bit(img.A),
                    () => r = Filter16Bit(img.R),
                    () => g = Filter16Bit(img.G),
                    () => b = Filter16Bit(img.B)
                    );

                res = new ARGBImage16(a, r, g, b);
            }
            else if (obj is RGBImage16)
            {
                RGBImage16 img = (RGBImage16)obj;
                Matrix<ushort> r = null;
                Matrix<ushort> g = null;
                Matrix<ushort> b = null;

                Parallel.Invoke(
                        () => r = Filter16Bit(img.R),
                        () => g = Filter16Bit(img.G),
                        () => b = Filter16Bit(img.B)
                 );

                res = new RGBImage16(r, g, b);
            }
            else if (obj is Matrix<ushort>)
                res = Filter16Bit((Matrix<ushort>)obj);

            // 32 bit
            else if (obj is ARGBImage32)
            {
                ARGBImage32 img = (ARGBImage32)obj;
                Matrix<float> a = null;
                Matrix<float> r = null;
                Matrix<float> g = null;
                Matrix<float> b = null;

                Parallel.Invoke(
                    () => a = Filter32Bit(img.A),
                    () => r = Filter32Bit(img.R),
                    () => g = Filter32Bit(img.G),
                    () => b = Filter32Bit(img.B)
                );

                res = new ARGBImage32(a, r, g, b);
            }
            else if (obj is RGBImage32)
            {
                RGBImage32 img = (RGBImage32)obj;
                Matrix<float> r = null;
                Matrix<float> g = null;
                Matrix<float> b = null;

                Parallel.Invoke(
                        () => r = Filter32Bit(img.R),
                        () => g = Filter32Bit(img.G),
                        () => b = Filter32Bit(img.B) 
                 );

                res = new RGBImage32(r, g, b);
            }
            else if (obj is XYZImage32)
            {
                XYZImage32 img = (XYZImage32)obj;
                Matrix<float> x = null;
                Matrix<float> y = null;
                Matrix<float> z = null;

                Parallel.Invoke(
                        () => x = Filter32Bit(img.X),
                        () => y = Filter32Bit(img.Y),
                        () => z = Filter32Bit(img.Z)
                 );

                res = new XYZImage32(x, y, z);
            }
            else if (obj is LabImage32)
            {
                LabImage32 img = (LabImage32)obj;
                Matrix<float> l = null;
                Matrix<float> a = null;
                Matrix<float> b = null;

                // Lab channels are read from the members L, a and b and passed back in the same
                // order.
                Parallel.Invoke(
                        () => l = Filter32Bit(img.L),
                        () => a = Filter32Bit(img.a),
                        () => b = Filter32Bit(img.b)
                 );

                res = new LabImage32(l, a, b);
            }
            else if (obj is Matrix<float>)
                res = Filter32Bit((Matrix<float>)obj);

            // A value that matches no branch, including null, leaves res null, so the token
            // carries a null value. State, stream and index come from the whole set, not from the
            // source token.
            return new Token(res, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet);
        }
    }
}
