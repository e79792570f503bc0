/*
 * Combines two same-typed inputs from a token set with a two-argument matrix operation and returns
 * one output token. Callers assign up to three delegates, one per sample depth (byte, ushort,
 * float). SupportedTypes reports the image and matrix types that the assigned delegates can serve.
 * Process checks the port types and token states, then branches on the declared port type.
 * Multi-channel images have each channel combined in parallel and rebuilt into the same image
 * type, while bare matrices go straight to the delegate.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Threading.Tasks;
using SoltaNor.Core;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;

namespace SoltaNor.Lib.Imaging.Operators
{
    /// <summary>
    /// Holds the per-depth delegates, and the static type tables that tell which delegate a given
    /// port type needs.
    /// </summary>
    class ImageOperatorHelper
    {
        /// <summary>
        /// Serves ARGBImage, RGBImage and Matrix&lt;byte&gt;. Process calls it without a null
        /// check, so it must be set before one of those types reaches Process.
        /// </summary>
        public ImageOperator<byte> Operator8Bit { get; set; }
        /// <summary>
        /// Serves ARGBImage16, RGBImage16 and Matrix&lt;ushort&gt; in the same way.
        /// </summary>
        public ImageOperator<ushort> Operator16Bit { get; set; }
        /// <summary>
        /// Serves the float types: ARGBImage32, RGBImage32, XYZImage32, LabImage32 and
        /// Matrix&lt;float&gt;.
        /// </summary>
        public ImageOperator<float> Operator32Bit { get; set; }

        /// <summary>
        /// Builds a new array on each read. For example, with only Operator16Bit set it holds
        /// ARGBImage16, RGBImage16 and Matrix&lt;ushort&gt;, and with none set it is empty. Its
        /// element order is not defined.
        /// </summary>
        public Type[] SupportedTypes
        {
            get
            {
                // The HashSet drops duplicates, though the three static tables share no type.
                HashSet<Type> res = new HashSet<Type>();
                if (Operator8Bit != null)
                    res.UnionWith(types8Bit);
                if (Operator16Bit != null)
                    res.UnionWith(types16Bit);
                if (Operator32Bit != null)
                    res.UnionWith(types32Bit);
                return res.ToArray();
            }
        }

        /// <summary>
        /// Reads the tokens of two ports from the set and combines their values channel by channel.
        /// The chosen branch depends on the declared type of port a, and both values must also be
        /// instances of that type.
        /// </summary>
        public Token Process(TokenSet ts, InPort aIP, InPort bIP)
        {
            // Both ports must declare the same data type, because one operator combines matching
            // channels. On a mismatch an Invalid token is returned before any token is read.
            if (aIP.SupportedDataType != bIP.SupportedDataType)
                return new Token(null, TokenState.Invalid);

            // The set is indexed by port, so each token is the one waiting on that input.
            Token aToken = ts[aIP];
            Token bToken = ts[bIP];

            // A not-set token on either input skips the operator. The result carries the set's
            // stream and index so downstream nodes stay aligned.
            if (aToken.State == TokenState.NotSet || bToken.State == TokenState.NotSet)
                return new Token(null, TokenState.NotSet, ts.StreamOfSet, ts.IndexOfSet);

            // The values are checked with "is" in each branch. A value whose runtime type does not
            // fit the declared type falls through every branch.
            object srcAO = aToken.Value;
            object srcBO = bToken.Value;
            object res = null;

            // ARGBImage reads its alpha channel directly and reaches R, G and B through an
            // RGBImage cast. The four channels are combined independently.
            if (aIP.SupportedDataType == typeof(ARGBImage) && srcAO is ARGBImage && srcBO is ARGBImage)
            {
                var srcA = (ARGBImage)srcAO;
                var srcB = (ARGBImage)srcBO;
                Matrix<byte> A = null;
                Matrix<byte> R = null;
                Matrix<byte> G = null;
                Matrix<byte> B = null;
                // Parallel.Invoke returns only after all four calls finish. Each lambda writes its
                // own local, so the results are complete when the image is built. The delegate
                // must tolerate concurrent calls. A failure in any call surfaces as an
                // AggregateException.
                Parallel.Invoke(
                    () => { A = Operator8Bit(srcA.A, srcB.A); },
                    () => { R = Operator8Bit(((RGBImage)srcA).R, ((RGBImage)srcB).R); },
                    () => { G = Operator8Bit(((RGBImage)srcA).G, ((RGBImage)srcB).G); },
                    () => { B = Operator8Bit(((RGBImage)srcA).B, ((RGBImage)srcB).B); }
                    );
                // The constructor takes the combined channels in A, R, G, B order, which matches
                // the source image's layout.
                res = new ARGBImage(A, R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(RGBImage) && srcAO is RGBImage && srcBO is RGBImage)
            {
                var srcA = (RGBImage)srcAO;
                var srcB = (RGBImage)srcBO;
                Matrix<byte> R = null;
                Matrix<byte> G = null;
                Matrix<byte> B = null;
                Parallel.Invoke(
                    () => { R = Operator8Bit(srcA.R, srcB.R); },
                    () => { G = Operator8Bit(srcA.G, srcB.G); },
                    () => { B = Operator8Bit(srcA.B, srcB.B); }
                    );
                res = new RGBImage(R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(Matrix<byte>) && srcAO is Matrix<byte> && srcBO is Matrix<byte>)
            {
                // A single matrix needs no channel split, so the delegate runs once on the calling
                // thread.
                res = Operator8Bit((Matrix<byte>)srcAO, (Matrix<byte>)srcBO);
            }
            else if (aIP.SupportedDataType == typeof(ARGBImage16) && srcAO is ARGBImage16 && srcBO is ARGBImage16)
            {
                // Follows the same pattern as the 8-bit ARGB branch, but uses 16-bit channels and
                // Operator16Bit.
                var srcA = (ARGBImage16)srcAO;
                var srcB = (ARGBImage16)srcBO;
                Matrix<ushort> A = null;
                Matrix<ushort> R = null;
                Matrix<ushort> G = null;
                Matrix<ushort> B = null;
                Parallel.Invoke(
                    () => { A = Operator16Bit(srcA.A, srcB.A); },
                    () => { R = Operator16Bit(((RGBImage16)srcA).R, ((RGBImage16)srcB).R); },
                    () => { G = Operator16Bit(((RGBImage16)srcA).G, ((RGBImage16)srcB).G); },
                    () => { B = Operator16Bit(((RGBImage16)srcA).B, ((RGBImage16)srcB).B); }
                    );
                res = new ARGBImage16(A, R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(RGBImage16) && srcAO is RGBImage16 && srcBO is RGBImage16)
            {
                var srcA = (RGBImage16)srcAO;
                var srcB = (RGBImage16)srcBO;
                Matrix<ushort> R = null;
                Matrix<ushort> G = null;
                Matrix<ushort> B = null;
                Parallel.Invoke(
                    () => { R = Operator16Bit(srcA.R, srcB.R); },
                    () => { G = Operator16Bit(srcA.G, srcB.G); },
                    () => { B = Operator16Bit(srcA.B, srcB.B); }
                    );
                res = new RGBImage16(R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(Matrix<ushort>) && srcAO is Matrix<ushort> && srcBO is Matrix<ushort>)
            {
                res = Operator16Bit((Matrix<ushort>)srcAO, (Matrix<ushort>)srcBO);
            }
            else if (aIP.SupportedDataType == typeof(ARGBImage32) && srcAO is ARGBImage32 && srcBO is ARGBImage32)
            {
                // Follows the same four-channel pattern with float samples and Operator32Bit.
                var srcA = (ARGBImage32)srcAO;
                var srcB = (ARGBImage32)srcBO;
                Matrix<float> A = null;
                Matrix<float> R = null;
                Matrix<float> G = null;
                Matrix<float> B = null;
                Parallel.Invoke(
                    () => { A = Operator32Bit(srcA.A, srcB.A); },
                    () => { R = Operator32Bit(((RGBImage32)srcA).R, ((RGBImage32)srcB).R); },
                    () => { G = Operator32Bit(((RGBImage32)srcA).G, ((RGBImage32)srcB).G); },
                    () => { B = Operator32Bit(((RGBImage32)srcA).B, ((RGBImage32)srcB).B); }
                    );
                res = new ARGBImage32(A, R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(RGBImage32) && srcAO is RGBImage32 && srcBO is RGBImage32)
            {
                var srcA = (RGBImage32)srcAO;
                var srcB = (RGBImage32)srcBO;
                Matrix<float> R = null;
                Matrix<float> G = null;
                Matrix<float> B = null;
                Parallel.Invoke(
                    () => { R = Operator32Bit(srcA.R, srcB.R); },
                    () => { G = Operator32Bit(srcA.G, srcB.G); },
                    () => { B = Operator32Bit(srcA.B, srcB.B); }
                    );
                res = new RGBImage32(R, G, B);
            }
            else if (aIP.SupportedDataType == typeof(XYZImage32) && srcAO is XYZImage32 && srcBO is XYZImage32)
            {
                // XYZ images have three float channels, X, Y and Z, each combined with the
                // matching channel of the other input.
                var srcA = (XYZImage32)srcAO;
                var srcB = (XYZImage32)srcBO;
                Matrix<float> X = null;
                Matrix<float> Y = null;
                Matrix<float> Z = null;
                Parallel.Invoke(
                    () => { X = Operator32Bit(srcA.X, srcB.X); },
                    () => { Y = Operator32Bit(srcA.Y, srcB.Y); },
                    () => { Z = Operator32Bit(srcA.Z, srcB.Z); }
                    );
                res = new XYZImage32(X, Y, Z);
            }
            else if (aIP.SupportedDataType == typeof(LabImage32) && srcAO is LabImage32 && srcBO is LabImage32)
            {
                // Lab channels are named L, a and b. Their locals keep those names, and they pass
                // to the constructor in that order.
                var srcA = (LabImage32)srcAO;
                var srcB = (LabImage32)srcBO;
                Matrix<float> L = null;
                Matrix<float> a = null;
                Matrix<float> b = null;
                Parallel.Invoke(
                    () => { L = Operator32Bit(srcA.L, srcB.L); },
                    () => { a = Operator32Bit(srcA.a, srcB.a); },
                    () => { b = Operator32Bit(srcA.b, srcB.b); }
                    );
                res = new LabImage32(L, a, b);
            }
            else if (aIP.SupportedDataType == typeof(Matrix<float>) && srcAO is Matrix<float> && srcBO is Matrix<float>)
            {
                res = Operator32Bit((Matrix<float>)srcAO, (Matrix<float>)srcBO);
            }
            // The state comes from the set's MinTokenState, not a fixed value. If no branch
            // matched, res is still null but a token carrying this state is returned.
            return new Token(res, ts.MinTokenState, ts.StreamOfSet, ts.IndexOfSet);
        }

        /// <summary>
        /// These tables must list the same types that Process handles for each depth. A type added
        /// here without a matching branch would be reported as supported yet yield a null value.
        /// </summary>
        static readonly HashSet<Type> types8Bit = new HashSet<Type>()
        {
            typeof(ARGBImage),
            typeof(RGBImage),
            typeof(Matrix<byte>),
        };
        static readonly HashSet<Type> types16Bit = new HashSet<Type>()
        {
            typeof(ARGBImage16),
            typeof(RGBImage16),
            typeof(Matrix<ushort>),
        };
        /// <summary>
        /// The float depth covers five types, including the colour-space images XYZImage32 and
        /// LabImage32.
        /// </summary>
        static readonly HashSet<Type> types32Bit = new HashSet<Type>()
        {
            typeof(LabImage32),
            typeof(XYZImage32),
            typeof(ARGBImage32),
            typeof(RGBImage32),
            typeof(Matrix<float>),
        };
        /// <summary>
        /// Combines two matrices of the same sample type into a result matrix. It is applied once
        /// per channel, or once for a bare matrix.
        /// </summary>
        public delegate Matrix<T> ImageOperator<T>(Matrix<T> srcA, Matrix<T> srcB);
    }
}
