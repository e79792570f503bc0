using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using de.torriren.controls;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Lib.Plot;
using SoltaNor.Model;
using SoltaNor.Types.Base;
using SoltaNor.Types.Imaging;
using Xunit;
using static SoltaNor.Tests.NChannelTests;

namespace SoltaNor.Tests
{
    /// <summary>
    /// 018 plot nodes with the 021 controls: a float matrix as a false-colour image and as a lit
    /// OpenGL surface. Needs a display (Xvfb) with GLX.
    /// </summary>
    [Collection("WinForms")]
    public class PlotTests
    {
        /// <summary>
        /// Opens the node's view port in a shown form and runs Work on a worker thread, as the
        /// runtime does; the form's messages are pumped until done holds.
        /// </summary>
        private static Control Open(INode node, Form form)
        {
            var vp = (ViewPortExtension)((IExtensible<INode>)node).GetExtensions(typeof(ViewPortExtension)).First();
            form.StartPosition = FormStartPosition.Manual;
            form.Location = new Point(460, 400);
            form.ClientSize = new Size(800, 600);
            form.Controls.Add(vp.ViewPortControl);
            form.Show();
            Application.DoEvents();
            return vp.ViewPortControl;
        }

        private static void Work(INode node, object data, Func<bool> done)
        {
            var ts = new TokenSet(2);
            ts.Add("data", data == null ? new Token(TokenState.NotSet) : new Token(data));
            ts.Add("color", new Token(TokenState.NotSet));
            var worker = new Thread(() => ((StreamNode)node).Work(ts));
            worker.Start();
            PumpUntil(() => !worker.IsAlive && done());
        }

        /// <summary>Pumps the form's messages until done holds, for at most 15 s.</summary>
        private static void PumpUntil(Func<bool> done)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < 15000)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        private static float[,] Ramp(int rows, int cols)
        {
            var d = new float[rows, cols];
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < cols; c++)
                    d[r, c] = r * cols + c;
            return d;
        }

        private static Control Find(Control root, string name)
        {
            return root.Name == name ? root : root.Controls.Cast<Control>().Select(c => Find(c, name)).FirstOrDefault(c => c != null);
        }

        [Fact]
        public void MatrixOutPortReachesMatrixPlotAsUprightImageAndPaletteChangeRepaints()
        {
            using (var form = new Form())
            {
                IGraph g = NewGraph("SoltaNor.Lib.Imaging", out Runtime rt);
                INode split = Add(rt, g, "SoltaNor.Lib.Imaging.ColorModel.NXYZSplitter");
                var node = new NMatrixPlot();
                g.Children.Add(node);
                var plot = (PlotMatrix)Open(node, form);
                // The splitter's Matrix<Single> out-port connects to the plot's float[,] in-port.
                Assert.True(((OutPort)split["Y"]).TryConnect(node["data"]));
                var y = new Matrix<float>(4, 3, (c, r) => r * 4 + c);
                Set(split, "image", new XYZImage32(y, y, y));
                PumpUntil(() => plot.GetImage() != null && plot.Maximum > 0);

                var img = plot.GetImage();
                Assert.Equal(new Size(4, 3), img.Size);
                Assert.Equal(0, plot.Minimum);
                Assert.Equal(11, plot.Maximum);
                Assert.True(plot.LowLimit < plot.HighLimit, plot.LowLimit + " " + plot.HighLimit);
                Assert.Equal(4, plot.Data.PhysicalSizeX);
                // The matrix [0, 0] is the top left: the largest value sits bottom right.
                Color high = img.GetPixel(3, 2), low = img.GetPixel(0, 0);
                Assert.True(high.GetBrightness() > low.GetBrightness(), high + " " + low);

                var menu = Find(plot, "colorRuler").ContextMenuStrip;
                var item = menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Regenbogen 2");
                // What a click on the menu item raises.
                typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(menu, new object[] { new ToolStripItemClickedEventArgs(item) });
                Application.DoEvents();
                Assert.True(((ToolStripMenuItem)item).Checked);
                Assert.NotEqual(high, plot.GetImage().GetPixel(3, 2));
                Assert.Equal(ColorSchemes.GetScheme("Regenbogen 2").AdaptMinMax(0, 256).GetColor(255).ToArgb(),
                             plot.GetImage().Palette.Entries[255].ToArgb());
                rt.Dispose();
            }
        }

        [Fact]
        public void MatrixPlotClearsImageWhenDataIsUnset()
        {
            using (var form = new Form())
            {
                var node = new NMatrixPlot();
                var plot = (PlotMatrix)Open(node, form);
                Work(node, Ramp(2, 5), () => plot.GetImage() != null);
                Work(node, null, () => plot.GetImage() == null);
            }
        }

        [Fact]
        public void SurfacePlotDrawsSurfaceAndRotatesWithMouse()
        {
            using (var form = new Form())
            {
                var node = new NSurfacePlot();
                var plot = (PlotSurface)Open(node, form);
                var d = new float[40, 60];
                for (int r = 0; r < 40; r++)
                    for (int c = 0; c < 60; c++)
                        d[r, c] = (float)Math.Exp(-((r - 20) * (r - 20) + (c - 30) * (c - 30)) / 100.0);
                Work(node, d, () => plot.Data != null);

                var graph = typeof(PlotSurface).GetField("surfaceGraph", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plot);
                Func<string, float> prop = n => (float)graph.GetType().GetProperty(n).GetValue(graph);
                // The heights are scaled by max(rows, cols) / 4.
                Assert.Equal(15, prop("PhysicalMaximum"), 3);
                // The triangle strip reaches the last row pair (no public access to the indices).
                var indices = (uint[])graph.GetType().GetField("indices", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
                Assert.NotEqual(0u, indices[indices.Length - 1]);

                var display = Find(plot, "display");
                form.BringToFront();
                for (int i = 0; i < 20; i++) { Application.DoEvents(); Thread.Sleep(20); }
                var shot = new Bitmap(display.Width, display.Height);
                using (var g = Graphics.FromImage(shot))
                    g.CopyFromScreen(display.PointToScreen(Point.Empty), Point.Empty, shot.Size);
                // The surface covers the centre of the GL view, which is cleared to the back colour.
                Assert.NotEqual(display.BackColor.ToArgb(), shot.GetPixel(shot.Width / 2, shot.Height / 2).ToArgb());

                // A left drag across half the width turns the surface by 180 degrees.
                float before = prop("SurfaceZRotation");
                Action<string, int> mouse = (name, x) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(display, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 10, 0) });
                mouse("OnMouseDown", 0);
                mouse("OnMouseMove", display.Width / 2);
                mouse("OnMouseUp", display.Width / 2);
                Assert.Equal(before + 180, prop("SurfaceZRotation"), 1);
            }
        }
    }
}
