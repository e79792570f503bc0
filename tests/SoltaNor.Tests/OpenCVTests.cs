using System;
using System.IO;
using System.Linq;
using System.Threading;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using SoltaNor.Core;
using SoltaNor.Lib.OpenCV;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>017 OpenCV nodes, run in a graph of a runtime: values enter through in ports (or from a
    /// connected out port, so that the registered converters act) and results arrive at a connected in port.</summary>
    public class OpenCVTests
    {
        /// <summary>A test node: its out port sends Send when it works, its in port takes a result.</summary>
        public class Probe : Node
        {
            public readonly OutPort Out;
            public readonly InPort In;
            public object Send;
            private readonly ManualResetEventSlim received = new ManualResetEventSlim();

            public Probe(Type outType = null, params Type[] inTypes)
            {
                Out = outType == null ? new OutPort(this, "out") : new OutPort(this, "out", outType);
                In = new InPort(this, "in", inTypes);
                In.CurrentTokenChanged += (s, e) => { if (In.CurrentToken.State != TokenState.NotSet) received.Set(); };
            }

            public override bool IsActivationRequired => Send != null || base.IsActivationRequired;

            public override void Work()
            {
                if (Send != null)
                    Out.UpdateToken(Send);
                Send = null;
            }

            public object Received
            {
                get { Assert.True(received.Wait(10000), "no result"); return In.CurrentToken.Value; }
            }
        }

        /// <summary>A graph as the console program holds one: activations stay blocked until Start.</summary>
        private sealed class TestGraph : IDisposable
        {
            private readonly Runtime runtime;
            private readonly Graph graph = new Graph { BlockActivations = true };

            public TestGraph()
            {
                string ws = Path.Combine(Path.GetTempPath(), "opencvtests-ws");
                Directory.CreateDirectory(ws);
                runtime = new Runtime(new DefaultConfiguration(AppDomain.CurrentDomain.BaseDirectory, ws), new MessageBus("OpenCVTests"));
                runtime.Children.Add(graph);
            }

            public T Add<T>(T node) where T : Node
            {
                graph.Children.Add(node);
                node.OnInitPortDefaults();
                return node;
            }

            public void Connect(Node from, Node to) => Assert.True(from.OutPorts.First().TryConnect(to.InPorts.First()));

            public void Set(Node node, params object[] portValues)
            {
                for (int i = 0; i < portValues.Length; i += 2)
                    ((InPort)node[(string)portValues[i]]).UpdateToken(new Token(portValues[i + 1]));
            }

            public void Start()
            {
                graph.BlockActivations = false;
                graph.ActivateNodes();
            }

            public void Dispose() => runtime.Dispose();
        }

        /// <summary>Runs node with the given in port values; returns what its first out port sends.</summary>
        private static object Run(Node node, params object[] portValues)
        {
            using (TestGraph g = new TestGraph())
            {
                g.Set(g.Add(node), portValues);
                Probe probe = g.Add(new Probe());
                g.Connect(node, probe);
                g.Start();
                return probe.Received;
            }
        }

        /// <summary>Sends value from an out port of type outType through node (if any) to an in port of type inType.</summary>
        private static object Through(object value, Type outType, Node node, params Type[] inType)
        {
            using (TestGraph g = new TestGraph())
            {
                Probe src = g.Add(new Probe(outType)), dst = g.Add(new Probe(null, inType));
                if (node != null)
                    g.Connect(src, g.Add(node));
                g.Connect(node ?? src, dst);
                src.Send = value;
                g.Start();
                return dst.Received;
            }
        }

        private static Image<Gray, T> Img<T>(int width, params T[] v) where T : new()
        {
            var img = new Image<Gray, T>(width, v.Length / width);
            for (int i = 0; i < v.Length; i++)
                img.Data[i / width, i % width, 0] = v[i];
            return img;
        }

        private static byte[] B(object img) => ((Image<Gray, byte>)img).Data.Cast<byte>().ToArray();

        private static float[] F(object img) => ((Image<Gray, float>)img).Data.Cast<float>().ToArray();

        private static void Near(float[] expected, float[] actual, int precision = 4)
        {
            Assert.Equal(expected.Length, actual.Length);
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], precision);
        }

        [Fact]
        public void ArithmeticAndLogicNodesComputeEachPixelWithSaturation()
        {
            var a = Img<byte>(4, 200, 100, 15, 0);
            var b = Img<byte>(4, 100, 200, 5, 1);
            Assert.Equal(new byte[] { 255, 255, 20, 1 }, B(Run(new NcvAdd(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 255, 0, 20, 0 }, B(Run(new NcvAdd(), "img1", a, "img2", b, "mask", Img<byte>(4, 9, 0, 9, 0))));
            Assert.Equal(new byte[] { 100, 0, 10, 0 }, B(Run(new NcvSub(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 200, 200, 1, 0 }, B(Run(new NcvMul(), "img1", a, "img2", b, "scale", 0.01)));
            Assert.Equal(new byte[] { 255, 160, 75, 60 }, B(Run(new NcvAddS(), "img", a, "value", 60.0)));
            Assert.Equal(new byte[] { 140, 40, 0, 0 }, B(Run(new NcvSubS(), "img", a, "value", 60.0)));
            Assert.Equal(new byte[] { 0, 0, 45, 60 }, B(Run(new NcvSubRS(), "img", a, "value", 60.0)));
            Assert.Equal(new byte[] { 64, 64, 5, 0 }, B(Run(new NcvAnd(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 236, 236, 15, 1 }, B(Run(new NcvOr(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 172, 172, 10, 1 }, B(Run(new NcvXor(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 55, 155, 240, 255 }, B(Run(new NcvNot(), "img", a)));
            Assert.Equal(new byte[] { 100, 100, 5, 0 }, B(Run(new NcvMin(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 200, 200, 15, 1 }, B(Run(new NcvMax(), "img1", a, "img2", b)));
            Assert.Equal(new byte[] { 50, 50, 15, 0 }, B(Run(new NcvMinS(), "img", a, "value", 50.0)));
            Assert.Equal(new byte[] { 200, 100, 50, 50 }, B(Run(new NcvMaxS(), "img", a, "value", 50.0)));
            Assert.Equal(new byte[] { 8, 4, 15, 0 }, B(Run(new NcvAndS(), "img", a, "value", 15.0)));
            Assert.Equal(new byte[] { 207, 111, 15, 15 }, B(Run(new NcvOrS(), "img", a, "value", 15.0)));
            Assert.Equal(new byte[] { 199, 107, 0, 15 }, B(Run(new NcvXorS(), "img", a, "value", 15.0)));
        }

        [Fact]
        public void ThresholdCmpSAndInRangeSGiveMasks()
        {
            var f = Img<float>(4, 0.2f, 0.5f, 0.7f, 1.0f);
            Assert.Equal(new float[] { 0, 0, 255, 255 },
                F(Run(new NcvThreshold(), "img", f, "thresh", 0.5, "max", 255.0, "method", THRESH.CV_THRESH_BINARY)));
            // The masks of a float image are 8-bit images.
            Assert.Equal(new byte[] { 0, 255, 255, 255 }, B(Run(new NcvCmpS(), "img", f, "value", 0.5, "method", CMP_TYPE.CV_CMP_GE)));
            Assert.Equal(new byte[] { 0, 255, 255, 0 }, B(Run(new NcvInRangeS(), "img", f, "lowThresh", 0.4, "highThresh", 0.8)));
        }

        [Fact]
        public void ValueNodesScalePowerExpLogAndChangeDepth()
        {
            var f = Img<float>(4, 0.5f, 1, 2, 4);
            Near(new float[] { 2, 3, 5, 9 }, F(Run(new NcvConvertScale(), "img", f, "scale", 2.0, "shift", 1.0)));
            Near(new float[] { 0.25f, 1, 4, 16 }, F(Run(new NcvPow(), "img", f, "power", 2.0)));
            Near(new float[] { 1.64872f, 2.71828f, 7.38906f, 54.59815f }, F(Run(new NcvExp(), "img", f)));
            Near(new float[] { -0.69315f, 0, 0.69315f, 1.38629f }, F(Run(new NcvLog(), "img", f)));
            Near(new float[] { 0, 0.2f, 1 }, F(Run(new NcvByte2Single(), "in", Img<byte>(3, 0, 51, 255))));
            Assert.Equal(new byte[] { 0, 51, 255 }, B(Run(new NcvSingle2Byte(), "in", Img<float>(3, -1, 0.2f, 1.5f))));
        }

        [Fact]
        public void DftThenIdftAndDctThenIdctGiveTheImageBack()
        {
            var img = Img<float>(4, 1, 2, 3, 4, 0, -1, 5, 2, 7, 0.5f, 3, 1);
            foreach (var pair in new[] { new Node[] { new NcvDFT(), new NcvIDFT() }, new Node[] { new NcvDCT(), new NcvIDCT() } })
                using (TestGraph g = new TestGraph())
                {
                    Node forward = g.Add(pair[0]), inverse = g.Add(pair[1]);
                    Probe spectrum = g.Add(new Probe()), result = g.Add(new Probe());
                    g.Connect(forward, inverse);
                    g.Connect(forward, spectrum);
                    g.Connect(inverse, result);
                    g.Set(forward, "img", img);
                    g.Start();
                    Near(F(img), F(result.Received));
                    // The first coefficient is the sum of the pixels (DFT), or that sum over sqrt(12) (DCT).
                    Assert.Equal(forward is NcvDFT ? 27.5f : 27.5f / (float)Math.Sqrt(12), F(spectrum.Received)[0], 4);
                }
        }

        [Fact]
        public void FilterAndGeometryNodesChangeTheImage()
        {
            float[] impulse = new float[25];
            impulse[12] = 1;
            var dot = Img<float>(5, impulse);
            float[] smooth = F(Run(new NcvSmooth(), "img", dot, "method", SMOOTH_TYPE.CV_GAUSSIAN, "p1", 3, "p2", 3));
            Assert.Equal(1f, smooth.Sum(), 5);
            Assert.Equal(new[] { 0.0625f, 0.125f, 0.0625f, 0.125f, 0.25f }, new[] { smooth[6], smooth[7], smooth[8], smooth[11], smooth[12] });
            float[] laplace = F(Run(new NcvLaplace(), "img", dot, "apertureSize", 1));
            Assert.Equal(new[] { 0f, 1f, -4f }, new[] { laplace[6], laplace[11], laplace[12] });
            var ramp = Img<float>(5, Enumerable.Range(0, 25).Select(i => (float)(i % 5)).ToArray());
            Assert.Equal(8f, F(Run(new NcvSobel(), "img", ramp, "xOrder", 1, "yOrder", 0, "apertureSize", 3))[12]);

            byte[] dilated = B(Run(new NcvDilate(), "img", Img<byte>(5, impulse.Select(v => (byte)(v * 255)).ToArray()), "iterations", 1));
            Assert.Equal(9, dilated.Count(v => v == 255));
            Assert.Equal(0, dilated[0]);
            byte[] eroded = B(Run(new NcvErode(), "img", Img<byte>(5, dilated), "iterations", 1));
            Assert.Equal(255, eroded[12]);
            Assert.Equal(1, eroded.Count(v => v == 255));

            Assert.Equal(new byte[] { 10, 10, 20, 20, 10, 10, 20, 20, 30, 30, 40, 40, 30, 30, 40, 40 },
                B(Run(new NcvResize(), "img", Img<byte>(2, 10, 20, 30, 40), "width", 4, "height", 4)));
            var flat = Img<byte>(4, Enumerable.Repeat((byte)100, 16).ToArray());
            var down = (Image<Gray, byte>)Run(new NcvPyrDown(), "img", flat);
            var up = (Image<Gray, byte>)Run(new NcvPyrUp(), "img", flat);
            Assert.Equal(new[] { 2, 8 }, new[] { down.Width, up.Width });
            Assert.True(B(down).Concat(B(up)).All(v => v == 100));
        }

        [Fact]
        public void ConvertersJoinRGBImageMatrixAndOtherDepths()
        {
            // RGBImage -> Image<Bgr, byte> -> cvNot -> RGBImage, channels in place.
            var rgb = new RGBImage(new Matrix<byte>(new byte[,] { { 10 }, { 11 } }),
                new Matrix<byte>(new byte[,] { { 20 }, { 21 } }), new Matrix<byte>(new byte[,] { { 30 }, { 31 } }));
            var inverted = (RGBImage)Through(rgb, typeof(RGBImage), new NcvNot(), typeof(RGBImage));
            Assert.Equal(new byte[,] { { 245 }, { 244 } }, (byte[,])inverted["R"]);
            Assert.Equal(new byte[,] { { 235 }, { 234 } }, (byte[,])inverted["G"]);
            Assert.Equal(new byte[,] { { 225 }, { 224 } }, (byte[,])inverted["B"]);

            // Matrix<float> -> Image<Gray, float> -> cvExp -> Matrix<float>.
            var m = (float[,])(Matrix<float>)Through(new Matrix<float>(new float[,] { { 0 }, { 1 } }),
                typeof(Matrix<float>), new NcvExp(), typeof(Matrix<float>));
            Near(new[] { 1f, (float)Math.E }, new[] { m[0, 0], m[1, 0] });

            // A byte colour image reaches a float-only node, and a float one goes back to bytes.
            var bgr = new Image<Bgr, byte>(1, 1);
            bgr.Data[0, 0, 1] = 51;
            bgr.Data[0, 0, 2] = 255;
            var exp = (Image<Bgr, float>)Through(bgr, typeof(Image<Bgr, byte>), new NcvExp());
            Near(new[] { 1f, (float)Math.Exp(0.2), (float)Math.E }, exp.Data.Cast<float>().ToArray());
            var bgrf = new Image<Bgr, float>(1, 1);
            bgrf.Data[0, 0, 1] = 0.2f;
            bgrf.Data[0, 0, 2] = 2f;
            var bytes = (Image<Bgr, byte>)Through(bgrf, typeof(Image<Bgr, float>), null, typeof(Image<Bgr, byte>));
            Assert.Equal(new byte[] { 0, 51, 255 }, bytes.Data.Cast<byte>().ToArray());
        }

        [Fact]
        public void CaptureWithoutCameraRunsInAGraph()
        {
            using (TestGraph g = new TestGraph())
            {
                NcvCapture capture = g.Add(new NcvCapture());
                Probe probe = g.Add(new Probe());
                g.Connect(capture, probe);
                int frames = 0;
                probe.In.CurrentTokenChanged += (s, e) => Interlocked.Increment(ref frames);
                g.Set(capture, "active", true);
                g.Start();
                Thread.Sleep(400);
                g.Set(capture, "active", false);
                // The timer kept the node working; without a camera every frame is null.
                Assert.True(frames > 1, "frames: " + frames);
                Assert.Null(probe.Received);
            }
        }
    }
}
