/*
 * Node that turns 16-bit channel data, either a single matrix or the channels of an RGB or ARGB
 * image, into float data scaled to 0 to 1. The constructor declares the accepted input types and
 * maps each one to its output type. Work checks the incoming value against the port's supported
 * type, converts each channel with CalculateMatrix, and forwards the result with the input's
 * stream and index.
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
    /// Converts 16-bit image data into floating point data in the range 0 to 1.
    /// </summary>
    [ResourceNodeInfo("Imaging")]
    public class N16To32 : VisualNode
    {
        readonly InPort srcIP;
        readonly OutPort resOP;

        /// <summary>
        /// Erzeugt eine neue Instanz von N16To32.
        /// </summary>
        public N16To32()
            : base(true, false)
        {
            // The output port's type follows from this input's type through the mapping below, so
            // any input type added here needs a matching entry there.
            srcIP = new InPort(this, "input", typeof(ARGBImage16), typeof(RGBImage16), typeof(Matrix<UInt16>));
            resOP = new OutPort(this, "output", new MappingOutPortDataTypeProvider(srcIP, new Dictionary<Type, Type>()
            {
                { typeof(ARGBImage16), typeof(ARGBImage32) },
                { typeof(RGBImage16), typeof(RGBImage32) },
                { typeof(Matrix<UInt16>), typeof(Matrix<float>) }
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

            // An unset input is passed on unchanged, so downstream nodes see it as unset too.
            if (src.State==TokenState.NotSet)
            {
                resOP.UpdateToken(src);
                return;
            }
            else if (src.Value is Matrix<UInt16> && srcIP.SupportedDataType == typeof(Matrix<UInt16>))
            {
                // This branch runs only when both the runtime type of the value and the port's
                // SupportedDataType match; a value whose type differs from the negotiated one
                // falls through to the final branch.
                resOP.UpdateToken(CalculateMatrix(src.GetValue<Matrix<UInt16>>()), state, src.Stream, src.Index);
            }
            else if (src.Value is ARGBImage16 && srcIP.SupportedDataType == typeof(ARGBImage16))
            {
                ARGBImage16 img = src.GetValue<ARGBImage16>();

                // Each channel, alpha included, is scaled on its own, and the channels are passed
                // in A, R, G, B order.
                resOP.UpdateToken(new ARGBImage32(
                    CalculateMatrix(img.A),
                    CalculateMatrix(img.R),
                    CalculateMatrix(img.G),
                    CalculateMatrix(img.B)
                ), state, src.Stream, src.Index);
            }
            else if (src.Value is RGBImage16 && srcIP.SupportedDataType == typeof(RGBImage16))
            {
                RGBImage16 img = src.GetValue<RGBImage16>();

                resOP.UpdateToken(new RGBImage32(
                    CalculateMatrix(img.R),
                    CalculateMatrix(img.G),
                    CalculateMatrix(img.B)
                ), state, src.Stream, src.Index);
            }
            else
            {
                // Any other combination yields an unset token tagged with the set's stream and
                // index rather than the input's.
                resOP.UpdateTokenNotSet(ts.StreamOfSet, ts.IndexOfSet);
            }
        }

        /// <summary>
        /// Calculates a matrix.
        /// </summary>
        /// <param name="source">The source matrix</param>
        /// <returns>Returns a new matrix of floats.</returns>
        private static Matrix<float> CalculateMatrix(Matrix<UInt16> source)
        {
            int width = source.Width;
            int height = source.Height;
            // The result has the same width and height as the source; cells are indexed [x, y]
            // with x running over the width.
            Matrix<float> result = new Matrix<float>(width, height, 0);

            UInt16[,] src = source;
            float[,] trg = result;

            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    // Multiplying by 1/65535 maps 0 to 0 and 65535 to exactly 1; for example 32768
                    // becomes about 0.5000076.
                    trg[x, y] = src[x, y] * (1f / 65535f);    
                }
            }

            return result;
        }
    }
}
