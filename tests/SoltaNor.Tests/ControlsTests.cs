using System.Drawing;
using System.Windows.Forms;
using de.torriren.controls;
using Xunit;

namespace SoltaNor.Tests
{
    /// <summary>
    /// 021 de.torriren.controls: ZoomPictureBox zoom, pan, selection and master binding, driven
    /// through its mouse handlers. Needs a display (Xvfb).
    /// </summary>
    [Collection("WinForms")]
    public class ControlsTests
    {
        /// <summary>
        /// Exposes the protected mouse handlers so the tests can drive the control without real
        /// input.
        /// </summary>
        private class Box : ZoomPictureBox
        {
            public void Down(int x, int y) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            public void Move(int x, int y) { OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x, y, 0)); }
            public void Up(int x, int y) { OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
            /// <summary>
            /// A delta of 120 is one wheel notch. The wheel event carries no button.
            /// </summary>
            public void Wheel(int x, int y, int delta) { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, x, y, delta)); }
            /// <summary>
            /// A drag is one down, a single move to the end point and an up there, so the control
            /// sees only one step.
            /// </summary>
            public void Drag(int x1, int y1, int x2, int y2) { Down(x1, y1); Move(x2, y2); Up(x2, y2); }
        }

        /// <summary>
        /// A 400x300 box showing a 100x50 image: at zoom 1 the image spans 150..250, 125..175.
        /// </summary>
        private static Box Show(Form form)
        {
            form.ClientSize = new Size(400, 300);
            // ShowSelectionTools is needed here because the tests click the Rect tool button at
            // (5, 10).
            var box = new Box { Size = new Size(400, 300), Image = new Bitmap(100, 50), ShowSelectionTools = true };
            form.Controls.Add(box);
            // The form is shown and pumped so the control has its handle and layout before the
            // first event arrives.
            form.Show();
            Application.DoEvents();
            return box;
        }

        private static void Near(PointF expected, PointF actual)
        {
            // Offsets are floats from a division by the zoom, so they are compared to 3 decimal
            // places.
            Assert.Equal(expected.X, actual.X, 3);
            Assert.Equal(expected.Y, actual.Y, 3);
        }

        [Fact]
        public void ZoomsPansAndReportsRectangleSelection()
        {
            using (var form = new Form())
            {
                var box = Show(form);
                int views = 0, selections = 0;
                box.ViewChanged += s => views++;
                box.SelectionChanged += (s, e) => selections++;

                // The wheel over the image corner keeps that corner under the cursor.
                box.Wheel(150, 125, 120);
                // At zoom 1.25 the image is 125x62.5, so centred it would start at (137.5,
                // 118.75). Keeping the corner at (150, 125) shifts it by (12.5, 6.25) screen
                // pixels, which is (10, 5) image pixels.
                Assert.Equal(1.25f, box.Zoom);
                Near(new PointF(10, 5), box.ImageOffset);
                // Dragging 25 screen pixels moves the image by 20 image pixels.
                box.Drag(200, 150, 225, 150);
                // 25 screen pixels / 1.25 = 20 image pixels, so the X offset goes from 10 to 30.
                Near(new PointF(30, 5), box.ImageOffset);
                // At least one view change each for the wheel and the drag; the move may raise
                // more.
                Assert.True(views >= 2);

                // The "Rect" tool is the first button; then a drag from image (60,40) to (20,20).
                box.Down(5, 10);
                // With offset (30, 5) the image origin is at screen (175, 125). Then (250, 175)
                // maps to image (60, 40) and (200, 150) maps to (20, 20).
                box.Drag(250, 175, 200, 150);
                // A whole drag raises only one selection change.
                Assert.Equal(1, selections);
                Assert.Equal(ZoomPictureBox.SelectionStates.Rectangle, box.SelectionState);
                Assert.Equal(new Point(60, 40), box.SelectionPoint1);
                // The selection is normalised to a positive size, while SelectionPoint1 keeps the
                // drag's start point.
                Assert.Equal(new Rectangle(20, 20, 40, 20), box.Selection);
            }
        }

        [Fact]
        public void ClickWithoutDragClearsSelectionAndDragStopsAtImageEdge()
        {
            using (var form = new Form())
            {
                var box = Show(form);
                int selections = 0;
                box.SelectionChanged += (s, e) => selections++;
                box.Down(5, 10);
                // At zoom 1, (160, 130) is image (10, 5). The end point lies outside the image and
                // is clamped to its size of 100x50.
                box.Drag(160, 130, 390, 290);
                Assert.Equal(new Rectangle(10, 5, 90, 45), box.Selection);
                // A drag that does not move clears the selection.
                box.Drag(170, 140, 170, 140);
                Assert.Equal(ZoomPictureBox.SelectionStates.None, box.SelectionState);
                // One change comes from the rectangle and one from clearing it.
                Assert.Equal(2, selections);
            }
        }

        [Fact]
        public void BoundViewFollowsMasterAndHandsItsChangesToIt()
        {
            using (var form = new Form())
            {
                var master = Show(form);
                var slave = new Box { Image = new Bitmap(100, 50), Size = new Size(400, 300) };
                form.Controls.Add(slave);
                int bound = 0;
                slave.IsBoundToMasterChanged += (s, e) => bound++;
                master.Zoom = 2f;
                // Setting Master alone does not bind the slave, so it keeps its own zoom.
                slave.Master = master;
                Assert.Equal(1f, slave.Zoom);
                // Binding copies the master's view at once and raises IsBoundToMasterChanged once.
                slave.IsBoundToMaster = true;
                Assert.Equal(1, bound);
                Assert.Equal(2f, slave.Zoom);
                master.ImageOffset = new PointF(4, 3);
                Assert.Equal(new PointF(4, 3), slave.ImageOffset);
                // One notch down on the slave gives 2 / 1.25 = 1.6. The change goes to the master,
                // and the slave mirrors it back.
                slave.Wheel(200, 150, -120);
                Assert.Equal(1.6f, master.Zoom);
                Assert.Equal(1.6f, slave.Zoom);
            }
        }
    }
}
