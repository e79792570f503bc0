/*
 * Edits a 256-entry byte lookup table by painting a curve on a square grid. Mouse positions are
 * mapped to a table index along x and an output value along y, and strokes write straight-line
 * segments into the vector. The vector belongs to the caller and is changed in place. Every change
 * repaints the control and raises ValuesChanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using SoltaNor.Types.Base;

namespace SoltaNor.Lib.Imaging.Levels
{
    /// <summary>
    /// Curve editor for a 256-entry byte lookup table: the input value runs left to right, the
    /// output value bottom to top. Dragging with the left mouse button draws the curve freehand,
    /// the right button resets it to the identity.
    /// </summary>
    public class FreeLookupTable8BitControl : UserControl
    {
        /// <summary>
        /// May be null; mouse input is then ignored and only the grid is painted. Draw writes
        /// indices 0 to 255, so the vector needs at least 256 entries.
        /// </summary>
        private Vector<byte> values;
        /// <summary>
        /// -1 means the current stroke has no previous point yet. It is reset on each mouse press
        /// and release, so a new stroke never joins the end of the last one.
        /// </summary>
        private int lastIndex = -1;
        private int lastValue;

        public event EventHandler ValuesChanged;

        public FreeLookupTable8BitControl()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            MinimumSize = new Size(64, 64);
        }

        /// <summary>
        /// The table edited in place; the editor writes into the given vector.
        /// </summary>
        public Vector<byte> Values
        {
            get { return values; }
            set
            {
                values = value;
                Invalidate();
            }
        }

        private int ToIndex(int x)
        {
            // Maps x from 0 to width-1 onto 0 to 255. For a width of 512, x=256 gives 127.75,
            // which rounds to 128. Math.Max keeps a one-pixel-wide control from dividing by zero.
            return Math.Max(0, Math.Min(255, (int)Math.Round(x * 255.0 / Math.Max(1, ClientSize.Width - 1))));
        }

        private int ToValue(int y)
        {
            // Inverted, so the top row gives 255 and the bottom row gives 0.
            return Math.Max(0, Math.Min(255, (int)Math.Round((ClientSize.Height - 1 - y) * 255.0 / Math.Max(1, ClientSize.Height - 1))));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (values == null) return;
            if (e.Button == MouseButtons.Right)
            {
                for (int i = 0; i < values.Length; i++) values[i] = (byte)i;
                OnValuesChanged();
            }
            else if (e.Button == MouseButtons.Left)
            {
                lastIndex = -1;
                Draw(e.Location);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (values != null && e.Button == MouseButtons.Left) Draw(e.Location);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            lastIndex = -1;
        }

        /// <summary>
        /// Sets the entry under the mouse and fills the entries between it and the previous
        /// mouse position on a straight line, so fast strokes leave no gaps.
        /// </summary>
        private void Draw(Point p)
        {
            int index = ToIndex(p.X);
            int value = ToValue(p.Y);
            // For a previous point of index 10 and value 20, and a new point of index 14 and value
            // 40, t steps 0, .25, .5, .75, 1 and writes 20, 25, 30, 35, 40. When both indices are
            // equal, t is 1 and only the new value is written.
            int from = lastIndex < 0 ? index : lastIndex;
            int fromValue = lastIndex < 0 ? value : lastValue;
            int step = index >= from ? 1 : -1;
            for (int i = from; ; i += step)
            {
                double t = index == from ? 1.0 : (i - from) / (double)(index - from);
                values[i] = (byte)Math.Round(fromValue + t * (value - fromValue));
                if (i == index) break;
            }
            lastIndex = index;
            lastValue = value;
            OnValuesChanged();
        }

        private void OnValuesChanged()
        {
            Invalidate();
            EventHandler valuesChanged = ValuesChanged;
            if (valuesChanged != null) valuesChanged(this, EventArgs.Empty);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            // Uses the size minus one so lines reach the last pixel row and column.
            float w = ClientSize.Width - 1;
            float h = ClientSize.Height - 1;
            using (var gridPen = new Pen(Color.LightGray))
            {
                for (int i = 1; i < 4; i++)
                {
                    g.DrawLine(gridPen, w * i / 4, 0, w * i / 4, h);
                    g.DrawLine(gridPen, 0, h * i / 4, w, h * i / 4);
                }
                // The diagonal marks the identity curve that a right click restores.
                g.DrawLine(gridPen, 0, h, w, 0);
            }
            // DrawLines needs at least two points.
            if (values == null || values.Length < 2) return;

            var points = new PointF[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                // Spreads the entries over Length-1 intervals across the width, with value 255 at
                // the top.
                points[i] = new PointF(w * i / (values.Length - 1), h - h * values[i] / 255f);
            }
            g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var curvePen = new Pen(ForeColor, 2))
            {
                g.DrawLines(curvePen, points);
            }
        }
    }
}
