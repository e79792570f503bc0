/*
 * Tests the visual extension against a real runtime whose node factory registers the two node
 * types below from this test assembly. Graphs get a GraphVisualization built from the shared
 * PaintSettings, and an Editor built from the same settings paints them. The tests cover storing,
 * restoring and painting a graph, dropping a node and zooming, a style file round trip, a numeric
 * parameter control bound to a port, and key preview.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SoltaNor.Core;
using SoltaNor.Ext.Visual;
using SoltaNor.Model;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>
    /// Test node with a single double out port named "value"; its Work does nothing, so it only
    /// provides a shape to paint and a port to connect.
    /// </summary>
    public class VisSource : VisualNode
    {
        public VisSource() : base(true) { new OutPort(this, "value", typeof(double)); }
        public override void Work(TokenSet ts) { }
    }

    /// <summary>
    /// Counterpart of VisSource with a single double in port of the same name and type, so the two
    /// can be connected.
    /// </summary>
    public class VisSink : VisualNode
    {
        public VisSink() : base(true) { new InPort(this, "value", typeof(double)); }
        public override void Work(TokenSet ts) { }
    }

    /// <summary>
    /// 010 SoltaNor.Ext.Visual: painting a restored graph, dropping a node into the editor, zoom,
    /// style files and key preview. Controls need a display (Xvfb).
    /// </summary>
    public class VisualTests : IDisposable
    {
        /// <summary>
        /// Unique per test class instance, so tests never share files; it serves as both
        /// configuration directories and the storage location, and Dispose deletes it recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "vistest_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The same instance is handed to every GraphVisualization and Editor, so the
        /// ConnectionStyle change in the first test takes effect for its second bitmap.
        /// </summary>
        private readonly PaintSettings ps = new PaintSettings();
        private readonly Runtime runtime;

        public VisualTests()
        {
            Directory.CreateDirectory(dir);
            runtime = new Runtime(new DefaultConfiguration(dir, dir), MessageBus.DefaultInstance);
            // Registering from the test assembly's file lets LoadNode resolve VisSource and
            // VisSink.
            runtime.NodeFactory.RegisterAllAvailableNodes(new string[0], new[] { typeof(VisualTests).Assembly.Location }, false, false);
        }

        public void Dispose()
        {
            runtime.Dispose();
            Directory.Delete(dir, true);
        }

        private IGraph NewGraph()
        {
            IGraph g = new Graph();
            runtime.Children.Add(g);
            g.AttachExtension(new GraphVisualization(ps));
            return g;
        }

        /// <summary>
        /// Adds n to g, then sets its position in workspace units through its NodeVisualization.
        /// </summary>
        private static INode Add(IGraph g, INode n, float x, float y)
        {
            ((IParent<IGraph, INode>)g).Children.Add(n);
            NodeVisualization.GetFrom(n).SetPosition(x, y);
            return n;
        }

        [Fact]
        public void CreateBitmap_PaintsRestoredGraphOfTwoConnectedNodes()
        {
            IGraph g = NewGraph();
            INode src = Add(g, runtime.NodeFactory.LoadNode(typeof(VisSource)), 16, 16);
            INode sink = Add(g, runtime.NodeFactory.LoadNode(typeof(VisSink)), 160, 64);
            // Connects the sink's double in port to the source's double out port; TryConnect must
            // report success.
            Assert.True(((InPort)sink["value"]).TryConnect(src["value"]));
            string file = Path.Combine(dir, "two.dyn");
            new XmlGraphStorage(runtime, file).Store(g);

            // Restoring from the stored file must bring back both nodes, the connection and the
            // sink's X position of 160.
            IGraph restored = new XmlGraphStorage(runtime, file).Restore(new GraphVisualization(ps));
            Assert.Equal(2, restored.ToArray().Length);
            INode rSink = restored.ToArray().First(n => n.GetType().Name == "VisSink");
            Assert.True(((InPort)rSink["value"]).IsConnected);
            Assert.Equal(160, NodeVisualization.GetFrom(rSink).PosX);

            var doc = new GraphDocument(restored);
            doc.Editor = new Editor(new EditorControl(), ps);
            RectangleF box = doc.GetGraphVis().GetBoundingBox();
            // The size assertions show a margin of 10 on every side of the bounding box: a box
            // 200.3 wide gives Math.Ceiling(220.3) = 221 pixels.
            using (Bitmap bmp = doc.Editor.Painter.CreateBitmap(1, 10, true))
            {
                Assert.Equal((int)Math.Ceiling(box.Width + 20), bmp.Width);
                Assert.Equal((int)Math.Ceiling(box.Height + 20), bmp.Height);
                // Inside the sink's body the node background is painted over the workspace.
                RectangleF r = NodeVisualization.GetFrom(rSink).Rectangle;
                // Samples 4 pixels right of the sink's left edge and 4 above its bottom edge,
                // converting workspace to bitmap coordinates by subtracting the box origin and
                // adding the margin of 10.
                Color c = bmp.GetPixel((int)(r.Left - box.Left + 10 + 4), (int)(r.Bottom - box.Top + 10 - 4));
                Assert.Equal(ps.GetColor(ThemeColor.NodeBackground).ToArgb(), c.ToArgb());
            }

            // A rectangular connection leaves the in port's stub at a right angle, straight towards the out port's height.
            ps.ConnectionStyle = ConnectionStyle.Rectangular;
            PortVisualization iP = PortVisualization.GetFrom(rSink["value"]), oP = PortVisualization.GetFrom(restored.ToArray().First(n => n != rSink)["value"]);
            // x lies one port distance left of the in port; y lies a quarter of the way from the
            // in port's height to the out port's, e.g. in port Y 80 and out port Y 32 give (240 +
            // 32) / 4 = 68.
            float x = iP.PosX - ps.GetDimension(ThemeDimension.PortDistance), y = (3 * iP.PosY + oP.PosY) / 4;
            using (Bitmap bmp = doc.Editor.Painter.CreateBitmap(1, 10, false))
                Assert.NotEqual(0, bmp.GetPixel((int)(x - box.Left + 10), (int)(y - box.Top + 10)).A);
        }

        [Fact]
        public void Editor_DropCreatesNodeAtDropPoint_AndZoomScalesView()
        {
            IGraph g = NewGraph();
            var doc = new GraphDocument(g);
            var control = new EditorControl { Dock = DockStyle.Fill };
            var editor = new Editor(control, ps);
            doc.Editor = editor;
            using (var form = new Form { ClientSize = new Size(400, 300) })
            {
                form.Controls.Add(control);
                form.Show();
                Application.DoEvents();

                // The returned string is the drag payload; the drop handler must resolve it back
                // to the factory for VisSource.
                string data = DragAndDropHelper.StartDragAndDrop(new DefaultNodeFactory(typeof(VisSource), runtime.NodeFactory));
                // DragEventArgs carry screen coordinates, so the view point (100, 80) is converted
                // first.
                Point screen = control.ViewControl.PointToScreen(new Point(100, 80));
                var e = new DragEventArgs(new DataObject(DataFormats.StringFormat, data), 0, screen.X, screen.Y, DragDropEffects.Move, DragDropEffects.Move);
                // OnDragDrop is protected, so it is invoked by reflection to run the drop handling
                // without an operating system drag loop.
                typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control.ViewControl, new object[] { e });

                INode n = Assert.Single(g.ToArray());
                Assert.IsType<VisSource>(n);
                NodeVisualization nv = NodeVisualization.GetFrom(n);
                // At zoom 1 the view point (100, 80) must yield the position (96, 80).
                Assert.Equal(96, nv.PosX);
                Assert.Equal(80, nv.PosY);

                control.Zoom = 2;
                Application.DoEvents();
                // At zoom 2, workspace X 96 maps to pixel 192 and pixel Y 160 maps back to
                // workspace 80; both are pure doubling and halving.
                Assert.Equal(2 * 96, editor.WorkspaceToPixelX(nv.PosX));
                Assert.Equal(80F, editor.PixelToWorkspaceY(160));
            }
        }

        [Fact]
        public void PaintSettings_SaveToFileAndLoadFromFile_RoundTrip()
        {
            // Changes one value of each kind the style file must carry: a color with alpha 200, a
            // dimension, an enum and a flag; the Info font is compared against the saved settings.
            ps.SetColor(ThemeColor.NodeBackground, Color.FromArgb(200, 10, 20, 30));
            ps.SetDimension(ThemeDimension.ConnectionWidth, 5);
            ps.NodeShaddowStyle = NodeShaddowStyle.CastLinear;
            ps.PortsOnTop = false;
            string file = Path.Combine(dir, "test.dynstyle");
            ps.SaveToFile(file);

            var loaded = new PaintSettings();
            loaded.LoadFromFile(file);
            Assert.Equal(Color.FromArgb(200, 10, 20, 30).ToArgb(), loaded.GetColor(ThemeColor.NodeBackground).ToArgb());
            Assert.Equal(5F, loaded.GetDimension(ThemeDimension.ConnectionWidth));
            Assert.Equal(NodeShaddowStyle.CastLinear, loaded.NodeShaddowStyle);
            Assert.False(loaded.PortsOnTop);
            Assert.Equal(ps.GetFont(ThemeFont.Info).Italic, loaded.GetFont(ThemeFont.Info).Italic);
        }

        [Fact]
        public void NumericParameterControl_ShowsPortValueAndWritesChangesIntoPort()
        {
            var port = (InPort)new VisSink()["value"];
            // The port holds 0.5 before binding; assigning Port must show it without raising
            // ValueChanged.
            port.UpdateToken(new Token(0.5));
            using (var npc = new SoltaNor.Ext.Visual.Controls.NumericParameterControl { Minimum = -1, Maximum = 1, Step = 0.01 })
            {
                int changed = 0;
                npc.ValueChanged += (s, e) => changed++;
                npc.Port = port;
                Assert.Equal(0.5, npc.Value);
                Assert.Equal(0, changed);

                // 2 lies above Maximum 1, so it is clamped to 1, written into the port and raises
                // ValueChanged exactly once.
                npc.Value = 2;
                Assert.Equal(1.0, port.GetCurrentValue(0.0));
                Assert.Equal(1, changed);
            }
        }

        [Fact]
        public void KeyPreview_SuppressedKeyReachesHandlerWithoutPeekMessage()
        {
            using (var control = new EditorControl())
            {
                Keys seen = Keys.None;
                control.ExtPreviewKeyDown += (s, e) => { seen = e.KeyCode; e.Handled = true; e.SuppressKeyPress = true; };
                // 0x100 is the Win32 WM_KEYDOWN message, with Delete as its key code.
                var m = System.Windows.Forms.Message.Create(control.ViewControl.Handle, 0x100, (IntPtr)(int)Keys.Delete, IntPtr.Zero);
                object[] args = { m };
                // ProcessKeyMessage is protected and is invoked by reflection; a true result means
                // the handler's Handled and SuppressKeyPress consumed the key.
                bool handled = (bool)typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control.ViewControl, args);
                Assert.True(handled);
                Assert.Equal(Keys.Delete, seen);
            }
        }
    }
}
