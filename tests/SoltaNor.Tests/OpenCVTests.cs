/*
 * Tests OpenCV nodes inside a real runtime graph. Probe nodes feed and receive values: a Probe
 * sends its Send object once when it works and signals when a set token reaches its in port.
 * TestGraph holds a graph with activations blocked, so every port value and connection is in place
 * before Start releases them together. Run feeds in-port values to one node and reads its first
 * out port through a probe. Through sends a value from a typed out port, optionally over a node,
 * to a typed in port, so the runtime's converters between those types act. Img, B and F build and
 * flatten single-channel images, and Near compares floats to a given number of decimal places.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Emgu.CV;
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
            /// <summary>
            /// Set when the first set token arrives and never reset, so Received waits only for the
            /// first result.
            /// </summary>
            private readonly ManualResetEventSlim received = new ManualResetEventSlim();

            public Probe(Type outType = null, params Type[] inTypes)
            {
                // With no type given, the out port is left untyped.
                Out = outType == null ? new OutPort(this, "out") : new OutPort(this, "out", outType);
                In = new InPort(this, "in", inTypes);
                // Tokens in state NotSet do not count as a result.
                In.CurrentTokenChanged += (s, e) => { if (In.CurrentToken.State != TokenState.NotSet) received.Set(); };
            }

            /// <summary>
            /// A pending Send makes the node ask for activation even when no input changed.
            /// </summary>
            public override bool IsActivationRequired => Send != null || base.IsActivationRequired;

            public override void Work()
            {
                if (Send != null)
                    Out.UpdateToken(Send);
                // Send is cleared after sending, so a later Work sends nothing.
                Send = null;
            }

            public object Received
            {
                // Waits up to 10 s and fails with "no result", then returns the in port's current
                // value.
                get { Assert.True(received.Wait(10000), "no result"); return In.CurrentToken.Value; }
            }
        }

        /// <summary>A graph as the console program holds one: activations stay blocked until Start.</summary>
        private sealed class TestGraph : IDisposable
        {
            private readonly Runtime runtime;
            /// <summary>
            /// Activations are blocked from creation, so nodes do not work while the graph is being
            /// built.
            /// </summary>
            private readonly Graph graph = new Graph { BlockActivations = true };

            public TestGraph()
            {
                string ws = Path.Combine(Path.GetTempPath(), "opencvtests-ws");
                Directory.CreateDirectory(ws);
                // The system path is the test's base directory, with a fixed workspace under temp
                // and a message bus of its own.
                runtime = new Runtime(new DefaultConfiguration(AppDomain.CurrentDomain.BaseDirectory, ws), new MessageBus("OpenCVTests"));
                runtime.Children.Add(graph);
            }

            public T Add<T>(T node) where T : Node
            {
                // The node goes into the graph first, then its port defaults are set, as in
                // NChannelTests.Add.
                graph.Children.Add(node);
                node.OnInitPortDefaults();
                return node;
            }

            /// <summary>
            /// Connects the first out port to the first in port; the assert fails when the types
            /// cannot be joined.
            /// </summary>
            public void Connect(Node from, Node to) => Assert.True(from.OutPorts.First().TryConnect(to.InPorts.First()));

            public void Set(Node node, params object[] portValues)
            {
                // Takes name-value pairs: ("img1", a, "img2", b) sets two ports.
                for (int i = 0; i < portValues.Length; i += 2)
                    ((InPort)node[(string)portValues[i]]).UpdateToken(new Token(portValues[i + 1]));
            }

            public void Start()
            {
                // Unblocks the graph, then activates its nodes.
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
                // Inputs are set before the probe is connected and the graph started.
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
                // src sends with type outType and dst accepts inType. With no node, src connects
                // straight to dst, and only a converter stands between them.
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
            // The height is the value count divided by the width: 12 values at width 4 give 3
            // rows.
            var img = new Image<Gray, T>(width, v.Length / width);
            for (int i = 0; i < v.Length; i++)
                img.Data[i / width, i % width, 0] = v[i];
            return img;
        }

        /// <summary>
        /// Cast over the 3-D Data array flattens it in row-major order.
        /// </summary>
        private static byte[] B(object img) => ((Image<Gray, byte>)img).Data.Cast<byte>().ToArray();

        private static float[] F(object img) => ((Image<Gray, float>)img).Data.Cast<float>().ToArray();

        private static void Near(float[] expected, float[] actual, int precision = 4)
        {
            Assert.Equal(expected.Length, actual.Length);
            // precision is the number of decimal places that must agree.
            for (int i = 0; i < expected.Length; i++)
                Assert.Equal(expected[i], actual[i], precision);
        }

        [Fact]
        public void AddUsesTheOptionalMaskOnlyWhenOneArrives()
        {
            var a = Img<byte>(4, 200, 100, 15, 0);
            var b = Img<byte>(4, 100, 200, 5, 1);
            // Byte addition saturates: 200 + 100 gives 255, 15 + 5 gives 20 and 0 + 1 gives 1.
            Assert.Equal(new byte[] { 255, 255, 20, 1 }, B(Run(new NcvAdd(), "img1", a, "img2", b)));
            // The mask is nonzero only at positions 0 and 2, so only those sums are written and
            // the rest stay 0.
            Assert.Equal(new byte[] { 255, 0, 20, 0 }, B(Run(new NcvAdd(), "img1", a, "img2", b, "mask", Img<byte>(4, 9, 0, 9, 0))));
        }

        [Fact]
        public void DftThenIdftInAGraphGiveTheImageBack()
        {
            // A 4 by 3 float image with mixed signs and fractions.
            var img = Img<float>(4, 1, 2, 3, 4, 0, -1, 5, 2, 7, 0.5f, 3, 1);
            using (TestGraph g = new TestGraph())
            {
                Node forward = g.Add(new NcvDFT()), inverse = g.Add(new NcvIDFT());
                Probe result = g.Add(new Probe());
                // The chain is forward, then inverse, then the probe; only the forward node gets
                // an input.
                g.Connect(forward, inverse);
                g.Connect(inverse, result);
                g.Set(forward, "img", img);
                g.Start();
                Near(F(img), F(result.Received));
            }
        }

        [Fact]
        public void ConvertersJoinRGBImageMatrixAndOtherDepths()
        {
            // RGBImage -> Image<Bgr, byte> -> cvNot -> RGBImage, channels in place.
            var rgb = new RGBImage(new Matrix<byte>(new byte[,] { { 10 }, { 11 } }),
                new Matrix<byte>(new byte[,] { { 20 }, { 21 } }), new Matrix<byte>(new byte[,] { { 30 }, { 31 } }));
            // RGBImage is converted to the node's image type and back, and each channel is
            // inverted: 255 - 10 = 245.
            var inverted = (RGBImage)Through(rgb, typeof(RGBImage), new NcvNot(), typeof(RGBImage));
            Assert.Equal(new byte[,] { { 245 }, { 244 } }, (byte[,])inverted["R"]);
            Assert.Equal(new byte[,] { { 235 }, { 234 } }, (byte[,])inverted["G"]);
            Assert.Equal(new byte[,] { { 225 }, { 224 } }, (byte[,])inverted["B"]);

            // Matrix<float> -> Image<Gray, float> -> cvExp -> Matrix<float>.
            var m = (float[,])(Matrix<float>)Through(new Matrix<float>(new float[,] { { 0 }, { 1 } }),
                typeof(Matrix<float>), new NcvExp(), typeof(Matrix<float>));
            // exp(0) = 1 and exp(1) = e.
            Near(new[] { 1f, (float)Math.E }, new[] { m[0, 0], m[1, 0] });

            // A byte colour image reaches a float-only node, and a float one goes back to bytes.
            var bgr = new Image<Bgr, byte>(1, 1);
            // Channel order is B, G, R, so the pixel is B 0, G 51, R 255.
            bgr.Data[0, 0, 1] = 51;
            bgr.Data[0, 0, 2] = 255;
            // With an untyped in port, the float result arrives unconverted. The bytes arrive
            // scaled by 1/255: 51 gives exp(0.2) and 255 gives e.
            var exp = (Image<Bgr, float>)Through(bgr, typeof(Image<Bgr, byte>), new NcvExp());
            Near(new[] { 1f, (float)Math.Exp(0.2), (float)Math.E }, exp.Data.Cast<float>().ToArray());
            var bgrf = new Image<Bgr, float>(1, 1);
            bgrf.Data[0, 0, 1] = 0.2f;
            bgrf.Data[0, 0, 2] = 2f;
            // The reverse conversion multiplies by 255: 0.2 gives 51, and 2 gives 510, which is
            // clamped to 255.
            var bytes = (Image<Bgr, byte>)Through(bgrf, typeof(Image<Bgr, float>), null, typeof(Image<Bgr, byte>));
            Assert.Equal(new byte[] { 0, 51, 255 }, bytes.Data.Cast<byte>().ToArray());
        }
    }
}
