/*
 * Tests for the imaging nodes, each test building a small graph in the runtime and graph this
 * instance owns. N creates a node through the factory and sets in-port values, Feed pushes an
 * input value through a throwaway Source node, and C links ports. Out activates the graph and then
 * polls an out-port until a value of the wanted type appears. Multithreading is not turned off
 * here, so results can arrive after ActivateNodes returns, which is why Out waits. xUnit creates a
 * new instance for each test and calls Dispose after it, so no runtime or graph is shared between
 * tests.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using BitMiracle.LibTiff.Classic;
using SoltaNor.Core;
using SoltaNor.Lib.Imaging;
using SoltaNor.Lib.Imaging.ColorModel;
using SoltaNor.Lib.Imaging.Compression;
using SoltaNor.Lib.Imaging.Filter;
using SoltaNor.Lib.Imaging.IO;
using SoltaNor.Lib.Imaging.Levels;
using SoltaNor.Lib.Imaging.Operators;
using SoltaNor.Lib.Imaging.Pattern;
using SoltaNor.Lib.Imaging.Segmentation;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using Xunit;

namespace SoltaNor.Tests
{
    // 014 imaging nodes, one group each, created by the node factory and run in a graph by the runtime.
    public class ImagingTests : IDisposable
    {
        /// <summary>
        /// Both configuration directories are the system temp path.
        /// </summary>
        readonly Runtime rt = new Runtime(new DefaultConfiguration(Path.GetTempPath(), Path.GetTempPath()), MessageBus.DefaultInstance);
        readonly IGraph g = new Graph();

        /// <summary>
        /// The graph joins the runtime before any test adds nodes to it. Dispose then releases the
        /// runtime with it.
        /// </summary>
        public ImagingTests() { rt.Children.Add(g); }
        public void Dispose() { rt.Dispose(); }

        // Hands one value on to the in-ports it is connected to, as a source node does.
        class Source : Node
        {
            /// <summary>
            /// The out-port is typed by the fed value's runtime type. Work does nothing because
            /// Feed puts the token on the port directly.
            /// </summary>
            public Source(Type t) { new OutPort(this, "out", t); }
            public override void Work() { }
        }

        /// <summary>
        /// portValues alternates port names and values, so i steps by 2. For example, N(t, "width",
        /// 3, "height", 2) sets width to 3 and height to 2. An odd count throws
        /// IndexOutOfRangeException at portValues[i + 1].
        /// </summary>
        INode N(Type t, params object[] portValues)
        {
            INode n = rt.NodeFactory.LoadNode(t);
            g.Children.Add(n);
            n.OnInitPortDefaults();
            for (int i = 0; i < portValues.Length; i += 2)
                ((InPort)n[(string)portValues[i]]).UpdateToken(new Token(portValues[i + 1]));
            return n;
        }

        INode Feed(object value, INode to, string port)
        {
            // value.GetType() makes the port concrete, for example Matrix<byte>. A null value
            // would throw here.
            var s = new Source(value.GetType());
            g.Children.Add(s);
            C(s, "out", to, port);
            ((OutPort)s["out"]).UpdateToken(new Token(value));
            // The source is activated only after its token is set, so the linked in-port receives
            // the value.
            s.Activate();
            return s;
        }

        /// <summary>
        /// The message "op-&gt;ip" names the link that failed to connect.
        /// </summary>
        static void C(INode a, string op, INode b, string ip) { Assert.True(((OutPort)a[op]).TryConnect(b[ip]), op + "->" + ip); }

        T Out<T>(INode n, string port) where T : class
        {
            // Every call activates the whole graph again, including nodes that already ran.
            g.ActivateNodes();
            T v = null;
            // The loop polls every 20 ms, and t counts waited milliseconds up to 10000. A value of
            // another type casts to null with "as T", so the loop keeps waiting. Out<object>
            // accepts any non-null value.
            for (int t = 0; t < 10000 && (v = ((OutPort)n[port]).ReadCopy.Value as T) == null; t += 20) Thread.Sleep(20);
            Assert.NotNull(v);
            return v;
        }

        /// <summary>
        /// The image is v.Length pixels wide and one high, with pixel x taken from v[x]. For
        /// example, Gray(0, 51) is 2x1.
        /// </summary>
        static Matrix<byte> Gray(params byte[] v) { return new Matrix<byte>(v.Length, 1, (x, y) => v[x]); }

        [Fact]
        public void FileSourceGivesLumaAsGrayAndTiffKeeps16Bit()
        {
            string png = Path.Combine(Path.GetTempPath(), "imagingtest.png"), tif = Path.ChangeExtension(png, ".tif");
            // The old TIFF is deleted so the later read can only see the file written in this run.
            File.Delete(tif);
            using (var b = new Bitmap(2, 1)) { b.SetPixel(0, 0, Color.FromArgb(200, 100, 50)); b.SetPixel(1, 0, Color.Blue); b.Save(png); }
            INode src = N(typeof(NFileSource), "file", new FileInfo(png)), to16 = N(typeof(N8To16)), drain = N(typeof(NTiffDrain), "file", new FileInfo(tif));
            C(src, "Gray", to16, "input");
            C(to16, "output", drain, "image");
            var gray = Out<Matrix<byte>>(src, "Gray");
            // (200, 100, 50) gives 59.8 + 58.7 + 5.7 = 124.2, which becomes 124. Pure blue gives
            // 0.114 * 255 = 29.07, which becomes 29.
            Assert.Equal(new byte[] { 124, 29 }, new[] { gray[0, 0], gray[1, 0] }); // 0.299 R + 0.587 G + 0.114 B
            Out<ControlTrigger>(drain, "triggerOut"); // fired once the file is written

            INode back = N(typeof(NTiffSource), "file", new FileInfo(tif));
            var g16 = Out<Matrix<ushort>>(back, "gray16");
            // The 8-to-16 step puts the byte in the high byte: 124 << 8 = 31744.
            Assert.Equal(124 << 8, g16[0, 0]);

            // An 8-bit ARGB image declares its alpha sample and reads back as ARGB8.
            string tifA = Path.Combine(Path.GetTempPath(), "imagingtest_argb.tif");
            File.Delete(tifA);
            var argb = new ARGBImage(1, 1, 0);
            argb.A[0, 0] = 100; argb.R[0, 0] = 200;
            INode drainA = N(typeof(NTiffDrain), "file", new FileInfo(tifA));
            Feed(argb, drainA, "image");
            Out<ControlTrigger>(drainA, "triggerOut");
            var a8 = Out<ARGBImage>(N(typeof(NTiffSource), "file", new FileInfo(tifA)), "ARGB8");
            Assert.Equal(new byte[] { 100, 200 }, new[] { a8.A[0, 0], a8.R[0, 0] });

            // Red, green and blue stored as separate planes read back as one RGB image.
            string tifP = Path.Combine(Path.GetTempPath(), "imagingtest_planes.tif");
            // LibTiff writes a 2x1 image with three separate 8-bit planes, one scanline per plane.
            // Plane p holds 10p+10 and 10p+11, so pixel 1 reads back as R 11, G 21 and B 31.
            using (var t = Tiff.Open(tifP, "w"))
            {
                t.SetField(TiffTag.IMAGEWIDTH, 2);
                t.SetField(TiffTag.IMAGELENGTH, 1);
                t.SetField(TiffTag.ROWSPERSTRIP, 1);
                t.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                t.SetField(TiffTag.BITSPERSAMPLE, 8);
                t.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
                t.SetField(TiffTag.PLANARCONFIG, PlanarConfig.SEPARATE);
                for (short plane = 0; plane < 3; plane++)
                    t.WriteScanline(new byte[] { (byte)(10 * plane + 10), (byte)(10 * plane + 11) }, 0, plane);
            }
            var p8 = Out<RGBImage>(N(typeof(NTiffSource), "file", new FileInfo(tifP)), "RGB8");
            Assert.Equal(new byte[] { 11, 21, 31 }, new[] { p8.R[1, 0], p8.G[1, 0], p8.B[1, 0] });
        }

        [Fact]
        public void JpegEncoderAndDecoderRoundTrip()
        {
            // A flat grey 8x8 block. JPEG is lossy, so the centre pixel is only required to stay
            // within 5 of 160.
            var img = new RGBImage(8, 8, 0);
            img.R.Fill(160); img.G.Fill(160); img.B.Fill(160);
            INode enc = N(typeof(NJpegEncoder)), dec = N(typeof(NJpegDecoder));
            Feed(img, enc, "bmp");
            C(enc, "data", dec, "data");
            var res = Out<RGBImage>(dec, "bmp");
            Assert.InRange(res.G[4, 4], 155, 165);
        }

        [Fact]
        public void DepthConversionAndStatistics()
        {
            // 8 -> 16 -> 32 -> 16 -> 8 and 8 -> 32 -> 8, with statistics at each depth.
            INode to16 = N(typeof(N8To16)), to32 = N(typeof(N16To32)), back16 = N(typeof(N32To16)), back8 = N(typeof(N16To8)),
                  f32 = N(typeof(N8To32)), f8 = N(typeof(N32To8)), s8 = N(typeof(NStatistics8Bit)), s16 = N(typeof(NStatistics16Bit)), s32 = N(typeof(NStatistics32Bit));
            // The same 4x1 source feeds both the 16-bit chain and the direct 8-to-32 chain.
            var src = Gray(0, 51, 102, 255);
            Feed(src, to16, "input"); Feed(src, f32, "input");
            C(to16, "output", to32, "input"); C(to16, "output", s16, "source"); C(to32, "output", back16, "input"); C(back16, "output", back8, "input");
            C(f32, "output", f8, "input"); C(f32, "output", s32, "source"); C(f8, "output", s8, "source");
            var b8 = Out<Matrix<byte>>(back8, "output");
            // The ends 0 and 255 come back exactly after the round trip. The value 51 may come
            // back as 50.
            Assert.Equal(new byte[] { 0, 255 }, new[] { b8[0, 0], b8[3, 0] });
            Assert.InRange(b8[1, 0], 50, 51);
            Assert.Equal(104448L, Out<object>(s16, "sum")); // (0 + 51 + 102 + 255) * 256
            // The 16-bit maximum is 255 << 8 = 65280.
            Assert.Equal((ushort)65280, ((OutPort)s16["maximum"]).ReadCopy.Value);
            // The 32-bit maximum of 1 shows that 255 maps to 1.0.
            Assert.Equal(1f, (float)Out<object>(s32, "maximum"), 5);
            // Every value is divided by 255, so the sum is 408 / 255 = 1.6.
            Assert.Equal(408 / 255.0, (double)((OutPort)s32["sum"]).ReadCopy.Value, 4);
            // After the round trip through 32 bits, the 8-bit sum may differ from 408 by up to 2.
            Assert.InRange((long)Out<object>(s8, "sum"), 406L, 408L);
            Assert.Equal((byte)255, ((OutPort)s8["maximum"]).ReadCopy.Value);
            Assert.Equal(4L, ((OutPort)s8["pixelCount"]).ReadCopy.Value);
            // Sample skewness n/((n-1)(n-2)) * sum((d/s)^3); deviations 0, 51, 102, 255 from 102 are 51 * (-2, -1, 0, 3).
            foreach (var s in new[] { s8, s16, s32 }) Assert.Equal(1.19034, (double)((OutPort)s["obliquity"]).ReadCopy.Value, 4);
        }

        [Fact]
        public void RgbToLabAndBackGivesTheInput()
        {
            var img = new RGBImage(2, 1, 0);
            img.R[0, 0] = 200; img.G[0, 0] = 100; img.B[0, 0] = 50; img.G[1, 0] = 255;
            // One sRGB colour-space node supplies colorSpace, whitePoint and gamma to both
            // converters.
            INode space = N(typeof(NColorSpace), "name", RgbColorSpaceName.sRGB), toLab = N(typeof(NRGB2Lab)), toRgb = N(typeof(NLab2RGB));
            Feed(img, toLab, "RGB");
            foreach (var p in new[] { "colorSpace", "whitePoint", "gamma" }) { C(space, p, toLab, p); C(space, p, toRgb, p); }
            C(toLab, "Lab", toRgb, "Lab");
            var res = Out<RGBImage>(toRgb, "RGB");
            // Lab goes straight back to RGB, so each channel may be off by 1 through rounding.
            Assert.InRange(res.R[0, 0], 199, 201); Assert.InRange(res.G[0, 0], 99, 101); Assert.InRange(res.B[0, 0], 49, 51);
            Assert.InRange(res.G[1, 0], 254, 255); Assert.InRange(res.R[1, 0], 0, 1);
        }

        [Fact]
        public void NeighbourSelectTakesMinimumOfTheNeighbourhood()
        {
            INode sel = N(typeof(NNeighbourSelect), "method", NeighbourMethod.Minimum);
            Feed(Gray(90, 10, 50, 70), sel, "source");
            var res = Out<Matrix<byte>>(sel, "result");
            // The minimum is taken over x-1..x+1, clipped at the edges. x=0 gives min(90, 10) =
            // 10, x=2 gives min(10, 50, 70) = 10, and x=3 gives min(50, 70) = 50.
            Assert.Equal(new byte[] { 10, 10, 10, 50 }, new[] { res[0, 0], res[1, 0], res[2, 0], res[3, 0] });
        }

        [Fact]
        public void SpotLookupTableWithItsDefaultsIsTheIdentity()
        {
            // The table node's default settings feed the lookup, which must map every value to
            // itself.
            INode table = N(typeof(NSLookupTable8Bit)), lookup = N(typeof(NLookup8Bit));
            C(table, "function", lookup, "table");
            Feed(Gray(0, 7, 128, 255), lookup, "source");
            var res = Out<Matrix<byte>>(lookup, "result");
            Assert.Equal(new byte[] { 0, 7, 128, 255 }, new[] { res[0, 0], res[1, 0], res[2, 0], res[3, 0] });
        }

        [Fact]
        public void MixAndDifference()
        {
            INode mix = N(typeof(NMix), "relation", 0.5), diff = N(typeof(NCombine), "method", CombineMethod.Difference);
            Feed(Gray(0, 200), mix, "source1");
            Feed(Gray(200, 0), mix, "source2");
            Feed(Gray(10, 200), diff, "source1");
            Feed(Gray(30, 150), diff, "source2");
            var m = Out<Matrix<byte>>(mix, "result");
            var d = Out<Matrix<byte>>(diff, "result");
            // A 0.5 mix averages the inputs: (0 + 200) / 2 = 100 twice. The differences are |10 -
            // 30| = 20 and |200 - 150| = 50.
            Assert.Equal(new byte[] { 100, 100, 20, 50 }, new[] { m[0, 0], m[1, 0], d[0, 0], d[1, 0] });

            // B placed wholly right of A does not overlap it, so the result is A.
            INode apart = N(typeof(NCombine), "position", new Point(5, 0));
            Feed(Gray(10, 200), apart, "source1");
            Feed(Gray(30, 150), apart, "source2");
            var a = Out<Matrix<byte>>(apart, "result");
            Assert.Equal(new byte[] { 10, 200 }, new[] { a[0, 0], a[1, 0] });
        }

        [Fact]
        public void PatternsAndDemoPicture()
        {
            // A 3x2 flat pattern of 42. [2, 1] is its last pixel.
            INode flat = N(typeof(NPatternFlat), "width", 3, "height", 2, "value", (byte)42), demo = N(typeof(NDemoPicture));
            var f = Out<Matrix<byte>>(flat, "pattern");
            Assert.Equal(3, f.Width);
            Assert.Equal(42, f[2, 1]);
            Assert.Equal(64, Out<ARGBImage>(demo, "pattern").Width);
        }

        [Fact]
        public void GlobalSegmentationSplitsAtTheThreshold()
        {
            INode seg = N(typeof(NGlobalSegmentation), "threshold", (byte)100);
            Feed(Gray(99, 100, 255), seg, "source");
            var res = Out<Matrix<byte>>(seg, "result");
            // Values at or above 100 become 255 and values below become 0, so 99 falls below and
            // 100 falls on the upper side.
            Assert.Equal(new byte[] { 0, 255, 255 }, new[] { res[0, 0], res[1, 0], res[2, 0] });
        }

        [Fact]
        public void RasterHistoThresholdOnAnImageNarrowerThanATile()
        {
            // One tile: the empty runs 1-9, 11-29, 31-199, 201-255 give 5, 20, 115, 228, and the middle one is taken.
            INode th = N(typeof(NRasterHistoThreshold));
            Feed(Gray(10, 30, 200), th, "image");
            var res = Out<Matrix<byte>>(th, "thresholds");
            // The image fits in one tile, so every pixel gets that tile's single threshold.
            Assert.Equal(new byte[] { 115, 115, 115 }, new[] { res[0, 0], res[1, 0], res[2, 0] });
        }

        [Fact]
        public void ConvolutionAndDynamicProjectionOnSmallFloatImages()
        {
            // A kernel wider than the image: only its centre tap lies inside.
            INode conv = N(typeof(NConvolution), "autoNorm", false);
            // The kernel is 1..5 across 5 taps, so its centre tap is 3. With autoNorm off, 0.5 * 3
            // = 1.5.
            Feed(new Matrix<float>(5, 1, (x, y) => x + 1f), conv, "kernel");
            Feed(new Matrix<float>(1, 1, (x, y) => 0.5f), conv, "source");
            Assert.Equal(1.5f, Out<Matrix<float>>(conv, "result")[0, 0], 5);

            // The 4x4 kernel x + y + 1 at scale 0.5 samples 1, 3, 3, 5; Dynamic maps that onto 0, 0.5, 0.5, 1.
            INode proj = N(typeof(NDynamicProjection), "norm", KernelNormalization.Dynamic);
            Feed(new Matrix<float>(4, 4, (x, y) => x + y + 1f), proj, "kernel");
            Feed(new Matrix<float>(2, 2, (x, y) => 0.5f), proj, "scale");
            Feed(new Matrix<float>(2, 2, (x, y) => x * y), proj, "source");
            var p = Out<Matrix<float>>(proj, "result");
            Assert.Equal(new[] { 0f, 0.5f, 1f }, new[] { p[0, 0], p[0, 1], p[1, 1] });
        }
    }
}
