/*
 * Draws a vertical color scale: each paint clears to the background, rescales the assigned color
 * source to the control's pixel height, then draws one horizontal line per row in that value's
 * color. Assigning a source or resizing triggers a repaint.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using de.torriren.controls.OpenGL;
using System.Drawing;

namespace de.torriren.controls
{
    class ColorRuler : UserControl
    {
        private IContainer components;

        private IColorSource colorSource;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Black;
            BorderStyle = BorderStyle.Fixed3D;
            DoubleBuffered = true;
            Name = "ColorRuler";
            Size = new Size(56, 483);
            Paint += new PaintEventHandler(ColorRuler_Paint);
            Resize += new EventHandler(ColorRuler_Resize);
            ResumeLayout(false);
        }

        public IColorSource ColorSource
        {
            get { return colorSource; }
            set
            {
                colorSource = value;
                Invalidate();
            }
        }

        public ColorRuler()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Left empty because the Paint handler clears the whole surface itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // does nothing
        }

        private void ColorRuler_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int rulerLength = Height;
            // Without a source the control stays a plain background-colored box.
            if (ColorSource == null) return;
            // Called with 0 and the height so that each row index can serve directly as a value.
            IColorSource eColorSource = ColorSource.AdaptMinMax(0, rulerLength);
            for (int physZVal = 0; physZVal < rulerLength; physZVal++)
            {
                VertexSurface vertex = new VertexSurface {physZVal = physZVal};
                eColorSource.SetColorUInt32(vertex.physZVal, out vertex.color);
                Color rulerColor = Color.FromArgb(vertex.Alpha,
                    vertex.Red, vertex.Green,
                    vertex.Blue);
                using (Pen p = new Pen(rulerColor))
                {
                    // Flips the axis so larger values sit higher: with height 483, value 0 lands
                    // at y 483 and value 482 at y 1.
                    int ry = rulerLength - physZVal;
                    g.DrawLine(p, 0, ry, Width, ry);
                }
            }
        }

        private void ColorRuler_Resize(object sender, EventArgs e)
        {
            Invalidate();
        }
    }
}
