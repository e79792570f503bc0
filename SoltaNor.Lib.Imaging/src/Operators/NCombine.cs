/*
 * Combines two images pixel by pixel in a dataflow node. The second source is placed at an offset
 * on top of the first. Inside the overlap, each pair of pixels is merged by the selected method:
 * copy, offset sums or differences, absolute difference, maximum, minimum, mean, products or
 * threshold. Work reads the method and offset tokens into fields, then passes both source ports to
 * an ImageOperatorHelper, which holds one combining routine each for 8-bit, 16-bit and float
 * pixels. Each routine builds a result the size of the first source and copies the first source
 * outside the overlap. It then writes the combined values inside the overlap, reading the method
 * and position fields that Work set just before. The node's custom area shows the current method's
 * name and is repainted when the method changes.
 */
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Types.Base;
using System;
using System.Drawing;

namespace SoltaNor.Lib.Imaging.Operators
{
    [ResourceNodeInfo("Imaging_Operators")]
    public class NCombine : VisualNode
    {
        #region constants

        /// <summary>
        /// Default offset for the second source: its top-left corner sits on the first source's
        /// top-left corner, so the overlap starts at (0, 0).
        /// </summary>
        static private readonly Point POSITION_DEF = new Point(0,0);

        /// <summary>
        /// Equal to the Difference literal that OnInitPortDefaults and Work use as the method
        /// default.
        /// </summary>
        const CombineMethod METHOD_DEF = CombineMethod.Difference;

        #endregion

        #region data members

        /// <summary>
        /// First source. Its size fixes the result's size, and it supplies every result pixel
        /// outside the overlap.
        /// </summary>
        readonly InPort src1IP;
        /// <summary>
        /// Second source, drawn over the first at position. Only the part that falls inside the
        /// first source's bounds is read.
        /// </summary>
        readonly InPort src2IP;
        readonly InPort methodIP;
        readonly InPort positionIP;
        /// <summary>
        /// Result port, bound to the same data-type group as both sources.
        /// </summary>
        readonly OutPort resOP;
        /// <summary>
        /// Method last read in Work. The three Calc routines switch on it and PaintCustomArea draws
        /// its name.
        /// </summary>
        CombineMethod method;
        /// <summary>
        /// Offset of the second source's top-left corner in the first source's pixel coordinates,
        /// set on every Work call. It may be negative or lie beyond the first source.
        /// </summary>
        Point position;
        /// <summary>
        /// Dispatcher that holds one combining delegate per supported pixel type and runs it from
        /// Work.
        /// </summary>
        readonly ImageOperatorHelper operatorHelper;

        #endregion

        #region ctor.

        /// <summary>
        /// The helper is built first because the port group below is created from its
        /// SupportedTypes.
        /// </summary>
        public NCombine() : base(true, false)
        {
            // Each delegate covers one pixel type. The routines share their geometry and differ
            // only in element type and the constants used by each method.
            operatorHelper = new ImageOperatorHelper
            {
                Operator8Bit = Calc8BitCombination,
                Operator16Bit = Calc16BitCombination,
                Operator32Bit = Calc32BitCombination
            };

            // One group object is attached to both sources and the result, so the three ports are
            // tied to the same set of supported types.
            var portGroup = new InPortDataTypeGroup(operatorHelper.SupportedTypes);
            AttachExtension(portGroup);

            // Both control ports are optional. Work reads them with Difference and (0, 0) passed
            // as the defaults to GetValue.
            methodIP = new InPort(this, "method", typeof(CombineMethod)) { IsMandatory = false };
            positionIP = new InPort(this, "position", typeof(Point)) { IsMandatory = false };
            src1IP = new InPort(this, "source1", portGroup);
            src2IP = new InPort(this, "source2", portGroup);
            resOP = new OutPort(this, "result", portGroup);
            AttachExtension(new InPortPersistenceExt());

            // Only the two image ports are registered as stream inputs, so method and position act
            // as controls. Synchronization mode starts as No and can be changed.
            base.IsSynchronizationModeChangeable = true;
            RegisterStreamInPorts(new InPort[] { src1IP, src2IP });
            SynchronizationMode = SynchronizationMode.No;
        }

        #endregion

        #region INode

        /// <summary>
        /// Restores both controls in the field and in the port token, so the painted name and the
        /// port's value agree before the first Work call.
        /// </summary>
        public override void OnInitPortDefaults()
        {
            method = CombineMethod.Difference;
            methodIP.UpdateToken(new Token(CombineMethod.Difference));
            position = POSITION_DEF;
            positionIP.UpdateToken(new Token(POSITION_DEF));
        }

        #endregion

        #region visualization

        /// <summary>
        /// Sources take left-edge slots 0 and 1. The two controls take slots 10 and 11, kept apart
        /// from the image inputs.
        /// </summary>
        override protected void InitVisualization(NodeVisualization nVis)
        {
            nVis.ClientWidth = 80;
            nVis.ClientHeight = 16;
            nVis.UseCaptionWidth = true;
            src1IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 0));
            src2IP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            methodIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 10));
            positionIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 11));
        }

        /// <summary>
        /// Draws the name of the method field in the custom area. Work requests a repaint only when
        /// the method changes, so the text shows the value read last.
        /// </summary>
        override protected void PaintCustomArea(Graphics g, RectangleF area, IPaintProperties pp)
        {
            g.DrawString(
                Enum.GetName(typeof(CombineMethod), method),
                pp.GetFont(ThemeFont.CustomArea),
                pp.GetBrush(ThemeColor.CustomAreaForeground),
                area);
        }

        #endregion

        #region Work

        public override void Work(TokenSet ts)
        {
            // Method and position are left out of the token set's min/max calculation, so only the
            // two image tokens take part in it.
            ts.ExcludeFromMinMaxCalculation(methodIP.Name, positionIP.Name);
            // A repaint is requested only when the method actually changes, not on every incoming
            // token.
            var m = ts[methodIP].GetValue(CombineMethod.Difference);
            if (method != m)
            {
                method = m;
                SafeRepaintCustomArea();
            }
            // Position is stored on every call and must be set before Process, because the Calc
            // routines read this field, not a parameter.
            position = ts[positionIP].GetValue(POSITION_DEF);
            // The helper gets the token set and both source ports and returns the combined token.
            // Which Calc delegate runs is decided inside the helper by the pixel type.
            resOP.UpdateToken(operatorHelper.Process(ts, src1IP, src2IP));
        }

        #endregion

        /// <summary>
        /// Combines 8-bit images. Integer results are saturated, or offset and rescaled, so they
        /// fit 0..255.
        /// </summary>
        private Matrix<byte> Calc8BitCombination(Matrix<byte> srcA, Matrix<byte> srcB)
        {
            // The result always has A's size, so any part of B outside A is cropped.
            var res = new Matrix<byte>(srcA.Width, srcA.Height);
            // The overlap in A runs from (x1, y1) up to but not including (width, height). (x2,
            // y2) is the matching corner in B, and is nonzero only when the position is negative
            // or lies beyond A.
            // For example, with A 100 wide and B 30 wide, position.X = -10 gives x1 = 0, x2 = 10,
            // width = 20 and copyWidth = 20. position.X = 90 gives x1 = 90, x2 = 0, width = 100
            // and copyWidth = 10.
            var x1 = Math.Min(srcA.Width, Math.Max(0, position.X));
            var y1 = Math.Min(srcA.Height, Math.Max(0, position.Y));
            // When the position lies beyond A, x2 is negative, but copyWidth is then 0, so it is
            // never used as an index. For example, A 100 wide and position.X = 120 give x1 = 100,
            // x2 = -20, width = 100 and copyWidth = 0.
            var x2 = x1 - position.X;
            var y2 = y1 - position.Y;
            // Taking the max with x1 keeps copyWidth from going negative when B ends left of A.
            // For example, B 30 wide at position.X = -40 gives min(100, -10) = -10, so width = 0
            // and copyWidth = 0.
            var width = Math.Max(x1, Math.Min(srcA.Width, position.X + srcB.Width));
            var height = Math.Max(y1, Math.Min(srcA.Height, position.Y + srcB.Height));
            var copyWidth = width - x1;
            var copyHeight = height - y1;
            // Raw 2-D arrays indexed [x, y], used by the per-method loops.
            var matrixA = (byte[,])srcA;
            var matrixB = (byte[,])srcB;
            var matrixRes = (byte[,])res;
            // The three loops copy A into every result pixel outside the rectangle [x1, width) ×
            // [y1, height). First come all columns left of it, then the rows above and below it,
            // then all columns right of it.
            for (var ix = 0; ix < x1; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            // Within the overlap's columns, only rows above y1 and rows from height down are
            // copied. The rows in between are left for the switch.
            for (var ix = x1; ix < width; ix++)
            {
                for (var iy = 0; iy < y1; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
                for (var iy = height; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            for (var ix = width; ix < res.Width; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            // Each case writes only the overlap rectangle. It walks ix and iy from 0, offsetting
            // by (x1, y1) in A and the result and by (x2, y2) in B.
            switch (method)
            {
                // B's pixels replace A's inside the overlap.
                case CombineMethod.Copy:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixB[xb, yb];
                        }
                    }
                    break;
                // The sum is computed as int, so 200 + 100 = 300 is clamped to 255 instead of
                // wrapping.
                case CombineMethod.Addition:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] + matrixB[xb, yb];
                            matrixRes[xa, ya] = (byte)Math.Min(255, value);
                        }
                    }
                    break;
                // 127 is subtracted and the result clamped to 0..255. For example, 100 + 50 - 127
                // = 23, while 50 + 50 - 127 = -27 becomes 0 and 200 + 200 - 127 = 273 becomes 255.
                case CombineMethod.Addition2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] + matrixB[xb, yb] - 127;
                            matrixRes[xa, ya] = (byte)Math.Max(0, Math.Min(255, value));
                        }
                    }
                    break;
                // The difference is shifted by 127 and clamped. Equal pixels give 127, 10 - 200 +
                // 127 = -63 becomes 0, and 200 - 10 + 127 = 317 becomes 255.
                case CombineMethod.Subtraction:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb] + 127;
                            matrixRes[xa, ya] = (byte)Math.Min(255, Math.Max(0, value));
                        }
                    }
                    break;
                // Halves instead of clamping. A - B lies in -255..255, so (value + 255) >> 1 lies
                // in 0..255. Equal pixels give 127, A = 255 with B = 0 gives 255, and A = 0 with B
                // = 255 gives 0.
                case CombineMethod.Subtraction2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb];
                            matrixRes[xa, ya] = (byte)((value + 255) >> 1);
                        }
                    }
                    break;
                // The absolute difference is at most 255, so the byte cast cannot wrap.
                case CombineMethod.Difference:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb];
                            matrixRes[xa, ya] = (byte)Math.Abs(value);
                        }
                    }
                    break;
                // Keeps the larger of the two pixels.
                case CombineMethod.Maximum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Max(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                // Keeps the smaller of the two pixels.
                case CombineMethod.Minimum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Min(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                // The integer mean rounds down: 3 and 4 give 3.
                case CombineMethod.Meanvalue:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (byte)((matrixA[xa, ya] + matrixB[xb, yb]) >> 1);
                        }
                    }
                    break;
                // Scales A by B / 256, using A + 1 so full scale survives. 255 and 255 give 256 *
                // 255 >> 8 = 255, 127 and 200 give 128 * 200 >> 8 = 100, and A = 0 gives 0 for any
                // B.
                case CombineMethod.Product:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (byte)(((matrixA[xa, ya] + 1) * matrixB[xb, yb]) >> 8);
                        }
                    }
                    break;
                // 32512 is 127 * 256, so this computes (A - 127) * B / 256 + 127, and the sum is
                // never negative before the shift. A = 127 gives 127 for any B, A = 255 with B =
                // 255 gives 65152 >> 8 = 254, and A = 0 with B = 255 gives 127 >> 8 = 0.
                case CombineMethod.Product2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (byte)((((matrixA[xa, ya] - 127) * matrixB[xb, yb]) + 32512) >> 8);
                        }
                    }
                    break;
                // The comparison is strict: 255 where A exceeds B, 0 where the pixels are equal or
                // B is larger.
                case CombineMethod.Threshold:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (byte)((matrixA[xa, ya] > matrixB[xb, yb]) ? 255 : 0);
                        }
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Same geometry, copy loops and methods as Calc8BitCombination, for ushort pixels. The
        /// constants are scaled to 16 bits, with 32767 in place of 127 and 65535 as full scale.
        /// </summary>
        private Matrix<ushort> Calc16BitCombination(Matrix<ushort> srcA, Matrix<ushort> srcB)
        {
            var res = new Matrix<ushort>(srcA.Width, srcA.Height);
            var x1 = Math.Min(srcA.Width, Math.Max(0, position.X));
            var y1 = Math.Min(srcA.Height, Math.Max(0, position.Y));
            var x2 = x1 - position.X;
            var y2 = y1 - position.Y;
            var width = Math.Max(x1, Math.Min(srcA.Width, position.X + srcB.Width));
            var height = Math.Max(y1, Math.Min(srcA.Height, position.Y + srcB.Height));
            var copyWidth = width - x1;
            var copyHeight = height - y1;
            var matrixA = (ushort[,])srcA;
            var matrixB = (ushort[,])srcB;
            var matrixRes = (ushort[,])res;
            // Fills everything outside the overlap from A, exactly as in the 8-bit routine.
            for (var ix = 0; ix < x1; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            for (var ix = x1; ix < width; ix++)
            {
                for (var iy = 0; iy < y1; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
                for (var iy = height; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            for (var ix = width; ix < res.Width; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            switch (method)
            {
                case CombineMethod.Copy:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixB[xb, yb];
                        }
                    }
                    break;
                // ushort operands add as int, so 40000 + 30000 = 70000 is clamped to 65535.
                case CombineMethod.Addition:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] + matrixB[xb, yb];
                            matrixRes[xa, ya] = (ushort)Math.Min(ushort.MaxValue, value);
                        }
                    }
                    break;
                // 32767 is subtracted and the result clamped to 0..65535, mirroring the 8-bit
                // offset of 127.
                case CombineMethod.Addition2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] + matrixB[xb, yb] - 32767;
                            matrixRes[xa, ya] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, value));
                        }
                    }
                    break;
                // A - B + 32767, clamped. Equal pixels give 32767.
                case CombineMethod.Subtraction:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb] + 32767;
                            matrixRes[xa, ya] = (ushort)Math.Min(ushort.MaxValue, Math.Max(0, value));
                        }
                    }
                    break;
                // A - B lies in -65535..65535, so adding 65535 and halving stays within 0..65535.
                // Equal pixels give 32767.
                case CombineMethod.Subtraction2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb];
                            matrixRes[xa, ya] = (ushort)((value + ushort.MaxValue) >> 1);
                        }
                    }
                    break;
                // The absolute difference is at most 65535, so it fits the ushort.
                case CombineMethod.Difference:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb];
                            matrixRes[xa, ya] = (ushort)Math.Abs(value);
                        }
                    }
                    break;
                case CombineMethod.Maximum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Max(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                case CombineMethod.Minimum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Min(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                case CombineMethod.Meanvalue:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (ushort)((matrixA[xa, ya] + matrixB[xb, yb]) >> 1);
                        }
                    }
                    break;
                // Computed in long because (A + 1) * B can reach 65536 * 65535 = 4294901760,
                // beyond int range. Full scale on both inputs gives 65535.
                case CombineMethod.Product:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (ushort)(((long)(matrixA[xa, ya] + 1) * matrixB[xb, yb]) >> 16);
                        }
                    }
                    break;
                // 2147418112 is 32767 * 65536, so this computes (A - 32767) * B / 65536 + 32767 in
                // long, since the sum can exceed int range. A = 32767 gives 32767, A = 65535 with
                // B = 65535 gives 65534, and A = 0 with B = 65535 gives 0.
                case CombineMethod.Product2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (ushort)((((long)(matrixA[xa, ya] - 32767) * matrixB[xb, yb]) + 2147418112L) >> 16);
                        }
                    }
                    break;
                // 65535 where A is strictly greater than B, otherwise 0.
                case CombineMethod.Threshold:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (ushort)((matrixA[xa, ya] > matrixB[xb, yb]) ? ushort.MaxValue : 0);
                        }
                    }
                    break;
            }
            return res;
        }

        /// <summary>
        /// Float version with the same geometry and copying. No result is clamped, so values can
        /// fall outside whatever range the inputs use. 0.5 replaces the integer offsets of 127 and
        /// 32767, and 1 is the threshold's high value.
        /// </summary>
        private Matrix<float> Calc32BitCombination(Matrix<float> srcA, Matrix<float> srcB)
        {
            var res = new Matrix<float>(srcA.Width, srcA.Height);
            var x1 = Math.Min(srcA.Width, Math.Max(0, position.X));
            var y1 = Math.Min(srcA.Height, Math.Max(0, position.Y));
            var x2 = x1 - position.X;
            var y2 = y1 - position.Y;
            var width = Math.Max(x1, Math.Min(srcA.Width, position.X + srcB.Width));
            var height = Math.Max(y1, Math.Min(srcA.Height, position.Y + srcB.Height));
            var copyWidth = width - x1;
            var copyHeight = height - y1;
            var matrixA = (float[,])srcA;
            var matrixB = (float[,])srcB;
            var matrixRes = (float[,])res;
            for (var ix = 0; ix < x1; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            for (var ix = x1; ix < width; ix++)
            {
                for (var iy = 0; iy < y1; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
                for (var iy = height; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            for (var ix = width; ix < res.Width; ix++)
            {
                for (var iy = 0; iy < res.Height; iy++)
                {
                    matrixRes[ix, iy] = srcA[ix, iy];
                }
            }
            switch (method)
            {
                case CombineMethod.Copy:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixB[xb, yb];
                        }
                    }
                    break;
                // No saturation: 0.7 + 0.6 gives 1.3.
                case CombineMethod.Addition:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixA[xa, ya] + matrixB[xb, yb];
                        }
                    }
                    break;
                // 0.5 is subtracted without clamping, so 0.3 + 0.4 - 0.5 = 0.2 and 0.1 + 0.1 - 0.5
                // = -0.3.
                case CombineMethod.Addition2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixA[xa, ya] + matrixB[xb, yb] - 0.5f;
                        }
                    }
                    break;
                // A - B + 0.5 without clamping. Equal pixels give 0.5, and 0.1 - 0.9 + 0.5 = -0.3.
                case CombineMethod.Subtraction:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixA[xa, ya] - matrixB[xb, yb] + 0.5f;
                        }
                    }
                    break;
                // Adds 0.5 and then halves. For example, A = 0.8 and B = 0.2 give (0.6 + 0.5) *
                // 0.5 = 0.55.
                case CombineMethod.Subtraction2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (matrixA[xa, ya] - matrixB[xb, yb] + 0.5f) * 0.5f;
                        }
                    }
                    break;
                // Absolute difference with no further scaling.
                case CombineMethod.Difference:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            var value = matrixA[xa, ya] - matrixB[xb, yb];
                            matrixRes[xa, ya] = Math.Abs(value);
                        }
                    }
                    break;
                case CombineMethod.Maximum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Max(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                case CombineMethod.Minimum:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = Math.Min(matrixA[xa, ya], matrixB[xb, yb]);
                        }
                    }
                    break;
                // Exact mean with no rounding down: 0.3 and 0.4 give 0.35.
                case CombineMethod.Meanvalue:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (matrixA[xa, ya] + matrixB[xb, yb]) * 0.5f;
                        }
                    }
                    break;
                // Plain product, without the + 1 used by the integer routines. 0.5 and 0.5 give
                // 0.25.
                case CombineMethod.Product:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = matrixA[xa, ya] * matrixB[xb, yb];
                        }
                    }
                    break;
                // (A - 0.5) * B + 0.5. A = 0.5 gives 0.5 for any B, and B = 0 gives 0.5 for any A.
                case CombineMethod.Product2:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (matrixA[xa, ya] - 0.5f) * matrixB[xb, yb] + 0.5f;
                        }
                    }
                    break;
                // 1 where A is strictly greater than B, otherwise 0.
                case CombineMethod.Threshold:
                    for (var ix = 0; ix < copyWidth; ix++)
                    {
                        var xa = x1 + ix;
                        var xb = x2 + ix;
                        for (var iy = 0; iy < copyHeight; iy++)
                        {
                            var ya = y1 + iy;
                            var yb = y2 + iy;
                            matrixRes[xa, ya] = (matrixA[xa, ya] > matrixB[xb, yb]) ? 1 : 0;
                        }
                    }
                    break;
            }
            return res;
        }
    }
}
