using System;
using SoltaNor.Core;
using SoltaNor.Types.Base;
using WaveletStudio.SignalExtension;
using Xunit;
using static SoltaNor.Tests.NChannelTests;

namespace SoltaNor.Tests
{
    // 020 wavelet nodes, run in a graph as the programs run them.
    public class WaveletTests
    {
        const string Lib = "SoltaNor.Lib.Wavelets.";

        // A node that hands matrices on to the in-port it is connected to, as a source node does.
        class Source : Node
        {
            readonly OutPort output;
            public Source() { output = new OutPort(this, "matrix", typeof(Matrix<float>)); }
            public override void Work() { }

            public static Source To(IGraph g, INode target)
            {
                var s = new Source();
                g.Children.Add(s);
                Assert.True(s.output.TryConnect(target["source"]));
                return s;
            }

            public void Give(Matrix<float> m)
            {
                output.UpdateToken(new Token(m));
                Activate();
            }
        }

        static Matrix<float> Sample(int w, int h)
        {
            return new Matrix<float>(w, h, (x, y) => (float)((x * 7 + y * 3) % 11) / 10f + 0.05f * x * y / (w * h));
        }

        // An enum value of the type a node's in-port takes (the enum lives in the node library).
        static object EnumOf(INode n, string port, string name)
        {
            return Enum.Parse(((InPort)n[port]).SupportedTypes[0], name);
        }

        static Matrix<float> Result(INode n, string port)
        {
            Matrix<float> m = null;
            WaitFor(() => (m = ((OutPort)n[port]).ReadCopy.Value as Matrix<float>) != null);
            return m;
        }

        static void AssertSame(Matrix<float> expected, Matrix<float> actual, float tolerance)
        {
            Assert.NotNull(actual);
            Assert.True(actual.Width >= expected.Width && actual.Height >= expected.Height, actual.Width + "x" + actual.Height);
            for (int x = 0; x < expected.Width; x++)
                for (int y = 0; y < expected.Height; y++)
                    Assert.True(Math.Abs(expected[x, y] - actual[x, y]) <= tolerance, x + "," + y + ": " + expected[x, y] + " != " + actual[x, y]);
        }

        [Fact]
        public void DwtThenInverseGivesTheMatrixBack()
        {
            var src = Sample(12, 10);
            foreach (var wavelet in new[] { "haar", "db4", "sym5" })
                foreach (var mode in new[] { ExtensionMode.SymmetricHalfPoint, ExtensionMode.PeriodicPadding })
                {
                    IGraph g = NewGraph("SoltaNor.Lib.Wavelets", out Runtime rt);
                    INode dwt = Add(rt, g, Lib + "NDWT2D");
                    INode idwt = Add(rt, g, Lib + "NIDWT2D");
                    foreach (var band in new[] { "HH", "HG", "GH", "GG" })
                        Assert.True(((OutPort)dwt[band]).TryConnect(idwt[band]));
                    Set(dwt, "wavelet", EnumOf(dwt, "wavelet", wavelet));
                    Set(idwt, "wavelet", EnumOf(idwt, "wavelet", wavelet));
                    Set(dwt, "extension", mode);
                    Source.To(g, dwt).Give(src);
                    AssertSame(src, Result(idwt, "result"), 1e-4f);
                    rt.Dispose();
                }
        }

        // Haar on rows (1 2; 3 4): the averages and differences of the rows, then of the columns,
        // halved; the three detail bands are offset by 0.5.
        [Fact]
        public void DwtBandsOfAKnownMatrix()
        {
            IGraph g = NewGraph("SoltaNor.Lib.Wavelets", out Runtime rt);
            INode dwt = Add(rt, g, Lib + "NDWT2D");
            var source = Source.To(g, dwt);
            source.Give(new Matrix<float>(new float[,] { { 1, 3 }, { 2, 4 } }));
            Assert.Equal(2.5f, Result(dwt, "HH")[0, 0], 5);
            Assert.Equal(-0.5f, Result(dwt, "HG")[0, 0], 5);
            Assert.Equal(0f, Result(dwt, "GH")[0, 0], 5);
            Assert.Equal(0.5f, Result(dwt, "GG")[0, 0], 5);
            // db2 on a constant matrix: sum h = sqrt(2) per pass, the details vanish, and the
            // symmetric extension keeps the borders constant: 3x3 bands.
            Set(dwt, "wavelet", EnumOf(dwt, "wavelet", "db2"));
            source.Give(new Matrix<float>(4, 4, (x, y) => 1f));
            WaitFor(() => Result(dwt, "HH").Width == 3);
            AssertSame(new Matrix<float>(3, 3, (x, y) => 1f), Result(dwt, "HH"), 1e-5f);
            AssertSame(new Matrix<float>(3, 3, (x, y) => 0.5f), Result(dwt, "GG"), 1e-5f);
            // No matrix at the source: every band is marked not set instead of keeping the last one.
            source.Give(null);
            Assert.True(WaitFor(() => ((OutPort)dwt["HH"]).ReadCopy.State == TokenState.NotSet && ((OutPort)dwt["GG"]).ReadCopy.State == TokenState.NotSet));
            rt.Dispose();
        }

        [Fact]
        public void DualTreeTransformsThenInversesGiveTheMatrixBack()
        {
            // Q-shift filters up to 32 taps need both sizes to be multiples of 4 and at least the
            // filter length.
            var src = Sample(32, 32);
            var sets = new[]
            {
                new[] { "NDTCWT2D", "NIDTCWT2D", "Antonini", "LeGall", "NearSym_5_7", "NearSym_13_19" },
                new[] { "NDTCWTQShift2D", "NIDTCWTQShift2D", "QShift6", "QShift32", "QShiftA", "QShiftB", "QShiftC", "QShiftD" },
            };
            foreach (var set in sets)
                for (int i = 2; i < set.Length; i++)
                {
                    IGraph g = NewGraph("SoltaNor.Lib.Wavelets", out Runtime rt);
                    INode fwd = Add(rt, g, Lib + set[0]);
                    INode inv = Add(rt, g, Lib + set[1]);
                    Assert.True(((OutPort)fwd["low"]).TryConnect(inv["low"]));
                    for (int k = 1; k <= 6; k++)
                        foreach (var part in new[] { "_magnitude", "_phase" })
                            Assert.True(((OutPort)fwd["high" + k + part]).TryConnect(inv["high" + k + part]));
                    Set(fwd, "wavelet", EnumOf(fwd, "wavelet", set[i]));
                    Set(inv, "wavelet", EnumOf(inv, "wavelet", set[i]));
                    Source.To(g, fwd).Give(src);
                    AssertSame(src, Result(inv, "result"), 1e-3f);
                    rt.Dispose();
                }
        }
    }
}
