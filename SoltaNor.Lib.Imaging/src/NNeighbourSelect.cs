/*
 * Replaces each pixel of a byte, ushort or float matrix with a value taken from its square
 * neighbourhood of a given radius: the minimum, the maximum, the median or a random neighbour.
 * Work reads the method and radius tokens and picks the CalculateResult overload by the source's
 * runtime type. That overload allocates a zero-filled result of the same size and hands its array
 * to one filter routine. Minimum, Median and Maximum fill interior pixels in parallel, one column
 * per task, then fill the border strip of width radius through NumericTools. The two random
 * routines visit every pixel directly and clamp their offsets to the image.
 */
using System;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using System.Threading.Tasks;

namespace SoltaNor.Lib.Imaging
{
    /// <summary>
    /// Node with a method input, an optional radius input and a matrix source input; the result has
    /// the same element type as the source.
    /// </summary>
    [ResourceNodeInfo("Imaging_Filter")]
    public class NNeighbourSelect : VisualNode
    {
        /// <summary>
        /// These defaults are written into the ports by OnInitPortDefaults and are also passed to
        /// GetValue in Work.
        /// </summary>
        private const int DEF_RADIUS = 1;
        private const NeighbourMethod DEF_METHOD = NeighbourMethod.Random;

        private readonly InPort radiusIP, methodIP, srcIP;
        private readonly OutPort resOP;

        public NNeighbourSelect()
            : base(true, false)
        {
            methodIP = new InPort(this, "method", typeof(NeighbourMethod));
            radiusIP = new InPort(this, "radius", typeof(int)) { IsMandatory = false };
            srcIP = new InPort(this, "source", typeof(Matrix<byte>), typeof(Matrix<ushort>), typeof(Matrix<float>));
            // The result port is given the source port rather than a type list, and Work sends a
            // matrix of the source's own element type.
            resOP = new OutPort(this, "result", srcIP);

            AttachExtension(new InPortPersistenceExt());
        }

        public override void OnInitPortDefaults()
        {
            base.OnInitPortDefaults();
            methodIP.UpdateToken(new Token(DEF_METHOD));
            radiusIP.UpdateToken(new Token(DEF_RADIUS));
        }

        protected override void InitVisualization(NodeVisualization nVis)
        {
            // The positions 1 and 2 place method above radius on the node's left side.
            methodIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 1));
            radiusIP.AttachExtension(new PortVisualization(PortOrientation.LEFT, 2));
        }

        public override void Work(TokenSet ts)
        {
            // The combined state of all input tokens gates the computation and is also the state
            // attached to the result token.
            var state = ts.MinTokenState;
            var srcT = ts[srcIP];

            if (state != TokenState.NotSet)
            {
                // With radius 1 each window is 3 by 3, and with radius 2 it is 5 by 5; radius 0
                // reduces every method to a plain copy.
                var radius = ts[radiusIP].GetValue(DEF_RADIUS);
                var method = ts[methodIP].GetValue(DEF_METHOD);

                // Both the runtime type of the value and the port's supported data type must name
                // the same matrix type before this branch runs.
                if (srcT.Value is Matrix<byte> && srcIP.SupportedDataType == typeof(Matrix<byte>))
                {
                    var src = (Matrix<byte>)srcT.Value;
                    resOP.UpdateToken(CalculateResult(src, radius, method), state, srcT.Stream, srcT.Index);
                    return;
                }
                if (srcT.Value is Matrix<ushort> && srcIP.SupportedDataType == typeof(Matrix<ushort>))
                {
                    var src = (Matrix<ushort>)srcT.Value;
                    resOP.UpdateToken(CalculateResult(src, radius, method), state, srcT.Stream, srcT.Index);
                    return;
                }
                if (srcT.Value is Matrix<float> && srcIP.SupportedDataType == typeof(Matrix<float>))
                {
                    var src = (Matrix<float>)srcT.Value;
                    resOP.UpdateToken(CalculateResult(src, radius, method), state, srcT.Stream, srcT.Index);
                    return;
                }

                // Reached when the source value matches none of the three branches; a null result
                // then goes out with the source's stream and index.
                resOP.UpdateToken(null, srcT.Stream, srcT.Index);
            }
            else
                resOP.UpdateTokenNotSet(srcT.Stream, srcT.Index);
        }

        /// <summary>
        /// The filter writes through resU, and res is returned. A method value outside the five
        /// cases leaves every pixel at the zero it was created with.
        /// </summary>
        private static Matrix<byte> CalculateResult(Matrix<byte> source, int radius, NeighbourMethod method)
        {
            var width = source.Width;
            var height = source.Height;

            var res = new Matrix<byte>(width, height, 0);
            var resU = (byte[,])res;

            // Random runs Random2, which draws offsets from a precomputed table. RandomSlow runs
            // Random1, which draws fresh values for every pixel.
            switch (method)
            {   
                case NeighbourMethod.Median:
                    Median(source, resU, radius);
                    break;
                case NeighbourMethod.Minimum:
                    Minimum(source, resU, radius);
                    break;
                case NeighbourMethod.Maximum:
                    Maximum(source, resU, radius);
                    break;
                case NeighbourMethod.Random:
                    Random2(source, resU, radius);
                    break;
                case NeighbourMethod.RandomSlow:
                    Random1(source, resU, radius);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Interior pixels, whose full window lies inside the image, are scanned directly. The
        /// border strip is then filled through NumericTools.Min, because there the window would
        /// reach past the edge.
        /// </summary>
        private static void Minimum(Matrix<byte> source, byte[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (byte[,])source;

            // Both bounds are exclusive. With w = 10 and radius 2, x runs from 2 to 7, and the
            // windows span columns 0 to 9 without leaving the image.
            var yUpper = h - radius;
            var xUpper = w - radius;

            // Each task owns one column x and writes only res[x, y] for that x, while reading the
            // shared source. No two tasks write the same cell.
            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // The scan starts at the highest byte value, so the first pixel of any
                            // window lowers it or equals it.
                            byte min = 255;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v < min)
                                        min = v;
                                }
                            res[x, y] = min;
                        }
                    });
            // The first pass covers the top radius rows and the bottom radius rows across every
            // column. When h is below 2 × radius, the two row ranges overlap, and those cells are
            // written twice with the same value.
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
            }
            // The second pass takes only the middle rows and fills their left and right radius
            // columns. This completes the strip without repeating the corners from the first pass.
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Same split as Minimum: a sorted window gives interior pixels, and NumericTools.Median
        /// gives the border strip.
        /// </summary>
        private static void Median(Matrix<byte> source, byte[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (byte[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;
            var kernelSize = radius * 2 + 1;
            // The window always holds an odd count, so midIdx is its exact centre. For radius 1
            // the count is 9 and midIdx is 4, the fifth smallest value.
            var midIdx = kernelSize * kernelSize / 2;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        // Each task allocates its own buffer, so parallel columns never share it.
                        // It is reused for every y in that column.
                        var vals = new byte[kernelSize * kernelSize];
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            var c = 0;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                    vals[c++] = sU[xIdx, yIdx];
                            // The loop above writes exactly kernelSize² entries per pixel, so the
                            // whole buffer can be sorted without stale values from the previous y.
                            Array.Sort(vals);
                            res[x, y] = vals[midIdx];
                        }
                    });
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
            }
        }

        /// <summary>
        /// Mirrors Minimum, with the comparison reversed. NumericTools.Max fills the border strip.
        /// </summary>
        private static void Maximum(Matrix<byte> source, byte[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (byte[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // The scan starts at the lowest byte value, so any pixel in the window
                            // raises it or equals it.
                            byte max = 0;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v > max)
                                        max = v;
                                }
                            res[x, y] = max;
                        }
                    });
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Copies, for every pixel, the source pixel at a random offset of up to radius in each
        /// axis. Each column runs as its own parallel task with its own Random.
        /// </summary>
        private static void Random1(Matrix<byte> source, byte[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (byte[,])source;

            Parallel.For(0, w, x =>
                                   {
                                       // The seed mixes the current millisecond (0 to 999) with x
                                       // × h, so columns in one run get different seeds and
                                       // results differ from run to run.
                                       var rnd = new Random(DateTime.Now.Millisecond + x * h);

                                       for (var y = 0; y < h; y++)
                                       {
                                           // Next excludes its upper bound, so radius + 1 yields
                                           // offsets from -radius to radius. The y offset is drawn
                                           // before the x offset.
                                           var yAdd = y + rnd.Next(-radius, radius + 1);
                                           // Offsets that leave the image are clamped to the
                                           // nearest edge. Pixels near a border therefore pick the
                                           // edge row or column more often than the others.
                                           if (yAdd < 0) yAdd = 0;
                                           if (yAdd >= h) yAdd = h - 1;
                                           var xAdd = x + rnd.Next(-radius, radius + 1);
                                           if (xAdd < 0) xAdd = 0;
                                           if (xAdd >= w) xAdd = w - 1;
                                           res[x, y] = sU[xAdd, yAdd];
                                       }
                                   }); 
        }

        /// <summary>
        /// Single-threaded variant that draws all offsets once into a table and then cycles through
        /// it. Every pixel is visited in column-major order.
        /// </summary>
        private static void Random2(Matrix<byte> source, byte[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (byte[,])source;

            var rnd = new Random(DateTime.Now.Millisecond);
            // The table holds 777 offsets, and each pixel consumes two of them. Because 777 is
            // odd, the y and x roles swap on each pass through the table, and the whole pattern
            // repeats every 777 pixels in scan order.
            var vals = new int[777];
            for (var i = 0; i < vals.Length; i++)
                vals[i] = rnd.Next(-radius, radius + 1);
            var idx = 0;

            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {
                    var yAdd = y + vals[idx++];
                    // The index wraps after every single read, not once per pixel, so a pixel's
                    // two reads can straddle the end of the table.
                    if (idx >= vals.Length)
                        idx = 0;
                    if (yAdd < 0) yAdd = 0;
                    if (yAdd >= h) yAdd = h - 1;
                    var xAdd = x + vals[idx++];
                    if (idx >= vals.Length)
                        idx = 0;
                    if (xAdd < 0) xAdd = 0;
                    if (xAdd >= w) xAdd = w - 1;
                    res[x, y] = sU[xAdd, yAdd];
                }
            }
        }

        /// <summary>
        /// Same flow as the byte overload, with a ushort result and ushort filter routines.
        /// </summary>
        private static Matrix<ushort> CalculateResult(Matrix<ushort> source, int radius, NeighbourMethod method)
        {
            var width = source.Width;
            var height = source.Height;

            var res = new Matrix<ushort>(width, height, 0);
            var resU = (ushort[,])res;

            switch (method)
            {
                case NeighbourMethod.Median:
                    Median(source, resU, radius);
                    break;
                case NeighbourMethod.Minimum:
                    Minimum(source, resU, radius);
                    break;
                case NeighbourMethod.Maximum:
                    Maximum(source, resU, radius);
                    break;
                case NeighbourMethod.Random:
                    Random2(source, resU, radius);
                    break;
                case NeighbourMethod.RandomSlow:
                    Random1(source, resU, radius);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Same interior and border split as the byte Minimum.
        /// </summary>
        private static void Minimum(Matrix<ushort> source, ushort[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (ushort[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // The scan starts at the highest ushort value, so the first window
                            // pixel lowers it or equals it.
                            ushort min = 65535;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v < min)
                                        min = v;
                                }
                            res[x, y] = min;
                        }
                    });
            // The border strip is filled by NumericTools.Min in two passes, as in the byte
            // version.
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Same as the byte Median. For radius 2 the window holds 25 values, and midIdx 12 selects
        /// the 13th smallest.
        /// </summary>
        private static void Median(Matrix<ushort> source, ushort[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (ushort[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;
            var kernelSize = radius * 2 + 1;
            var midIdx = kernelSize * kernelSize / 2;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        // Each parallel task gets its own buffer.
                        var vals = new ushort[kernelSize * kernelSize];
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            var c = 0;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                    vals[c++] = sU[xIdx, yIdx];
                            Array.Sort(vals);
                            res[x, y] = vals[midIdx];
                        }
                    });
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
            }
        }

        /// <summary>
        /// Same as the byte Maximum, with ushort values.
        /// </summary>
        private static void Maximum(Matrix<ushort> source, ushort[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (ushort[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // Zero is the lowest ushort value, so any pixel raises the starting
                            // maximum or equals it.
                            ushort max = 0;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v > max)
                                        max = v;
                                }
                            res[x, y] = max;
                        }
                    });
            // The border strip is filled through NumericTools.Max, the top and bottom rows first,
            // then the middle rows' sides.
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Per-column random offsets with edge clamping, as in the byte Random1.
        /// </summary>
        private static void Random1(Matrix<ushort> source, ushort[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (ushort[,])source;

            Parallel.For(0, w, x =>
                                   {
                                       // Same seed scheme: the millisecond plus x × h, one Random
                                       // per column task.
                                       var rnd = new Random(DateTime.Now.Millisecond + x * h);

                                       for (var y = 0; y < h; y++)
                                       {
                                           var yAdd = y + rnd.Next(-radius, radius + 1);
                                           if (yAdd < 0) yAdd = 0;
                                           if (yAdd >= h) yAdd = h - 1;
                                           var xAdd = x + rnd.Next(-radius, radius + 1);
                                           if (xAdd < 0) xAdd = 0;
                                           if (xAdd >= w) xAdd = w - 1;
                                           res[x, y] = sU[xAdd, yAdd];
                                       }
                                   });
        }

        /// <summary>
        /// Uses a table of 777 offsets with a per-read wraparound, as in the byte Random2.
        /// </summary>
        private static void Random2(Matrix<ushort> source, ushort[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (ushort[,])source;

            var rnd = new Random(DateTime.Now.Millisecond);
            var vals = new int[777];
            for (var i = 0; i < vals.Length; i++)
                vals[i] = rnd.Next(-radius, radius + 1);
            var idx = 0;

            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {
                    var yAdd = y + vals[idx++];
                    if (idx >= vals.Length)
                        idx = 0;
                    if (yAdd < 0) yAdd = 0;
                    if (yAdd >= h) yAdd = h - 1;
                    var xAdd = x + vals[idx++];
                    if (idx >= vals.Length)
                        idx = 0;
                    if (xAdd < 0) xAdd = 0;
                    if (xAdd >= w) xAdd = w - 1;
                    res[x, y] = sU[xAdd, yAdd];
                }
            }
        }

        /// <summary>
        /// Same flow as the other overloads, building a float result.
        /// </summary>
        private static Matrix<float> CalculateResult(Matrix<float> source, int radius, NeighbourMethod method)
        {
            var width = source.Width;
            var height = source.Height;

            var res = new Matrix<float>(width, height, 0);
            var resU = (float[,])res;

            switch (method)
            {
                case NeighbourMethod.Median:
                    Median(source, resU, radius);
                    break;
                case NeighbourMethod.Minimum:
                    Minimum(source, resU, radius);
                    break;
                case NeighbourMethod.Maximum:
                    Maximum(source, resU, radius);
                    break;
                case NeighbourMethod.Random:
                    Random2(source, resU, radius);
                    break;
                case NeighbourMethod.RandomSlow:
                    Random1(source, resU, radius);
                    break;
            }

            return res;
        }

        /// <summary>
        /// Same structure as the integer Minimum overloads, for float pixels.
        /// </summary>
        private static void Minimum(Matrix<float> source, float[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (float[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // float.MaxValue is the starting point, so any finite pixel lowers it
                            // or equals it.
                            var min = float.MaxValue;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v < min)
                                        min = v;
                                }
                            res[x, y] = min;
                        }
                    });
            // The border strip is handled by NumericTools.Min, as in the other overloads.
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Min(source, radius, new[] { i, j });
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Min(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Same as the other Median overloads; sorting uses the default float ordering.
        /// </summary>
        private static void Median(Matrix<float> source, float[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (float[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;
            var kernelSize = radius * 2 + 1;
            var midIdx = kernelSize * kernelSize / 2;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        // Each parallel task gets its own buffer of kernelSize² floats.
                        var vals = new float[kernelSize * kernelSize];
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            var c = 0;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                    vals[c++] = sU[xIdx, yIdx];
                            Array.Sort(vals);
                            res[x, y] = vals[midIdx];
                        }
                    });
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Median(source, radius, i, j);
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Median(source, radius, j, i);
            }
        }

        /// <summary>
        /// Same structure as the integer Maximum overloads, for float pixels.
        /// </summary>
        private static void Maximum(Matrix<float> source, float[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (float[,])source;

            var yUpper = h - radius;
            var xUpper = w - radius;

            Parallel.For(radius, xUpper,
                x =>
                    {
                        var xm = x - radius;
                        var xp = x + radius + 1;
                        for (var y = radius; y < yUpper; y++)
                        {
                            var ym = y - radius;
                            var yp = y + radius + 1;
                            // float.MinValue is the most negative finite float, so any finite
                            // pixel raises it or equals it.
                            var max = float.MinValue;
                            for (var yIdx = ym; yIdx < yp; yIdx++)
                                for (var xIdx = xm; xIdx < xp; xIdx++)
                                {
                                    var v = sU[xIdx, yIdx];
                                    if (v > max)
                                        max = v;
                                }
                            res[x, y] = max;
                        }
                    });
            // The border strip is filled through NumericTools.Max, in the same two passes.
            for (var i = 0; i < w; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
                for (var j = h - radius; j < h; j++)
                    res[i, j] = NumericTools.Max(source, radius, new[] { i, j });
            }
            for (var i = radius; i < h - radius; i++)
            {
                for (var j = 0; j < radius; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
                for (var j = w - radius; j < w; j++)
                    res[j, i] = NumericTools.Max(source, radius, new[] { j, i });
            }
        }

        /// <summary>
        /// Random neighbour copy for float pixels, with one seeded Random per column task and edge
        /// clamping.
        /// </summary>
        private static void Random1(Matrix<float> source, float[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (float[,])source;

            Parallel.For(0, w, x =>
                                   {
                                       var rnd = new Random(DateTime.Now.Millisecond + x * h);

                                       for (var y = 0; y < h; y++)
                                       {
                                           var yAdd = y + rnd.Next(-radius, radius + 1);
                                           if (yAdd < 0) yAdd = 0;
                                           if (yAdd >= h) yAdd = h - 1;
                                           var xAdd = x + rnd.Next(-radius, radius + 1);
                                           if (xAdd < 0) xAdd = 0;
                                           if (xAdd >= w) xAdd = w - 1;
                                           res[x, y] = sU[xAdd, yAdd];
                                       }
                                   });
        }

        /// <summary>
        /// Table-driven random neighbour copy for float pixels. It is single-threaded and repeats
        /// its offset pattern every 777 pixels.
        /// </summary>
        private static void Random2(Matrix<float> source, float[,] res, int radius)
        {
            var w = source.Width;
            var h = source.Height;
            var sU = (float[,])source;

            var rnd = new Random(DateTime.Now.Millisecond);
            var vals = new int[777];
            for (var i = 0; i < vals.Length; i++)
                vals[i] = rnd.Next(-radius, radius + 1);
            var idx = 0;

            for (var x = 0; x < w; x++)
            {
                for (var y = 0; y < h; y++)
                {
                    var yAdd = y + vals[idx++];
                    if (idx >= vals.Length)
                        idx = 0;
                    if (yAdd < 0) yAdd = 0;
                    if (yAdd >= h) yAdd = h - 1;
                    var xAdd = x + vals[idx++];
                    if (idx >= vals.Length)
                        idx = 0;
                    if (xAdd < 0) xAdd = 0;
                    if (xAdd >= w) xAdd = w - 1;
                    // Only the position is randomised; the copied value itself is taken unchanged
                    // from the source.
                    res[x, y] = sU[xAdd, yAdd];
                }
            }
        }
    }
}
