/*
 * Node that reduces 16-bit channel data, either a single matrix or the channels of an RGB or ARGB
 * image, to 8 bits per value. The constructor ties each accepted input type to its 8-bit output
 * type. Work dispatches on both the value's type and the port's supported type, converts one
 * channel at a time with CalculateMatrix, and keeps the input's stream and index.
 */
using System;
using System.Collections.Generic;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;

namespace SoltaNor.Lib.Imaging
{
    /// <summary>
    /// Converts 16-bit image data into 8-bit image data.
    /// </summary>
    [ResourceNodeInfo("Imaging")]
    public class N16To8 : VisualNode
    {
        readonly InPort srcIP;
        readonly OutPort resOP;

        /// <summary>
        /// Erzeugt eine neue Instanz von N16To8.
        /// </summary>
        public N16To8()
            : base(true, false)
        {
            // The output type is looked up from the input type through the mapping below, so both
            // lists must stay in step.
            srcIP = new InPort(this, "input", typeof(ARGBImage16), typeof(RGBImage16), typeof(Matrix<UInt16>));
            resOP = new OutPort(this, "output", new MappingOutPortDataTypeProvider(srcIP, new Dictionary<Type, Type>()
            {
                { typeof(ARGBImage16), typeof(ARGBImage) },
                { typeof(RGBImage16), typeof(RGBImage) },
                { typeof(Matrix<UInt16>), typeof(Matrix<byte>) }
            }));
        }

        /// <summary>
        /// Führt die Aktionen des Knoten bei einer Ausführung aus.
        /// </summary>
        /// <param name="ts">Infos über den Ausführungsdurchlauf</param>
        public override void Work(TokenSet ts)
        {
            // Read once and used as the state of whichever image or matrix token is produced.
            TokenState state = ts.MinTokenState;
            Token src = ts[srcIP];

            // An unset input is forwarded as it is, keeping downstream nodes unset as well.
            if (src.State == TokenState.NotSet)
            {
                resOP.UpdateToken(src);
                return;
            }
            else if (src.Value is Matrix<UInt16> && srcIP.SupportedDataType == typeof(Matrix<UInt16>))
            {
                // This branch needs the value and the port's SupportedDataType to agree; a
                // mismatch falls through to the final branch.
                resOP.UpdateToken(CalculateMatrix(src.GetValue<Matrix<UInt16>>()), state, src.Stream, src.Index);
            }
            else if (src.Value is ARGBImage16 && srcIP.SupportedDataType == typeof(ARGBImage16))
            {
                ARGBImage16 img = src.GetValue<ARGBImage16>();

                // Alpha is reduced the same way as the colour channels, passed in A, R, G, B
                // order.
                resOP.UpdateToken(new ARGBImage(
                    CalculateMatrix(img.A),
                    CalculateMatrix(img.R),
                    CalculateMatrix(img.G),
                    CalculateMatrix(img.B)
                ), state, src.Stream, src.Index);
            }
            else if (src.Value is RGBImage16 && srcIP.SupportedDataType == typeof(RGBImage16))
            {
                RGBImage16 img = src.GetValue<RGBImage16>();

                resOP.UpdateToken(new RGBImage(
                    CalculateMatrix(img.R),
                    CalculateMatrix(img.G),
                    CalculateMatrix(img.B)
                ), state, src.Stream, src.Index);
            }
            else
            {
                // Any other combination emits an unset token with the set's stream and index.
                resOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        /// <summary>
        /// Calculates a matrix.
        /// </summary>
        /// <param name="source">The source matrix</param>
        /// <returns>Returns a new matrix of bytes.</returns>
        private static Matrix<byte> CalculateMatrix(Matrix<UInt16> source)
        {
            int width = source.Width;
            int height = source.Height;
            // The result has the source's width and height, indexed [x, y] with x over the width.
            Matrix<byte> result = new Matrix<byte>(width, height, 0);

            UInt16[,] src = source;
            byte[,] trg = result;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Shifting right by 8 keeps the high byte and drops the low one, truncating
                    // rather than rounding: 65535 gives 255, 4660 gives 18, and every value below
                    // 256 gives 0.
                    trg[x, y] = (byte)(src[x, y] >> 8);
                }
            }

            return result;
        }
    }
}
